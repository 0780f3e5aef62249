namespace WordAddInBase.Tree
{
    /// <summary>
    /// 显示类型. Values below PARAM can be inserted; the names are written to documents and used as
    /// image keys. The upper-case names are the ones 003 writes, the others are the names 002 uses
    /// for the same values. Members are listed in ascending order, each name placed where
    /// Enum.ToString picks the upper-case one.
    /// </summary>
    public enum ReportDisplayType
    {
        FOLDER = 0,
        Table = 1, Grid = 1, CommonTable = 1, GRID = 1, SheetTable = 1,
        Cell = 2, CALCULATE_RULE = 2, CellValue = 2,
        Chart = 3, EXCEL_CHART = 3,
        Image = 4, IMAGE = 4, CrossTable = 4,
        PdfFile = 5, EXCEL_FILE = 5, LocalExcelFile = 5,
        Param = 6, PARAM = 6,
        PICKDATA = 7,
        TYPECOUNT = 8
    }
}
