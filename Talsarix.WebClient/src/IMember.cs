/*
 * Data holder for a member. The member links to its parent both as an object and by unique name,
 * and level points to an ILevel, which points on to an IHierarchy.
 */
namespace Talsarix.WebClient
{
    public class IMember
    {
        public bool calculated;

        public string caption;

        public long childrenCardinality;

        public bool hasParent;

        public ILevel level;

        public IMember parent;

        public string parentUniqueName;

        public string uniqueName;

        public IMember()
        {
        }
    }
}
