namespace WordAddInBase.Tree
{
    /// <summary>
    /// 报表刷新方式: how a refresh gets the report's parameters. The name is saved with the node.
    /// </summary>
    public enum RefreshType
    {
        Unknow,
        DEFAULT_VALUE,
        SHOW_PARAMETER_PANEL
    }
}
