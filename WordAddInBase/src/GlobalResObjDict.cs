using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Talsarix.WebClient;
using WordAddInBase.Tree;
using WordAddInBase.Util;

namespace WordAddInBase
{
    /// <summary>
    /// 全局参数: the parameters of every report in a document. Parameters of different reports with
    /// the same name are one parameter of the document (the first report's id and alias stand for
    /// it).
    /// </summary>
    public class GlobalResObjDict
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Report node id to its parameters by id.
        /// </summary>
        public Dictionary<string, Dictionary<string, Parameter>> ReportParams { get; } = new Dictionary<string, Dictionary<string, Parameter>>();

        /// <summary>
        /// Parameter name to the merged parameter.
        /// </summary>
        public Dictionary<string, Parameter> MergeParams { get; } = new Dictionary<string, Parameter>();

        /// <summary>
        /// Parameter name to the merged parameter as the layout editor shows it.
        /// </summary>
        public Dictionary<string, ResObject> ParamDict { get; } = new Dictionary<string, ResObject>();

        /// <summary>
        /// The report nodes whose parameters were loaded, in load order.
        /// </summary>
        public List<AsyncTreeNode> ReportNodes { get; } = new List<AsyncTreeNode>();

        /// <summary>
        /// Opens each report's session (as OperationContex does for its type), reads its parameter
        /// list and closes the session. loadHidden takes in the parameters the server does not
        /// display as well. A report that cannot be read is logged and left out.
        /// </summary>
        public void LoadParamNodes(List<AsyncTreeNode> nodes, WebConnect conn, bool loadHidden, WaitWindow win)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                AsyncTreeNode node = nodes[i];
                try
                {
                    using (var ctx = OperationContex.CreateTable(node, conn, null, win))
                    {
                        AddReport(node, ctx.Service.ParameterPanelService.getParameterList().Where(p => loadHidden || p.display));
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                win?.SetMessage((i + 1D) / nodes.Count);
            }
        }

        private void AddReport(AsyncTreeNode node, IEnumerable<Parameter> parameters)
        {
            var byId = new Dictionary<string, Parameter>();
            foreach (Parameter p in parameters)
            {
                byId[p.id] = p;
                if (!MergeParams.ContainsKey(p.name))
                {
                    MergeParams.Add(p.name, p);
                    ParamDict.Add(p.name, new ResObject { Id = p.id, Name = p.name, Alias = p.alias });
                }
            }
            ReportParams[node.NodeId] = byId;
            ReportNodes.Add(node);
        }

        /// <summary>
        /// The aliases of the reports that have the parameter called name, joined by commas.
        /// </summary>
        public string GetParamReports(string name)
        {
            return string.Join(",", ReportNodes.Where(n => ReportParams[n.NodeId].Values.Any(p => p.name == name)).Select(n => n.NodeAlias));
        }
    }
}
