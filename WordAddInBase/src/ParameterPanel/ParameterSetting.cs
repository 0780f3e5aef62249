/*
 * Pairs a report id with a list of parameter ids, both kept as plain fields behind getter and
 * setter methods.
 */
using System;
using System.Collections.Generic;




using System.Drawing.Drawing2D;
using System.Resources;
using System.Security.Cryptography;

using Newtonsoft.Json;


namespace WordAddInBase.ParameterPanel
{
    public class ParameterSetting
    {
        private System.Collections.Generic.List<string> parameterIds = new System.Collections.Generic.List<string>();
        private String reportId;

        public String getReportId()
        {
            return this.reportId;
        }

        public void setReportId(String id)
        {
            this.reportId = id;
        }

        public List<String> getParameterIds()
        {
            return this.parameterIds;
        }
        /// <summary>
        /// Stores the given list by reference, null included, so getParameterIds hands back the
        /// caller's own list.
        /// </summary>
        public void setParameterIds(List<String> ids)
        {
            this.parameterIds = ids;
        }

    }


}
