/*
 * Plain data holder for a hierarchy's dimension caption, its caption and its unique name.
 */
namespace Talsarix.WebClient
{
    public class IHierarchy
    {
        public string dimensionCaption;

        public string hierarchyCaption;

        public string hierarchyUniqueName;

        public IHierarchy()
        {
        }
    }
}
