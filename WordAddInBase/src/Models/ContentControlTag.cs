/*
 * Checks whether a string is a JSON object with a string BookmarkName, and models that tag. The
 * generic subclass adds an optional typed ContentControl payload. IsCanParse checks only the shape
 * of the JSON and builds no tag object.
 */
using System;
using Newtonsoft.Json;
using System.Windows.Forms;
using WordAddInBase.Tree;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Linq;

namespace WordAddInBase.Models
{
    public class ContentControlTag 
    {
        /// <summary>
        /// BookmarkName is marked required at the property level. No other properties are listed or
        /// forbidden, so extra keys still pass.
        /// </summary>
        private static readonly string schemaJson = @"{
                                          'description': 'A content control tag',
                                          'type': 'object',
                                          'properties':
                                          {
                                            'BookmarkName': { 'type':'string', 'required': true }
                                          }
                                        }";
        private static readonly JsonSchema schema = JsonSchema.Parse(schemaJson);

        /// <summary>
        /// Returns false for null or empty input. It also returns false for anything JObject.Parse
        /// rejects, such as malformed text or a top-level array like "[1]". For example,
        /// {"BookmarkName":"b1"} gives true and {"BookmarkName":5} gives false.
        /// </summary>
        public static bool IsCanParse(string json)
        {
            bool result = true;
            if (string.IsNullOrEmpty(json))
            {
                result = false;
            }
            if (result)
            {
                try
                {
                    var jObject = JObject.Parse(json);
                    result = jObject.IsValid(schema);
                }
                catch (Exception)
                {
                    result = false;
                }
            }

            return result;
        } 

        public string BookmarkName { get; set; }
    }

    public class ContentControlTag<T> : ContentControlTag
    {
        /// <summary>
        /// A null payload is left out of the serialized tag rather than written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public T ContentControl { get; set; }
    }
}
