namespace WordAddInBase.Tree
{
    /// <summary>
    /// 计算规则类型: a cell of the report's table (GRID, also named CELL, Report and CellValue) or a
    /// parameter's value (PARAMETER, also named Param and ConditionValue). Listed so that
    /// Enum.ToString gives GRID and PARAMETER.
    /// </summary>
    public enum CalculateRuleType
    {
        CELL = 0, Report = 0, CellValue = 0, GRID = 0,
        Param = 1, PARAMETER = 1, ConditionValue = 1
    }
}
