/*
 * Lets the JsonPath walker work over Json.NET tokens. A JObject is treated as an object whose
 * members are its property names. A JArray is treated as an array whose members are decimal index
 * strings. Anything else is a primitive with no members. JsonUtil gives a new instance to each
 * JsonPathContext it builds.
 */
namespace Talsarix.WebClient.Util
{
    using JsonPath;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public sealed class JsonNetValueSystem : IJsonPathValueSystem
    {
        public bool HasMember(object value, string member)
        {
            if (value is JObject)
            {
                return ((value as JObject).Property(member) != null);
            }
            if (value is JArray)
            {
                // A non-numeric member parses to -1 and so counts as absent. On a three-item
                // array, "2" is present and "3" is not.
                int index = this.ParseInt(member, -1);
                return ((index >= 0) && (index < (value as JArray).Count));
            }
            return false;
        }

        public object GetMemberValue(object value, string member)
        {
            if (value is JObject)
            {
                // The JObject indexer gives null for a missing property instead of throwing.
                return (value as JObject)[member];
            }
            if (value is JArray)
            {
                int index = this.ParseInt(member, -1);
                // Bounds are not checked here, only in HasMember. A non-numeric member reaches the
                // indexer as -1.
                return (value as JArray)[index];
            }
            return null;
        }
        public IEnumerable GetMembers(object value)
        {
            // Only JObject property names are listed, so value must be a JObject; array members
            // are not enumerated here.
            JObject jobject = value as JObject;
            List<string> list = new List<string>();
            foreach (JProperty property in jobject.Properties())
            {
                list.Add(property.Name);
            }
            return list;
        }

        public bool IsObject(object value)
        {
            return (value is JObject);
        }

        public bool IsArray(object value)
        {
            return (value is JArray);
        }

        public bool IsPrimitive(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Every non-container token counts as primitive, including a JValue that holds JSON
            // null.
            return (!this.IsArray(value) && !this.IsObject(value));
        }

        private int ParseInt(string s, int defaultValue)
        {
            int result;
            if (!int.TryParse(s, out result))
            {
                return defaultValue;
            }
            return result;
        }
    }
}
