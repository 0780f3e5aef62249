/*
 * Data holder for a level: its depth, its owning IHierarchy, the hierarchy name and its unique
 * name.
 */
namespace Talsarix.WebClient
{
    public class ILevel
    {
        public int depth;

        public IHierarchy hierarchy;

        public string hierarchyName;

        public string uniqueName;

        public ILevel()
        {
        }
    }
}
