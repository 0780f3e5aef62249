/*
 * Wraps "CatalogService" remote calls and builds in-memory catalog trees from their results.
 * CatalogElementCache fetches the root elements and the flat element list, then indexes that list
 * by parent id (Trees) and by id (NodeDict). TreeNodeCache.Build wraps each root in a TreeData and
 * recursively attaches children from Trees, sorted by order. Every TreeData registers itself in
 * the shared TreeDataDict for lookup by Find. Filter and RemoveEmpty then prune the tree by type,
 * and RemoveEmpty uses each node's memoized VaildCount. Build reads RootElements and Trees, so it
 * needs a successful Cache first.
 */
using Newtonsoft.Json;
using System.Linq;

namespace Talsarix.WebClient.Http
{
    public class ICatalogElement
    {
        public string alias;
        public string customImage;
        public string desc;
        public bool detectChild;
        public string extended;
        public bool hasChild;
        public bool hiddenInBrowse;
        public string id;
        public string name;
        public int order;
        public string type;
        public string pid;
        public string author;
        public string createdDate;
        public string customMobileImage;
    }

    public class ICatalogElementInfo
    {
        public ICatalogElement element;
        public ICatalogElement[] children;
    }

    public class CatalogService : ServiceBase
    {
        public static readonly string SERVICE_NAME = "CatalogService";
        public override string ServiceName { get { return SERVICE_NAME; } }

        public CatalogService(WebConnect webConnect) : base(webConnect) { }

        public ICatalogElement[] getChildElements(string parentId)
        {
            return InvokeMethod<ICatalogElement[]>("getChildElements", parentId);
        }

        public ICatalogElement[] getRootElements()
        {
            return InvokeMethod<ICatalogElement[]>("getRootElements");
        }

        public ICatalogElement getCatalogElementById(string id)
        {
            return InvokeMethod<ICatalogElement>("getCatalogElementById", id);
        }

        public ICatalogElement getParentCatalogElement(string id)
        {
            return InvokeMethod<ICatalogElement>("getParentCatalogElement", id);
        }

        public ICatalogElement[] getCatalogElementPath(string nodeId)
        {
            return InvokeMethod<ICatalogElement[]>("getCatalogElementPath", nodeId);
        }

        public ICatalogElement createFolder(string parentNodeId, string name, string alias, string desc, string type, bool hiddenInBrowse)
        {
            return InvokeMethod<ICatalogElement>("createFolder", parentNodeId, name, alias, desc, type, hiddenInBrowse);
        }

        public ICatalogElement updateCatalogElement(string nodeId, string alias, string desc)
        {
            return InvokeMethod<ICatalogElement>("updateCatalogElement", nodeId, alias, desc);
        }

        public void updateCatalogNode(string id, string jsonNodeConfig, string wholeExtended)
        {
            InvokeMethod("updateCatalogNode", id, jsonNodeConfig, wholeExtended);
        }

        public ICatalogElement[][] getNodesAndParentEx(string condition, string purview, int limit)
        {
            return InvokeMethod<ICatalogElement[][]>("getNodesAndParentEx", condition, purview, limit);
        }

        public string getCatalogElementFullPath(string resId)
        {
            return InvokeMethod<string>("getCatalogElementFullPath", resId);
        }

        public bool isCatalogElementAccessible(string id, string type)
        {
            return InvokeMethod<bool>("isCatalogElementAccessible", id, type);
        }

        public void deleteCatalogElement(string id)
        {
            InvokeMethod("deleteCatalogElement", id);
        }

        public void deleteCatalogElementWithoutCheck(string id)
        {
            InvokeMethod("deleteCatalogElementWithoutCheck", id);
        }

        public System.Collections.Generic.List<ICatalogElement> getTree()
        {
            return InvokeMethod<System.Collections.Generic.List<ICatalogElement>>("getTree");
        }

        public void changeChildrenOrders(string parentId, string[] childrenId)
        {
            InvokeMethod("changeChildrenOrders", parentId, childrenId);
        }

        public ICatalogElementInfo[] getCatalogElementInfos(string[] ids)
        {
            return InvokeMethod<ICatalogElementInfo[]>("getCatalogElementInfos", ids);
        }
    }

    public class CatalogElementCache
    {
        public CatalogElementCache()
        {
            this.Trees = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ICatalogElement>>();
            this.Cached = false;
            this.NodeDict = new System.Collections.Generic.Dictionary<string, ICatalogElement>();
        }

