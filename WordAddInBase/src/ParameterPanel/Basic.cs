/*
 * Basic is COM-visible and wraps a WebParameterSettingForm, passing setFormSize calls straight
 * through to that form.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talsarix;
using Newtonsoft.Json.Serialization;
using SourceGrid.Cells;
using System.Net.Mime;

namespace WordAddInBase.ParameterPanel
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Basic
    {
        private WebParameterSettingForm WebParameterSettingForm;
        public Basic(WebParameterSettingForm form)
        {
            this.WebParameterSettingForm = form;
        }

        public void setFormSize(int width, int height)
        {
            this.WebParameterSettingForm.setFormSize(width, height);
        }
    }
}
