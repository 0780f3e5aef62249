namespace WordAddInBase
{
    /// <summary>
    /// The host the add-in runs in. Its name is sent to the server with every call, and the licence
    /// checked at login is the one named after it. 002 names the same two values Word and WORD,
    /// and PowerPoint, PPT and PowerPointAddin. Listed so that Enum.ToString gives WordPlugin
    /// and PowerPointPlugin.
    /// </summary>
    public enum PluginType
    {
        Word = 0, WORD = 0, WordPlugin = 0,
        PowerPoint = 1, PowerPointPlugin = 1, PPT = 1, PowerPointAddin = 1
    }
}
