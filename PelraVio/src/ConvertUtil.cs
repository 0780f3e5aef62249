using System;
using System.Globalization;

namespace PelraVio
{
    /// <summary>
    /// Conversions of the Office version strings and of spreadsheet column numbers.
    /// </summary>
    static class ConvertUtil
    {
        /// <summary>
        /// The major.minor number of an application version such as "16.0" (12 is Office 2007, 14 is
        /// 2010, 15 is 2013); defaultVersion when the text holds none.
        /// </summary>
        public static double GetApplicationVersion(string version, int defaultVersion)
        {
            string[] fields = (version ?? string.Empty).Split('.');
            string text = fields.Length > 1 ? fields[0] + "." + fields[1] : fields[0];
            double result;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultVersion;
        }

        /// <summary>
        /// The build number of an application build: the third field of "major.minor.build[.revision]"
        /// such as "16.0.4266", or the whole text when it is a bare number such as "4266"; 0 when
        /// there is none.
        /// </summary>
        public static double GetBuildVesion(string build)
        {
            string[] fields = (build ?? string.Empty).Split('.');
            string text = fields.Length == 1 ? fields[0] : fields.Length > 2 ? fields[2] : null;
            double result;
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// The spreadsheet name of a 1-based column number: 1 is A, 26 is Z, 27 is AA, 703 is AAA.
        /// </summary>
        public static string ToExcelColumnName(int column)
        {
            if (column < 1)
            {
                throw new ArgumentOutOfRangeException("column", column, Resources.ConvertUtil_ToExcelColumnName_MustBePositive);
            }
            string name = string.Empty;
            while (column > 0)
            {
                column--;
                name = (char)('A' + column % 26) + name;
                column /= 26;
            }
            return name;
        }
    }
}
