/*
 * Holds a parameter value with an optional database type and value type; either may be null.
 */
using System;

namespace Talsarix.WebClient
{
    public class ParamValue
    {
        public DBType? dBType;

        public object value;

        public ValueType? valueType;

        public ParamValue()
        {
        }
    }
}
