namespace Talsarix.WebClient.Util
{
    public static class StringUtil
    {
        /// <summary>
        /// The text of obj, or an empty string for null.
        /// </summary>
        public static string Default(object obj)
        {
            return obj == null ? string.Empty : obj.ToString();
        }

        /// <summary>
        /// Ordinal comparison that takes null: two nulls are equal, null and "" are not.
        /// </summary>
        public static bool equals(string a, string b)
        {
            return string.Equals(a, b);
        }
    }
}
