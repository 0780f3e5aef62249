using System.Collections.Generic;
using System.Windows.Forms;

namespace WordAddInBase.ParameterPanel
{
    /// <summary>
    /// A form holding parameter controls, so that one control can read the value of another (a
    /// cascading parameter reads its parent's).
    /// </summary>
    public interface IParamContainer
    {
        List<string> getParamValuesByParameterId(string paramId);

        Control getControlById(string paramId);
    }
}
