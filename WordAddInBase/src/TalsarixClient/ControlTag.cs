/*
 * A plain holder with no logic of its own: each property stays null until the code that builds the
 * control fills it.
 */
using Talsarix.WebClient;
using Talsarix.WebClient.Http;
using WordAddInBase.ParameterPanel;

namespace WordAddInBase.TalsarixClient
{
    /// <summary>
    /// 参数控件的 Tag：控件所在的参数面板、参数服务和参数；
    /// 列表参数的每个单选框/复选框还带有自己的值和显示值。
    /// </summary>
    public class ControlTag
    {
        public IParamContainer ParamContainer { get; set; }

        public ParameterPanelService Service { get; set; }

        public Parameter Param { get; set; }

        public string value { get; set; }

        public string displayValue { get; set; }
    }
}
