using System.ComponentModel;
using System.Windows.Forms;

namespace Talsarix.WebClient.Util
{
    /// <summary>
    /// The combo box the add-in's forms place through the designer.
    /// </summary>
    [ToolboxItem(true)]
    public class TalsarixComboBox : ComboBox
    {
    }
}
