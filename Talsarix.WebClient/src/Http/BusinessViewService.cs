/*
 * Sends typed remote calls for the "BusinessViewService" endpoint. ServiceBase.InvokeMethod passes
 * the connection, the service name, a method name and the arguments to RemoteInvoker, and returns
 * the result as the requested type. BusinessViewService keeps a client id, which openBusinessView
 * takes from the first element of the reply. closeBusinessView, getOutputParameters,
 * getOutputFieldByID and getOutputFieldList send that stored id, so they need an earlier open or
 * the two-argument constructor. The ById variants take a resource id and do not use the stored
 * client id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;


namespace Talsarix.WebClient.Http
{
    public class BusinessViewOutputFieldBO
    {
        public string id;
        public string alias;
        public string desc;
        public string dataFormat;
        public string name;
    }

    public class IField
    {
        //显示列表中显示的字段ID
        public string id;
        //显示列表中显示的字段名称
        public string name;
        public string alias;
        public string desc;
        //显示列表中字段显示格式
        public string dataFormat;
        //显示列表中字段的数据类型
        public ValueType dataType;
    }

    public abstract class ServiceBase
    {
        public abstract string ServiceName { get; }
        public WebConnect WebConnect { get; set; }
        public ServiceBase(WebConnect webConnect)
        {
            WebConnect = webConnect;
        }
        /// <summary>
        /// The generic overload returns the remote result typed as T, while the overload below
        /// discards any result.
        /// </summary>
        public T InvokeMethod<T>(string methodName, params object[] args)
        {
            return RemoteInvoker.InvokeMethod<T>(this.WebConnect, this.ServiceName, methodName, args);
        }
        public void InvokeMethod(string methodName, params object[] args)
        {
            RemoteInvoker.InvokeMethod(this.WebConnect, this.ServiceName, methodName, args);
        }
    }


    public class BusinessViewService : ServiceBase
    {
        public static readonly string SERVICE_NAME = "BusinessViewService";
        /// <summary>
        /// Public and overwritten by each openBusinessView call, so it always holds the client id
        /// of the most recent open.
        /// </summary>
        public string _clientId;
        public override string ServiceName { get { return SERVICE_NAME; } }

        public string ResId { get; protected set; }

        public BusinessViewService(WebConnect webConnect) : base(webConnect) { }

        public BusinessViewService(WebConnect webConnect, string clientId) : base(webConnect)
        {
            _clientId = clientId;
        }

        /// <summary>
        /// ResId is set before arr[0] is read, so a null or empty reply still updates ResId before
        /// the exception; because of the "as string" cast, a non-string first element leaves the
        /// client id null.
        /// </summary>
        public object[] openBusinessView(string resId)
        {
            var arr = InvokeMethod<object[]>("openBusinessView", resId);
            this.ResId = resId;
            //clientId, header, hasTree, hasFilter
            this._clientId = arr[0] as string;
            return arr;
        }
        public void closeBusinessView()
        {
            InvokeMethod("closeBusinessView", _clientId);
        }
        public Parameter[] getOutputParameters()
        {
            return InvokeMethod<Parameter[]>("getOutputParameters", _clientId);
        }
        public BusinessViewOutputFieldBO getOutputFieldByID(string fieldId)
        {
            return InvokeMethod<BusinessViewOutputFieldBO>("getOutputFieldByID", _clientId, fieldId);
        }
        public IField[] getOutputFieldList()
        {
            return InvokeMethod<IField[]>("getOutputFieldList", _clientId);
        }
        public IField[] getOutputFieldListById(string resId)
        {
            return InvokeMethod<IField[]>("getOutputFieldListById", resId);
        }
        public IField[] getOutputFieldListByTalsarixXDatasetId(string resId)
        {
            return InvokeMethod<IField[]>("getOutputFieldListByTalsarixXDatasetId", resId);
        }
        public Parameter[] getOutputParametersById(string resId)
        {
            return InvokeMethod<Parameter[]>("getOutputParametersById", resId);
        }
        public Parameter[][] getOutputParametersByIds(string[] resId)
        {
            // The cast makes the whole string array a single params argument, so {"a","b"} goes as
            // one element rather than being spread into two arguments.
            return InvokeMethod<Parameter[][]>("getOutputParametersByIds", (object)resId);
        }
    }
}
