/*
 * Shows the server's catalog in a TreeView, limited to folders, BI reports and Word analyses, and
 * loads each folder's children only when it is expanded. initTree adds one root node with a "temp"
 * placeholder child so it can be expanded, and the base class's BeforeExpand handler calls
 * initChildren, which swaps the placeholder for children fetched through CatalogService. Icons are
 * downloaded from the server as they are first needed and kept in the TreeView's ImageList under
 * their key. Selection changes are passed on to subscribers of afterSelectEvent.
 */
using System;
using System.IO;


using System.Windows.Forms;
using System.Drawing;
using System.Net;
using System.Collections.Specialized;
using Talsarix.WebClient;
using Talsarix.WebClient.Http;
using Newtonsoft.Json.Linq;
using WordAddInBase.Tree;

namespace WordAddInBase.DocEdit
{
    class SelectDocTree : CatalogTree
    {

        private CatalogService catalogService;

        public delegate void afterSelectEventHandler(Object sender, TreeViewEventArgs e);

        private afterSelectEventHandler afterSelectHandler;                              //回调函数初始化

        /// <summary>
        /// These accessors take no lock: each one retries Delegate.Combine or Delegate.Remove until
        /// CompareExchange finds the field still holding the value it read, so two threads
        /// subscribing at once cannot overwrite each other.
        /// </summary>
        public event afterSelectEventHandler afterSelectEvent
        {
            add
            {
                afterSelectEventHandler newAfterSelectEvent;
                afterSelectEventHandler oldAfterSelectEvent;
                do
                {
                    oldAfterSelectEvent = afterSelectHandler;
                    newAfterSelectEvent = (afterSelectEventHandler)Delegate.Combine(oldAfterSelectEvent, value);
                }
                while (
                       System.Threading.Interlocked.CompareExchange(ref afterSelectHandler, newAfterSelectEvent, oldAfterSelectEvent)
                        !=
                        oldAfterSelectEvent
                       );
            }
            remove
            {
                afterSelectEventHandler newAfterSelectEvent;
                afterSelectEventHandler oldAfterSelectEvent;
                do
                {
                    oldAfterSelectEvent = afterSelectHandler;
                    newAfterSelectEvent = (afterSelectEventHandler)Delegate.Remove(oldAfterSelectEvent, value);
                }
                while (
                       System.Threading.Interlocked.CompareExchange(ref afterSelectHandler, newAfterSelectEvent, oldAfterSelectEvent)
                        !=
                        oldAfterSelectEvent
                       );
            }
        }




        /// <summary>
        /// Only these three types pass isTypeMatch, because a non-null filterTypes takes precedence
        /// over denyTypes in the base class.
        /// </summary>
        public SelectDocTree(TreeView treeView):base(treeView)
        {
            this.filterTypes = new CatalogElementType[] { CatalogElementType.CATALOG_FOLDER, CatalogElementType.BI_REPORT, CatalogElementType.WORD_ANALYSIS };
        }

        /// <summary>
        /// The base call has to come first, because it sets addInStatus, which CatalogService and
        /// every icon download read.
        /// </summary>
        public override void initTree(WebConnect status, Object[] args)
        {
            base.initTree(status, args);
            catalogService = new CatalogService(addInStatus);

            // A new ImageList replaces any earlier one, and the two icons loaded here take indexes
            // 0 and 1. The root's index 1 is therefore DEFAULT_TREENODE, and index 0, the fallback
            // in getImageIndex, is UNKNOWN_FILE_TYPE.
            treeView.ImageList = new ImageList();
            string[] imageKeys = new string[] { "UNKNOWN_FILE_TYPE", "DEFAULT_TREENODE" };
            foreach (string imageKey in imageKeys)
            {
                this.insertCatalogTreeImage(imageKey);
            }

            treeView.BeginUpdate();
            AsyncTreeNode rootNode = new AsyncTreeNode(Resources.RootDir, 1, 1);
            rootNode.NodeId = "DEFAULT_TREENODE";
            rootNode.NodeType = "DEFAULT_TREENODE";
            rootNode.NodeName = Resources.RootDir;
            rootNode.NodeAlias = Resources.RootDir;

            treeView.Nodes.Add(rootNode);

            rootNode.Nodes.Add(new AsyncTreeNode("temp"));
            treeView.EndUpdate();
        }

