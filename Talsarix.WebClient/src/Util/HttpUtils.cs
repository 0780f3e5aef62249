/*
 * Turns an object's public properties into a query string. For example, new { a = 1, b = "x y" }
 * gives "a=1&b=x%20y". Values are escaped; names are not.
 */
using System;

namespace Talsarix.WebClient.Util
{
	public static class HttpUtils
	{
		public static string SerializeQueryString(object Parameters)
		{
			string serializedData = "";
			int i = 0;
			try
			{
				System.Reflection.PropertyInfo[] properties = Parameters.GetType().GetProperties();
				for (int j = 0; j < properties.Length; j++)
				{
					System.Reflection.PropertyInfo prop = properties[j];
					serializedData = serializedData + prop.Name + "=" + Uri.EscapeDataString(prop.GetValue(Parameters, null).ToString());
					// The running count puts '&' only between pairs, never after the last one.
					if (++i < properties.Length)
					{
						serializedData += "&";
					}
				}
			}
			catch (NullReferenceException ex)
			{
				// A null Parameters, or any property whose value is null, ends up here as an
				// ArgumentNullException.
				throw new ArgumentNullException("Paramters cannot be a null object", ex);
			}
			return serializedData;
		}
	}
}
