/*
 * Keeps every value as invariant-culture text in one string dictionary: typed Get and Set go
 * through the TypeDescriptor converter of T, so Set("w", 1.5) stores "1.5" on any machine and
 * Get("w", 0.0) reads it back. Set raises PropertyChanged only when the stored text changes, while
 * Load fills a new store directly, with no events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace Talsarix.Core
{
    /// <summary>
    /// A store of named values. Values are kept as invariant-culture text, so the store reads and
    /// writes the same XML whatever the types: &lt;Properties&gt;&lt;Property key="k" value="v"/&gt;...
    /// </summary>
    public class Properties
    {
        /// <summary>
        /// Holds text only; a missing key and a key set to null are the same, since Set removes the
        /// key for a null value.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        /// <summary>
        /// The value stored under key, converted to T; defaultValue when the key is missing or its
        /// text does not convert.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            string text;
            if (!_values.TryGetValue(key, out text))
            {
                return defaultValue;
            }
            try
            {
                // Any converter failure, such as Get<int> on the text "abc", gives defaultValue
                // instead of throwing.
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void Set<T>(string key, T value)
        {
            string text = value == null ? null : TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
            string old;
            _values.TryGetValue(key, out old);
            // Storing text equal to what is already there returns early, so no event is raised;
            // the key check makes a first value always count as a change.
            if (old == text && _values.ContainsKey(key))
            {
                return;
            }
            if (text == null)
            {
                _values.Remove(key);
            }
            else
            {
                _values[key] = text;
            }
            if (PropertyChanged != null)
            {
                // The event carries the old and new texts, not the typed values, with null
                // standing for a key that was absent or removed.
                PropertyChanged(this, new PropertyChangedEventArgs(this, key, old, text));
            }
        }

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("Properties");
            // Entries are written in the dictionary's own order, one element per key.
            foreach (KeyValuePair<string, string> pair in _values)
            {
                writer.WriteStartElement("Property");
                writer.WriteAttributeString("key", pair.Key);
                writer.WriteAttributeString("value", pair.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public static Properties Load(XmlNode element)
        {
            Properties properties = new Properties();
            // Only Property elements directly under the given element are read; one missing either
            // attribute is skipped, and a repeated key keeps its last value.
            foreach (XmlNode node in element.SelectNodes("Property"))
            {
                XmlAttribute key = node.Attributes["key"];
                XmlAttribute value = node.Attributes["value"];
                if (key != null && value != null)
                {
                    properties._values[key.Value] = value.Value;
                }
            }
            return properties;
        }
    }
}
