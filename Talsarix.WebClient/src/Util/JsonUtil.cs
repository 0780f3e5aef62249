/*
 * Reads values out of Json.NET data in two ways. GetJVal walks a dot-separated path by hand and
 * parses any JSON text it meets along the way. SelectNodes and GetValeByJsonPath instead run a
 * JSONPath expression through a JsonPathContext that uses JsonNetValueSystem as its value system.
 */
using System;

namespace Talsarix.WebClient.Util
{
    using JsonPath;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public static class JsonUtil
    {
        public static object GetJVal(object obj, string path)
        {
            // Segments are split on '.' only, so an array index must be a segment of its own.
            // "rows.0.name" and "rows.[0].name" both work. "rows[0].name" does not, because
            // JObject would look up "rows[0]" as a literal property name.
            string[] indices = path.Split(".".ToCharArray());
            object value = obj;
            for (int i = 0; i < indices.Length; i++)
            {
                // A missing property, or a number, boolean or null met before the path ends, gives
                // null, and the rest of the path leaves it null.
                if (value is JObject)
                {
                    value = ((JObject) value).GetValue(indices[i]);
                }
                else if (value is JValue && ((JValue) value).Type == JTokenType.String)
                {
                    // A string token holding JSON text is parsed and the lookup continues inside
                    // it. For example, {"cfg":"{\"a\":1}"} with path "cfg.a" gives 1. Text that is
                    // not a JSON object makes JObject.Parse throw.
                    value = JObject.Parse((string) ((JValue) value).Value).GetValue(indices[i]);
                }
                else if (value is string)
                {
                    value = JObject.Parse((string) value).GetValue(indices[i]);
                }
                else if (value is JArray)
                {
                    int start = indices[i].IndexOf('[');
                    int end = indices[i].LastIndexOf(']');
                    // The index is the text between the first '[' and the last ']', or the whole
                    // segment when there are no brackets. "[2]" gives "2" and "3" gives "3". "[]"
                    // falls back to "[]", which int.Parse then rejects.
                    string index = ((start < 0) || (end <= (start + 1)))
                        ? indices[i]
                        : indices[i].Substring(start + 1,  end - start - 1);
                    // A non-numeric or out-of-range index throws instead of yielding null.
                    value = ((JArray) value)[int.Parse(index)];
                }
                else
                {
                    value = null;
                }
            }
            return value;
        }

        public static JsonPathNode[] SelectNodes(object obj, string jsonPath)
        {
            JsonPathContext context = new JsonPathContext
            {
                ValueSystem =  new JsonNetValueSystem()
            };
            return context.SelectNodes(obj, jsonPath);
        }

        public static object GetValeByJsonPath(object obj, string jsonPath)
        {
            JsonPathContext context = new JsonPathContext
            {
                ValueSystem = new JsonNetValueSystem()
            };
            JsonPathNode[] nodes = context.SelectNodes(obj, jsonPath);
            // Only the first match is returned, and the count is not checked, so the path must
            // match at least one node.
            return nodes[0].Value;
        }
    }
}
