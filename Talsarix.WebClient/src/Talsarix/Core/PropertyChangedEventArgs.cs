using System;

namespace Talsarix.Core
{
    /// <summary>
    /// Tells which key of a Properties store changed, with the value before and after.
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedEventArgs(Properties properties, string key, object oldValue, object newValue)
        {
            Properties = properties;
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public Properties Properties { get; private set; }

        public string Key { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }
}
