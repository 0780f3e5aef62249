/*
 * Queries catalog metadata on the server through remote calls that keep no state in this class:
 * the documents related to a catalog resource, and the index status.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Talsarix.WebClient.Http {
    /// <summary>
    /// Catalog entry as returned by getRelated; flag "0" and docOrder -1 remain when the reply
    /// omits those fields.
    /// </summary>
    public class CatalogDocument
    {
        public String alias;
        public String desc;
        public String id;
        public String name;
        public String type;
        public String content;
        public String path;
        public List<String> refid;
        public List<String> affid;
        public String flag = "0";
        public Int32 docOrder = -1;
    }

    public class CategoryResource
    {
        public String id;
        public String name;
        public String alias;
        public String desc;
        public String type;
    }
    /// <summary>
    /// 目录服务.
    /// </summary>
    public class MetadataService : ServiceBase {

        public static readonly String SERVICE_NAME = "MetadataService";

        public override String ServiceName {
            get { return SERVICE_NAME; }
        }

        public MetadataService(WebConnect webConnect)
            : base(webConnect)
        {
           
        }

        /// <summary>
        /// 查询获得相关项
        /// </summary>
        /// <param name="res">用于查询的目录项</param>
        /// <param name="filters">过滤项，用于过滤查询的结果</param>
        /// <returns>查询结果</returns>
        public List<CatalogDocument> getRelated(CategoryResource res, List<String> filters)
        {
            // The resource is converted to a JObject from its public fields, so id, name, alias,
            // desc and type travel together as one argument, followed by the filter list.
            return InvokeMethod<List<CatalogDocument>>("getRelated", JObject.FromObject(res), filters);
        }

        public IndexStatus getIndexStatus()
        {
            // Takes no arguments and deserializes the reply into IndexStatus.
            return InvokeMethod<IndexStatus>("getIndexStatus");
        }

    }
}
