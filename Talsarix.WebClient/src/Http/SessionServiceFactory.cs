/*
 * Picks the session service for a catalog element type. Each call builds a new service for the
 * given connection, several types share one service class, and an unmapped type yields null. The
 * string overload parses the type name first and then uses the same mapping.
 */
using System;

namespace Talsarix.WebClient.Http
{
    public static class SessionServiceFactory
    {
        public static SessionService BuildService(CatalogElementType type, WebConnect webConnect)
        {
            switch (type)
            {
                case CatalogElementType.SIMPLE_REPORT:
                case CatalogElementType.GRID:
                case CatalogElementType.HYPERLINK:
                case CatalogElementType.PARAMREPORT:
                    return new ClientReportService(webConnect);
                case CatalogElementType.OLAP_REPORT:
                    return new OlapQueryService(webConnect);
                case CatalogElementType.Dashboard:
                case CatalogElementType.DashboardMap:
                case CatalogElementType.DashboardChart:
                case CatalogElementType.DashboardNetwork:
                    return new DashboardService(webConnect);
                case CatalogElementType.METRIC_REPORT:
                case CatalogElementType.FREE_REPORT:
                    return new ManageReportService(webConnect);
                case CatalogElementType.SPREADSHEET_REPORT:
                case CatalogElementType.EXCELREPORT:
                case CatalogElementType.WORDREPORT:
                    return new SpreadSheetReportModuleService(webConnect);
                case CatalogElementType.COMBINED_QUERY:
                case CatalogElementType.QUERY:
                    return new CombinedQueryService(webConnect);
                case CatalogElementType.INSIGHT:
                    return new InsightService(webConnect);
                default:
                    // Any other enum value ends here, including one parsed from a numeric string,
                    // so callers must check for null.
                    return null;
            }
        }

        public static SessionService BuildService(String type, WebConnect webConnect)
        {
            // Enum.Parse is case-sensitive here. "GRID" gives a ClientReportService, "grid" throws
            // ArgumentException, and null throws ArgumentNullException.
            return BuildService((CatalogElementType)Enum.Parse(typeof(CatalogElementType), type), webConnect);
        }
    }
}
