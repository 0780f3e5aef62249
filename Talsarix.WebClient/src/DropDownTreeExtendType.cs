/*
 * Two ways a drop-down tree is extended. Parameter stores one in treeExtType.
 */
namespace Talsarix.WebClient
{
    public enum DropDownTreeExtendType
    {
        PARENT_CHILD,
        EXT_STANDARD
    }
}
