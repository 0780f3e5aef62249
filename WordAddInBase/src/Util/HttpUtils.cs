/*
 * Builds a URL query string from an object's public properties via reflection. For example, new {
 * a = 1, b = "x y" } gives "a=1&b=x%20y".
 */
using System;
using System.Reflection;

namespace WordAddInBase.Util
{
    public static class HttpUtils
    {
        public static string SerializeQueryString(object Parameters)
        {
            string serialized = "";
            int count = 0;
            try
            {
                //object has a collection of name/value pairs
                PropertyInfo[] props = Parameters.GetType().GetProperties();

                foreach (PropertyInfo propInfo in props)
                {
                    // Names are not escaped, and reflection does not guarantee property order. A
                    // null property value triggers the NullReferenceException handled below, as
                    // does a null Parameters.
                    serialized = serialized + propInfo.Name + "=" + System.Uri.EscapeDataString(propInfo.GetValue(Parameters, null).ToString());
                    //prepare for the next parameter            
                    if (++count < props.Length)
                        serialized += "&";
                }
            }
            catch (NullReferenceException e)
            {
                throw new ArgumentNullException("Paramters cannot be a null object", e);
            }
            return serialized;
        }
    }
}
