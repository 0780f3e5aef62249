/*
 * Only the names matter for matching menu items. The values follow declaration order, from 0 for
 * RENAME to 18 for DISPLAYASCHART, with no explicit numbers.
 */
namespace WordAddInBase.Tree
{
    /// <summary>
    /// 树右键菜单命令; the name is the menu item's Name.
    /// </summary>
    public enum TreeContextMenuCommand
    {
        RENAME,
        EDIT,
        REFRESHDATA,
        REFRESHDATAANDSTYLE,
        CONVERTTOSTATIC,
        DELETEDATA,
        DELETEREPORT,
        DELETENODE,
        PARAMSETTING,
        USEDEFAULTPARAM,
        USEPARAMPANEL,
        REFRESH,
        PREVIEWREPORT,
        IMPORT,
        IMPORTRULE,
        GETGRIDDATA,
        CREATECALCULATORRULE,
        DISPLAYASGRID,
        DISPLAYASCHART
    }
}
