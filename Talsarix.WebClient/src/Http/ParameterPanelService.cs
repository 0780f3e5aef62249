/*
 * Forwards parameter panel calls to the server under the ParameterPanelService name, and sends the
 * panel id as the first argument of each query. It is built either from a known panel id and a
 * connection, or around a SessionService, in which case openQuery opens the session and then
 * copies that session's panel id here. getParameterList turns the panel's params object into
 * Parameter values; the other methods return the server's replies as string arrays or a boolean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Bson;

namespace Talsarix.WebClient.Http
{
    /// <summary>
    /// 参数面板.
    /// </summary>
    public class ParameterPanelService
    {
        /// <summary>
        /// Set only by the constructor that wraps a session; the other constructor leaves it null,
        /// so openQuery and closeQuery then throw NullReferenceException.
        /// </summary>
        public SessionService Serivce { get; protected set; }

        public static readonly String SERVICE_NAME = "ParameterPanelService";

        public ParameterPanelService(String parameterPanelId, WebConnect webConnect)
        {
            this.WebConnect = webConnect;
            // Here the panel id is known up front and no session is kept.
            this.ParameterPanelId = parameterPanelId;
        }

        public ParameterPanelService(SessionService serv)
        {
            Serivce = serv;
            // Only the connection is taken now; ParameterPanelId stays null until openQuery copies
            // it from the opened session.
            this.WebConnect = Serivce.WebConnect;
        }

        public static ParameterPanelService BuildService(CatalogElementType type, WebConnect webConnect)
        {
            // SessionServiceFactory chooses the session type from the catalog element type, and
            // the result is wrapped here.
            return new ParameterPanelService(SessionServiceFactory.BuildService(type, webConnect));
        }


        public void openQuery(String resId)
        {
            // Order matters: the session must be open, and for a CombinedQueryService its simple
            // report created, before the session's own panel id is read in the last step.
            Serivce.OpenSession(resId);
            if (Serivce is CombinedQueryService)
            {
                (Serivce as CombinedQueryService).createSimpleReport();
            }
            this.ParameterPanelId = Serivce.ParameterPanelService.ParameterPanelId;
        }

        public void closeQuery()
        {
            Serivce.CloseSession();
        }

        /// <summary>
        /// One shared empty array is returned whenever the panel is missing, so callers always get
        /// a non-null result.
        /// </summary>
        private static readonly Parameter[] EmptyParamList = new Parameter[] { };


        protected WebConnect WebConnect;

        /// <summary>
        /// 调用远程方法.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="methodName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public T InvokeMethod<T>(String methodName, params object[] args)
        {
            // Every call targets SERVICE_NAME on the stored connection, whichever session created
            // this object.
            return RemoteInvoker.InvokeMethod<T>(WebConnect, SERVICE_NAME, methodName, args);
        }

        public String ParameterPanelId { get; set; }

        /// <summary>
        /// 参数赋值.
        /// </summary>
        /// <param name="paramId">参数id.</param>
        /// <param name="paramValue">赋予参数的值.</param>
        /// <param name="paramDisplayValue">赋予参数的值在界面上的显示值.</param>
        /// <returns>该参数是否赋值成功.</returns>
        public Boolean setParamValue(String paramId, String paramValue, String paramDisplayValue)
        {
            // Sends the panel id, parameter id, value and display value in that order, and returns
            // the server's boolean.
            return InvokeMethod<Boolean>("setParamValue", this.ParameterPanelId,  paramId,  paramValue,  paramDisplayValue);
        }

        /// <summary>
        ///  获取树型参数的子项集合.
        /// </summary>
        /// <param name="paramId">参数id.</param>
        /// <param name="parentField">父级字段名.</param>
        /// <param name="parentId">父级值.</param>
        /// <returns></returns>
        public String[][] getParamChildValue(String paramId, String parentField, String parentId)
        {
            return InvokeMethod<String[][]>("getParamChildValue", this.ParameterPanelId, paramId, parentField, parentId);
        }

        /// <summary>
        /// 获取参数的默认值.
        /// </summary>
        /// <param name="paramId"></param>
        /// <returns></returns>
        public String[] getParamDefaultValue(String paramId)
        {
            return InvokeMethod<String[]>("getParamDefaultValue", this.ParameterPanelId, paramId);
        }

        /// <summary>
        /// <para>获取树型参数根节点的数据.</para>
        /// </summary>
        /// <param name="paramId">树型参数id.</param>
        /// <returns>[desc, caption, hasChild]的列表组合.</returns>
        public String[][] getParamRootValue(String paramId)
        {
            return InvokeMethod<String[][]>("getParamRootValue", this.ParameterPanelId, paramId);
        }

        /// <summary>
        /// 获取参数的待选值列表.
        /// </summary>
        /// <param name="paramId">参数id.</param>
        /// <returns>[value,displayValue]的列表组合.</returns>
        public String[][] getParamStandbyValue(String paramId)
        {
            return InvokeMethod<String[][]>("getParamStandbyValue", this.ParameterPanelId, paramId);
        }

        /// <summary>
        /// 获取依赖输入参数的输出参数ID.
        /// </summary>
        /// <param name="paramId">输入参数ID</param>
        /// <returns>输出参数ID</returns>
        public String[] getRelatedOutputParameterIdList(String paramId)
        {
            return InvokeMethod<String[]>("getRelatedOutputParameterIdList", this.ParameterPanelId, paramId);
        }
        public String[][] getParamTreeStandByValue(String paramId)
        {
            return InvokeMethod<String[][]>("getParamTreeStandByValue", this.ParameterPanelId,paramId);
        }

        public Parameter[] getParameterList()
        {
            // A null panel gives the shared empty array; otherwise each value under params becomes
            // one Parameter, in the JSON's property order.
            JObject panel = InvokeMethod<JObject>("getParameterPanel", this.ParameterPanelId);
            if (panel == null)
            {
                return EmptyParamList;
            }
            List<Parameter> list = new List<Parameter>();
            JObject paramsObject = panel.Value<JObject>("params");
            // The foreach casts each value to JObject, so a params entry that is not an object
            // throws InvalidCastException.
            foreach (JObject paramObject in paramsObject.Values())
            {
                list.Add(paramObject.ToObject<Parameter>());
            }
            return list.ToArray();
        }

        #region 联机分析

        /// <summary>
        /// 获取OLAP参数面板参数的默认值.
        /// </summary>
        /// <param name="paramId">参数id.</param>
        /// <returns>参数的默认值.</returns>
        public String[][] getOlapParamDefaultValue(String paramId)
        {
            return InvokeMethod<String[][]>("getOlapParamDefaultValue",this.ParameterPanelId, paramId);
        }

        /// <summary>
        /// 获取OLAP参数面板树型参数根节点的数据.
        /// </summary>
        /// <param name="paramId">树型参数id.</param>
        /// <returns>[value,display,caption]的列表的组合.</returns>
        public String[][] getOlapParamMemberChildren(String paramId, String hierarchyId, String memberName, int from, int count)
        {
            // from and count are passed through unchanged, after the panel id, parameter id,
            // hierarchy id and member name.
            return InvokeMethod<String[][]>("getOlapParamMemberChildren", this.ParameterPanelId, paramId, hierarchyId, memberName, from, count);
        }

        public String[][] getOlapParamLevelMembers(string paramId, String hierarchyId, String memberName, int from, int count)
        {
            // Takes the same arguments in the same order as getOlapParamMemberChildren, but calls
            // getOlapParamLevelMembers.
            return InvokeMethod<String[][]>("getOlapParamLevelMembers", this.ParameterPanelId, paramId, hierarchyId, memberName, from, count);
        }


        /// <summary>
        /// <para>获取树型参数的待选树中查找匹配的数据列表.</para>
        /// </summary>
        /// <param name="paramId">参数ID</param>
        /// <param name="parentField">父级字段</param>
        /// <param name="keyword">关键字(搜索词)</param>
        /// <returns></returns>
        public String[][] searchTreeParamValueByKeyword(string paramId, string parentField, string keyword)
        {
            // Sends the panel id, parameter id, parent field and keyword in that order.
            return InvokeMethod<String[][]>("searchTreeParamValueByKeyword", this.ParameterPanelId, paramId, parentField, keyword);
        }

        #endregion //联机分析

    }
}
