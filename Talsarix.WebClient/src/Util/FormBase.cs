using System.Windows.Forms;

namespace Talsarix.WebClient.Util
{
    /// <summary>
    /// Common base of the add-in's dialogs.
    /// </summary>
    public class FormBase : Form
    {
    }
}