        /// <summary>
        /// RootElements and AllElements are replaced before the dictionaries are cleared, so a
        /// failure partway leaves new lists beside partly rebuilt dictionaries and only sets Cached
        /// to false.
        /// </summary>
        public void Cache(CatalogService serv)
        {
            try
            {
                this.RootElements = serv.getRootElements();
                this.AllElements = serv.getTree();
                this.Trees.Clear();
                this.NodeDict.Clear();
                // Example: A (pid null), B (pid A) and C (pid A) give Trees {A: [B, C]} and
                // NodeDict {A, B, C}; A itself is not listed as anyone's child.
                foreach(var n in AllElements)
                {
                    if(n.pid != null)
                    {
                        System.Collections.Generic.List<ICatalogElement> children = null;
                        if(!this.Trees.TryGetValue(n.pid, out children))
                        {
                            children = new System.Collections.Generic.List<ICatalogElement>();
                            this.Trees.Add(n.pid, children);
                        }
                        children.Add(n);
                    }
                    // Dictionary.Add throws on a repeated id, which the catch below turns into
                    // Cached = false.
                    this.NodeDict.Add(n.id, n);
                }
                this.Cached = true;
            }
            catch(System.Exception)
            {
                this.Cached = false;
            }
        }

        public void Cache(WebConnect conn)
        {
            this.Cache(new CatalogService(conn));
        }

        /// <summary>
        /// Becomes true only after every element has been indexed without an exception.
        /// </summary>
        public bool Cached { get; protected set; }
        public ICatalogElement[] RootElements { get; protected set; }
        public System.Collections.Generic.List<ICatalogElement> AllElements { get; protected set; }
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ICatalogElement>> Trees { get; protected set; }
        public System.Collections.Generic.Dictionary<string, ICatalogElement> NodeDict { get; protected set; }
    }

    public class TreeNodeCache
    {
        public TreeNodeCache()
        {
            this.Roots = new System.Collections.Generic.List<TreeData>();
            this.TreeDataDict = new System.Collections.Generic.Dictionary<string, TreeData>();
        }

        /// <summary>
        /// All roots are wrapped and registered first, then each subtree is built. A null
        /// RootElements throws NullReferenceException, and a repeated id anywhere throws
        /// ArgumentException from the TreeData constructor; neither is caught here.
        /// </summary>
        public void Build(CatalogElementCache cache)
        {
            this.Roots.Clear();
            this.TreeDataDict.Clear();
            foreach(var n in cache.RootElements)
            {
                this.Roots.Add(new TreeData(n, this));
            }
            foreach(var n in this.Roots)
            {
                n.BuildTree(cache);
            }
        }

        /// <summary>
        /// The CatalogElementType overload of RemoveEmpty converts the types to their names before
        /// pruning.
        /// </summary>
        public void BuildAndRemoveEmpty(CatalogElementCache cache, CatalogElementType[] filterTypes)
        {
            this.Build(cache);
            this.RemoveEmpty(filterTypes);
        }
        /// <summary>
        /// Keeps only roots whose type is listed and recurses into them; a dropped root loses its
        /// whole subtree. TreeDataDict and the cached counts are left as they were, so Find still
        /// returns removed nodes.
        /// </summary>
        public void Filter(string[] types)
        {
            var removeIdxs = new System.Collections.Generic.List<int>();
            var hashSet = new System.Collections.Generic.HashSet<string>(types);
            for(int i=0; i < this.Roots.Count; ++i)
            {
                TreeData n = this.Roots[i];
                if(System.Array.IndexOf(types, n.Node.type) < 0)
                {
                    // Inserting at the front stores indexes in descending order, so removal runs
                    // from the end and earlier indexes stay valid. For example, dropping 1 and 3
                    // gives [3, 1].
                    removeIdxs.Insert(0, i);
                }
                else
                {
                    n.Filter(hashSet); // 逐个排除
                }
            }
            foreach(var n in removeIdxs)
            {
                this.Roots.RemoveAt(n);
            }
        }

        /// <summary>
        /// Drops roots whose subtree has no leaf of a listed type and prunes the rest the same way.
        /// Unlike Filter, it keeps non-matching inner nodes that still lead to a matching leaf.
        /// </summary>
        public void RemoveEmpty(string[] types)
        {
            var removeIdxs = new System.Collections.Generic.List<int>();
            var hashSet = new System.Collections.Generic.HashSet<string>(types);
            for(int i=0; i < this.Roots.Count; ++i)
            {
                TreeData root = this.Roots[i];
                if(root.VaildCount(hashSet)==0)
                {
                    removeIdxs.Insert(0, i);
                }
                else
                {
                    root.RemoveEmpty(hashSet);
                }
            }
            foreach(var i in removeIdxs)
            {
                this.Roots.RemoveAt(i);
            }
        }

        public System.Collections.Generic.List<TreeData> Roots { get; protected set; }
        public System.Collections.Generic.Dictionary<string, TreeData> TreeDataDict { get; protected set; }

