using System.ComponentModel;

namespace WordAddInBase.ParameterPanel.CustomComponent
{
    /// <summary>
    /// 可取消的下拉树事件（如 BeforeDropDown）的参数
    /// </summary>
    public class ComboTreeCancelEventArgs : CancelEventArgs
    {
    }
}