        protected override void initChildren(AsyncTreeNode node)
        {
            // HasFetch makes the server call happen at most once per node once it has succeeded.
            if (node.HasFetch)
            {
                return;
            }
            // Removes the "temp" placeholder, and anything left from an earlier attempt, before
            // the fetched children are added.
            node.Nodes.Clear();
            try
            {
                ICatalogElement[] children = catalogService.getChildElements(node.NodeId);

                // With a null result the node is left with no children and HasFetch stays false.
                if (children == null)
                {
                    return;
                }
                foreach (ICatalogElement child in children)
                {
                    // Elements of other types are left out together with everything beneath them.
                    if (isTypeMatch(child))
                    {
                        // The icon has to be in the ImageList before its index is looked up. A
                        // custom image named in the extended JSON replaces the type's icon when
                        // present.
                        this.addImage(child);
                        int index = getImageIndex(child.type);
                        string customImageName = getCustomImageName(child);
                        if (customImageName != null)
                        {
                            index = getImageIndex(customImageName);
                        }

                        AsyncTreeNode childNode = new AsyncTreeNode(child.alias, index, index);
                        childNode.NodeId = child.id;
                        childNode.NodeType = child.type;
                        childNode.NodeName = child.name;
                        childNode.NodeAlias = child.alias;
                        // Only elements the server marks as having children get a placeholder, so
                        // leaves show no expand arrow.
                        if (child.hasChild)
                        {
                            childNode.Nodes.Add(new AsyncTreeNode("temp"));
                        }

                        node.Nodes.Add(childNode);
                    }
                }
            }
            catch
            {
                // A failed fetch puts the placeholder back and leaves HasFetch unset, so the next
                // expand fetches the folder again.
                node.Nodes.Clear();
                node.Nodes.Add(new AsyncTreeNode("temp"));
                return;
            }
            node.HasFetch = true;
        }

        protected override void doOnAfterSelect(Object sender, TreeViewEventArgs e)
        {
            afterSelectHandler(sender, e);
        }

        /// <summary>
        /// Fetches "&lt;key&gt;.png" from the server's catalog tree image folder and adds it to the
        /// ImageList under the original key. If that fails, a key ending in ".gif" is retried with
        /// ".gif" swapped for ".png", and any other key falls back to UNKNOWN_FILE_TYPE.png. For
        /// example, "chart.gif" first requests chart.gif.png and then chart.png. An exception from
        /// the last request is not caught.
        /// </summary>
        private void insertCatalogTreeImage(string catalogElemenetType)
        {
            string serverUrl = addInStatus.getServerInfo().serverURL;
            MemoryStream memoryStream = new MemoryStream();
            try
            {
                RemoteInvoker.getBOFResource(serverUrl + "/vision/img/catalogtree/" + catalogElemenetType + ".png", memoryStream, null);
            }
            catch
            {
                if (catalogElemenetType.EndsWith(".gif"))
                {
                    try
                    {
                        RemoteInvoker.getBOFResource(serverUrl + "/vision/img/catalogtree/" + catalogElemenetType.Substring(0, catalogElemenetType.Length - ".gif".Length) + ".png", memoryStream, null);
                    }
                    catch
                    {
                        RemoteInvoker.getBOFResource(serverUrl + "/vision/img/catalogtree/UNKNOWN_FILE_TYPE.png", memoryStream, null);
                    }
                }
                else
                {
                    RemoteInvoker.getBOFResource(serverUrl + "/vision/img/catalogtree/UNKNOWN_FILE_TYPE.png", memoryStream, null);
                }
            }
            // A copy, because the loaded image needs its stream, which is closed next.
            System.Drawing.Image image;
            using (System.Drawing.Image loaded = System.Drawing.Image.FromStream(memoryStream))
                image = new System.Drawing.Bitmap(loaded);
            memoryStream.Close();
            treeView.ImageList.Images.Add(image);
            // The image just added is the last one, and naming it lets IndexOfKey in addImage and
            // getImageIndex find it.
            treeView.ImageList.Images.SetKeyName(treeView.ImageList.Images.Count - 1, catalogElemenetType);
        }

        /// <summary>
        /// The type icon is downloaded only when its key is missing. The custom image is downloaded
        /// whenever the element names one.
        /// </summary>
        private void addImage(ICatalogElement node)
        {
            StringCollection keys = treeView.ImageList.Images.Keys;
            int index = keys.IndexOf(node.type);
            if (index == -1)
            {
                this.insertCatalogTreeImage(node.type);
            }
            String customImage = this.getCustomImageName(node);
            if (customImage != null)
            {
                this.insertCatalogTreeImage(customImage);
            }
        }
        /// <summary>
        /// Cuts the customImage value from its first ".png" onward, so "report.png" gives "report"
        /// and a name without ".png" comes back unchanged. Returns null when the property is absent
        /// or null.
        /// </summary>
        private string getCustomImageName(Talsarix.WebClient.Http.ICatalogElement node)
        {
            JObject extObj = JObject.Parse(node.extended);
            if (extObj.Property("customImage") != null && extObj.Value<String>("customImage") != null)
            {
                String customImage = extObj.Value<String>("customImage");
                if (customImage != null && customImage.IndexOf(".png") >= 0)
                {
                    return customImage.Substring(0, customImage.IndexOf(".png"));
                }
                return customImage;
            }
            return null;
        }



    }



}