        public void RemoveEmpty(CatalogElementType[] filterTypes)
        {
            // Uses each enum value's ToString name, so a value matches only when Node.type holds
            // exactly that name.
            string[] types = filterTypes.Select( n => n.ToString()).ToArray();
            this.RemoveEmpty(types);
        }
        /// <summary>
        /// Returns null for an unknown id; Dictionary.TryGetValue throws ArgumentNullException for
        /// a null id.
        /// </summary>
        public TreeData Find(string id)
        {
            TreeData data = null;
            this.TreeDataDict.TryGetValue(id, out data);
            return data;
        }
    }

    public class TreeData
    {
        /// <summary>
        /// The owning cache whose TreeDataDict every node registers in.
        /// </summary>
        private TreeNodeCache _parent;
        /// <summary>
        /// -1 means not yet computed; otherwise holds the count from the first VaildCount call.
        /// </summary>
        private int _vaildCount;

        public ICatalogElement Node { get; protected set; }
        public System.Collections.Generic.List<TreeData> Children { get; protected set; }

        /// <summary>
        /// Registering with Dictionary.Add makes a repeated id throw, which also stops a parent-id
        /// cycle from recursing forever.
        /// </summary>
        public TreeData(ICatalogElement n, TreeNodeCache parent)
        {
            this.Children = new System.Collections.Generic.List<TreeData>();
            this.Node = n;
            this._vaildCount = -1;
            this._parent = parent;
            this._parent.TreeDataDict.Add(n.id, this);
        }

        /// <summary>
        /// Nodes with no entry in Trees keep an empty Children list. The sort is List.Sort, which
        /// is unstable, so siblings with equal order may swap places.
        /// </summary>
        public TreeData BuildTree(CatalogElementCache cache)
        {
            var children = new System.Collections.Generic.List<ICatalogElement>();
            if(cache.Trees.TryGetValue(this.Node.id, out children))
            {
                foreach(var n in children)
                {
                    this.Children.Add(new TreeData(n, this._parent).BuildTree(cache));
                }
                // Children sort by ascending order value, e.g. orders 1, 3, 2 become 1, 2, 3.
                this.Children.Sort((n1, n2) => n1.Node.order.CompareTo(n2.Node.order));
            }
            return this;
        }

        /// <summary>
        /// The count is computed on the first call and then reused, so later calls with a different
        /// type set still return the first result.
        /// </summary>
        public int VaildCount(System.Collections.Generic.HashSet<string> types)
        {
            if(this._vaildCount < 0)
            {
                this._vaildCount = this.Count(types);
            }
            return this._vaildCount;
        }

        /// <summary>
        /// A leaf counts 1 if its type is listed, else 0, and an inner node sums its children
        /// without counting its own type. Example: a folder holding a matching leaf and an empty
        /// non-matching folder counts 1.
        /// </summary>
        private int Count(System.Collections.Generic.HashSet<string> types)
        {
            if(this.Children == null || this.Children.Count == 0)
            {
                if(!types.Contains(this.Node.type))
                {
                    return 0;
                }
                return 1;
            }
            int count = 0;
            foreach(var n in this.Children)
            {
                count += n.VaildCount(types);
            }
            return count;
        }

        /// <summary>
        /// Only the children are tested here, because the caller has already tested this node's own
        /// type.
        /// </summary>
        public void Filter(System.Collections.Generic.HashSet<string> types)
        {
            if(this.Children != null)
            {               
                var removeIdxs = new System.Collections.Generic.List<int>();        
                for(int i=0; i < this.Children.Count; ++i)
                {
                    TreeData n = this.Children[i];
                    if(!types.Contains(n.Node.type))
                    {
                        removeIdxs.Insert(0, i);
                    }
                    else
                    {
                        n.Filter(types);
                    }
                }
                foreach(var n in removeIdxs)
                {
                    this.Children.RemoveAt(n);
                }
            }
        }

        public void RemoveEmpty(System.Collections.Generic.HashSet<string> types)
        {
            if(this.Children != null)
            {  
                var removeIdxs = new System.Collections.Generic.List<int>();        
                for(int i=0; i < this.Children.Count; ++i)
                {
                    TreeData n = this.Children[i];
                    // Zero means no listed-type leaf below, so the whole child subtree goes; the
                    // index order trick matches Filter.
                    if(n.VaildCount(types) == 0)
                    {
                        removeIdxs.Insert(0, i);
                    }
                    else
                    {
                        n.RemoveEmpty(types);
                    }
                }
                foreach(var n in removeIdxs)
                {
                    this.Children.RemoveAt(n);
                }
            }
        }
    }
}
