namespace JsonPath
{
    #region Imports

    using System;
    using System.Collections;

    #endregion

    /// <summary>
    /// Defines a node in a hierarchy of selections, capturing the
    /// current value an the path to it (potentially different from
    /// the path requested if a pattern matched more than once).
    /// </summary>
    
    [Serializable]
    public sealed class JsonPathNode
    {
        private readonly object value;
        private readonly string path;

        public JsonPathNode(object value, string path)
        {
            // The path must be non-null and non-empty. The value may be null.
            if (path == null)
                throw new ArgumentNullException("path");

            if (path.Length == 0)
                throw new ArgumentException("path");

            this.value = value;
            this.path = path;
        }

        public object Value { get { return value; } }

        public string Path { get { return path; } }

        public override string ToString()
        {
            return Path + " = " + Value;
        }

        public static object[] ValuesFrom(ICollection nodes)
        {
            // A null collection yields an empty array. Every element must be a JsonPathNode, or
            // the cast in the loop throws. The output follows the collection's enumeration order.
            var values = new object[nodes != null ? nodes.Count : 0];

            if (values.Length > 0)
            {
                var i = 0;
                foreach (JsonPathNode node in nodes)
                    values[i++] = node.Value;
            }

            return values;
        }

        public static string[] PathsFrom(ICollection nodes)
        {
            var values = new string[nodes != null ? nodes.Count : 0];

            if (values.Length > 0)
            {
                var i = 0;
                foreach (JsonPathNode node in nodes)
                    values[i++] = node.Path;
            }

            return values;
        }
    }
}
