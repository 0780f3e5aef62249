/*
 * User control that browses a server-side catalog, with a tree of folders, a list of the current
 * folder's contents and a row of links showing the path to the selected folder. Init must run
 * first, because it creates the catalog service and fills both views with the root elements. Tree
 * nodes load lazily: each folder node starts with a placeholder child that is replaced when it is
 * first expanded. Selecting a tree node or opening a folder from the list reloads the list and
 * sets selectNode, which hosts read as the current folder. Icons for report and question elements
 * are fetched from the server and cached by key in the small image list.
 */
using System;

namespace SeldeRia
{
    public class ResourceSelectControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Every non-folder element of the folder shown last, whether or not it got a list item;
        /// each FillList call rebuilds it.
        /// </summary>
        public System.Collections.Generic.List<Talsarix.WebClient.Http.ICatalogElement> currentList = new System.Collections.Generic.List<Talsarix.WebClient.Http.ICatalogElement>();
        private Talsarix.WebClient.Http.CatalogService catalogService;
        private Talsarix.WebClient.WebConnect addInStatus;
        /// <summary>
        /// Current folder, which is the tree node selected or opened last, or null while the roots
        /// are shown.
        /// </summary>
        public WordAddInBase.Tree.AsyncTreeNode selectNode;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ImageList imageListSmall;
        private System.Windows.Forms.ImageList imageListLarge;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button buttonMakeFolder;
        private System.Windows.Forms.ImageList imageList1;

        /// <summary>
        /// Only images from local resources are added here; server icons come later, once Init
        /// supplies the connection.
        /// </summary>
        public ResourceSelectControl()
        {
            this.InitializeComponent();
            this.InitImageList();
            this.treeView1.LostFocus += new System.EventHandler(this.treeView1_LostFocus);
            this.treeView1.GotFocus += new System.EventHandler(this.treeView1_GotFocus);
            this.treeView1.ItemHeight = 20;
            this.buttonMakeFolder.Image = WordAddInBase.Resources.button_bgicon_newFolder;
        }

        /// <summary>
        /// Raised from a list double-click with the element behind the item: ResItemDoubleClick for
        /// a resource, FolderDoubleClick for a folder after it has been opened.
        /// </summary>
        public event ResItemDoubleClickDelegate ResItemDoubleClick;

        public event FolderDoubleClickDelegate FolderDoubleClick;

        public System.Windows.Forms.TreeView ResTreeView
        {
            get
            {
                return this.treeView1;
            }
        }

        public System.Windows.Forms.ListView ResListView
        {
            get
            {
                return this.listView1;
            }
        }

        private void treeView1_GotFocus(object sender, EventArgs e)
        {
        }

        private void treeView1_LostFocus(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Must be called before any tree or list activity, since the handlers and the image
        /// loading use catalogService and addInStatus, which are set here. The root elements feed
        /// both the tree, which keeps only folders, and the list.
        /// </summary>
        public void Init(Talsarix.WebClient.WebConnect status)
        {
            this.addInStatus = status;
            this.catalogService = new Talsarix.WebClient.Http.CatalogService(status);
            Talsarix.WebClient.Http.ICatalogElement[] elements = this.catalogService.getRootElements();
            this.FillChild(elements, this.treeView1.Nodes);
            this.FillList(elements, this.listView1);
        }

        /// <summary>
        /// Clears the list and currentList. Folders are added with their type as the image key.
        /// Report and question elements are added with an icon fetched from the server, and a
        /// custom image named in the element's extended data takes the place of the type icon.
        /// Elements of any other type go into currentList only and get no list item.
        /// </summary>
        private void FillList(Talsarix.WebClient.Http.ICatalogElement[] elements, System.Windows.Forms.ListView listView)
        {
            listView.BeginUpdate();
            listView.Items.Clear();
            this.currentList.Clear();
            System.Windows.Forms.ListViewItem dirItem;
            int imageIndex;
            string customImage;
            System.Windows.Forms.ListViewItem resItem;
            foreach (Talsarix.WebClient.Http.ICatalogElement element in elements)
            {
                if (this.IsDir(element))
                {
                    dirItem = this.listView1.Items.Add(element.alias, element.type);
                    dirItem.Tag = element;
                }
                else
                {
                    this.currentList.Add(element);
                    if (element.type == Talsarix.WebClient.CatalogElementType.RPT_REPORT.ToString() || element.type == Talsarix.WebClient.CatalogElementType.QUESTION.ToString())
                    {
                        this.addImage(element);
                        imageIndex = this.getImageIndex(element.type);
                        customImage = this.getCustomImageName(element);
                        if (customImage != null)
                        {
                            imageIndex = this.getImageIndex(customImage);
                        }
                        resItem = this.listView1.Items.Add(element.alias, imageIndex);
                        resItem.Tag = element;
                    }
                }
            }
            listView.EndUpdate();
        }

        /// <summary>
        /// Registers the two folder icons and the fallback icon under keys equal to the element
        /// type names, so tree nodes and list items can refer to them by type.
        /// </summary>
        public void InitImageList()
        {
            this.addCatalogImage(this.imageListSmall, WordAddInBase.Resources.DEFAULT_TREENODE, Talsarix.WebClient.CatalogElementType.MY_SPACE.ToString());
            this.addCatalogImage(this.imageListSmall, WordAddInBase.Resources.SELF_TREENODE, Talsarix.WebClient.CatalogElementType.MY_SELF_SPACE.ToString());
            this.addCatalogImage(this.imageListSmall, WordAddInBase.Resources.UNKNOWN_FILE_TYPE, "UNKNOWN_FILE_TYPE");
        }

        protected int getImageIndex(string nodeType)
        {
            int index = this.imageListSmall.Images.IndexOfKey(nodeType);
            if (index < -1)
            {
                index = this.imageListSmall.Images.IndexOfKey(nodeType + ".png");
            }
            if (index < -1)
            {
                index = 0;
            }
            return index;
        }

        /// <summary>
        /// Downloads &lt;key&gt;.png from the server's catalogtree image folder and adds it to the
        /// small image list under the given key. When that fails, a key ending in ".gif" is retried
        /// with ".png" in place of the suffix: "chart.gif" is tried first as "chart.gif.png", then
        /// as "chart.png". Any other key falls back to UNKNOWN_FILE_TYPE.png. A failing fallback
        /// download is not caught here.
        /// </summary>
        private void insertCatalogTreeImage(string catalogElemenetType)
        {
            string serverUrl = this.addInStatus.getServerInfo().serverURL;
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            try
            {
                Talsarix.WebClient.Http.RemoteInvoker.getBOFResource(serverUrl + "/vision/img/catalogtree/" + catalogElemenetType + ".png", stream, this.addInStatus.CookieContainer);
            }
            catch
            {
                if (catalogElemenetType.EndsWith(".gif"))
                {
                    try
                    {
                        Talsarix.WebClient.Http.RemoteInvoker.getBOFResource(serverUrl + "/vision/img/catalogtree/" + catalogElemenetType.Substring(0, catalogElemenetType.Length - ".gif".Length) + ".png", stream, this.addInStatus.CookieContainer);
                    }
                    catch
                    {
                        Talsarix.WebClient.Http.RemoteInvoker.getBOFResource(serverUrl + "/vision/img/catalogtree/UNKNOWN_FILE_TYPE.png", stream, this.addInStatus.CookieContainer);
                    }
                }
                else
                {
                    Talsarix.WebClient.Http.RemoteInvoker.getBOFResource(serverUrl + "/vision/img/catalogtree/UNKNOWN_FILE_TYPE.png", stream, this.addInStatus.CookieContainer);
                }
            }
            // A copy, because the loaded image needs its stream, which is closed next.
            System.Drawing.Image image;
            using (System.Drawing.Image loaded = System.Drawing.Image.FromStream(stream))
                image = new System.Drawing.Bitmap(loaded);
            stream.Close();
            this.imageListSmall.Images.Add(image);
            // The key goes on the last index because Add places the new image at the end.
            this.imageListSmall.Images.SetKeyName(this.imageListSmall.Images.Count - 1, catalogElemenetType);
        }
        /// <summary>
        /// The type icon is fetched only when its key is absent, so each type is downloaded once;
        /// the custom image is fetched every time the element names one.
        /// </summary>
        private void addImage(Talsarix.WebClient.Http.ICatalogElement node)
        {
            System.Collections.Specialized.StringCollection keys = this.imageListSmall.Images.Keys;
            int index = keys.IndexOf(node.type);
            if (index == -1)
            {
                this.insertCatalogTreeImage(node.type);
            }
            string customImage = this.getCustomImageName(node);
            if (customImage != null)
            {
                this.insertCatalogTreeImage(customImage);
            }
        }
        /// <summary>
        /// Reads customImage from the element's extended JSON and cuts it at the first ".png":
        /// "logo.png" gives "logo", a name without ".png" is returned unchanged, and null means the
        /// property is missing or null.
        /// </summary>
        private string getCustomImageName(Talsarix.WebClient.Http.ICatalogElement node)
        {
            Newtonsoft.Json.Linq.JObject extended = Newtonsoft.Json.Linq.JObject.Parse(node.extended);
            if (extended.Property("customImage") != null && extended.Value<string>("customImage") != null)
            {
                string customImage = extended.Value<string>("customImage");
                if (customImage != null && customImage.IndexOf(".png") >= 0)
                {
                    return customImage.Substring(0, customImage.IndexOf(".png"));
                }
                return customImage;
            }
            return null;
        }

        /// <summary>
        /// Adds and keys the image in one step; tree nodes and getImageIndex look images up by
        /// these keys.
        /// </summary>
        protected void addCatalogImage(System.Windows.Forms.ImageList imgList, System.Drawing.Image image, string key)
        {
            imgList.Images.Add(image);
            imgList.Images.SetKeyName(imgList.Images.Count - 1, key);
        }

        /// <summary>
        /// Each selection fetches the node's children from the server again to fill the list, then
        /// makes the node current and rebuilds the path links. Tree children are not touched here;
        /// they load when the node expands.
        /// </summary>
        private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            WordAddInBase.Tree.AsyncTreeNode node = e.Node as WordAddInBase.Tree.AsyncTreeNode;
            this.FillList(this.catalogService.getChildElements(node.NodeId), this.listView1);
            this.selectNode = node;
            this.UpdateLocation(this.selectNode);
        }

        /// <summary>
        /// Collects the node and its ancestors up to a root, then adds them root first, each one
        /// preceded by a "&gt;" label. For a folder B under root A the panel reads "&gt; A &gt; B".
        /// Each link keeps its node in Tag for link_LinkClicked.
        /// </summary>
        private void UpdateLocation(WordAddInBase.Tree.AsyncTreeNode node)
        {
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.Controls.Clear();
            System.Collections.Generic.List<WordAddInBase.Tree.AsyncTreeNode> path = new System.Collections.Generic.List<WordAddInBase.Tree.AsyncTreeNode>();
            for (; node != null; node = (WordAddInBase.Tree.AsyncTreeNode)node.Parent)
            {
                path.Add(node);
            }
            for (int i = path.Count - 1; i >= 0; i--)
            {
                System.Windows.Forms.Label separator = new System.Windows.Forms.Label();
                separator.Text = ">";
                separator.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                separator.AutoSize = false;
                // Each label gets a fixed size at the panel's full height, so MiddleCenter
                // alignment centers its text vertically within the row.
                separator.Size = new System.Drawing.Size(separator.PreferredWidth, this.flowLayoutPanel1.Height);
                separator.Margin = new System.Windows.Forms.Padding(0);
                this.flowLayoutPanel1.Controls.Add(separator);
                System.Windows.Forms.LinkLabel link = new System.Windows.Forms.LinkLabel();
                link.Text = path[i].NodeAlias;
                link.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_LinkClicked);
                link.Tag = path[i];
                link.AutoSize = true;
                link.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                link.AutoSize = false;
                link.Size = new System.Drawing.Size(link.PreferredWidth, this.flowLayoutPanel1.Height);
                link.Margin = new System.Windows.Forms.Padding(0);
                this.flowLayoutPanel1.Controls.Add(link);
            }
            this.flowLayoutPanel1.ResumeLayout();
        }

        /// <summary>
        /// Selecting the node in the tree raises AfterSelect, which reloads the list and the path
        /// for that folder.
        /// </summary>
        private void link_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            WordAddInBase.Tree.AsyncTreeNode node = (sender as System.Windows.Forms.Control).Tag as WordAddInBase.Tree.AsyncTreeNode;
            if (node != null)
            {
                this.treeView1.SelectedNode = node;
            }
        }

        /// <summary>
        /// Only the two space types count as folders; an element of any other type is treated as a
        /// resource.
        /// </summary>
        public bool IsDir(Talsarix.WebClient.Http.ICatalogElement element)
        {
            return element.type == Talsarix.WebClient.CatalogElementType.MY_SPACE.ToString() || element.type == Talsarix.WebClient.CatalogElementType.MY_SELF_SPACE.ToString();
        }

        /// <summary>
        /// Adds only folder elements as tree nodes. Each gets a "temp" child so the tree shows an
        /// expand mark before the children are known, and HasFetch false tells BeforeExpand to load
        /// them.
        /// </summary>
        private void FillChild(Talsarix.WebClient.Http.ICatalogElement[] elements, System.Windows.Forms.TreeNodeCollection nodes)
        {
            WordAddInBase.Tree.AsyncTreeNode node;
            foreach (Talsarix.WebClient.Http.ICatalogElement element in elements)
            {
                if (this.IsDir(element))
                {
                    node = new WordAddInBase.Tree.AsyncTreeNode(element.alias);
                    node.NodeId = element.id;
                    node.NodeType = element.type;
                    node.NodeName = element.name;
                    node.NodeAlias = element.alias;
                    node.SelectedImageKey = node.ImageKey = element.type;
                    node.HasFetch = false;
                    node.Nodes.Add(new WordAddInBase.Tree.AsyncTreeNode("temp"));
                    if (node != null)
                    {
                        nodes.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Loads children the first time a node expands; HasFetch stops later expansions from
        /// asking the server again. The list is left as it is.
        /// </summary>
        private void treeView1_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            WordAddInBase.Tree.AsyncTreeNode node = e.Node as WordAddInBase.Tree.AsyncTreeNode;
            if (node == null)
            {
                return;
            }
            if (node.HasFetch)
            {
                return;
            }
            this.FillTreeNode(node, false);
        }

        /// <summary>
        /// HasFetch is set and the placeholder or old children are cleared before the fetch, so the
        /// node ends up holding only the fresh folder children.
        /// </summary>
        private void FillTreeNode(WordAddInBase.Tree.AsyncTreeNode node, bool fillList)
        {
            node.HasFetch = true;
            node.Nodes.Clear();
            Talsarix.WebClient.Http.ICatalogElement[] elements = this.catalogService.getChildElements(node.NodeId);
            this.FillChild(elements, node.Nodes);
            if (fillList)
            {
                this.FillList(elements, this.listView1);
            }
        }

        /// <summary>
        /// Scans list items rather than currentList, so it finds only elements that got an item;
        /// folders are skipped, which leaves report and question elements. Returns the first match
        /// or null.
        /// </summary>
        public Talsarix.WebClient.Http.ICatalogElement FindByName(string name)
        {
            for (int i = 0; i < this.listView1.Items.Count; i++)
            {
                Talsarix.WebClient.Http.ICatalogElement element = this.listView1.Items[i].Tag as Talsarix.WebClient.Http.ICatalogElement;
                if (!this.IsDir(element) && element.name == name)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the single selected list element when it is a resource, or null when nothing is
        /// selected, a folder is selected or the item carries no element.
        /// </summary>
        public Talsarix.WebClient.Http.ICatalogElement SelectResouce
        {
            get
            {
                if (this.listView1.SelectedItems.Count == 1)
                {
                    Talsarix.WebClient.Http.ICatalogElement element = this.listView1.SelectedItems[0].Tag as Talsarix.WebClient.Http.ICatalogElement;
                    if (element != null && !this.IsDir(element))
                    {
                        return element;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Enters the folder selected in the list. Its tree node is sought among the children of
        /// the current folder, which is expanded first so that BeforeExpand loads them, or among
        /// the roots when no folder is current. Selecting that node in the tree raises AfterSelect,
        /// and the children are then fetched again and placed in both the tree and the list.
        /// </summary>
        public void OpenFolder()
        {
            if (this.listView1.SelectedItems.Count == 1)
            {
                Talsarix.WebClient.Http.ICatalogElement element = this.listView1.SelectedItems[0].Tag as Talsarix.WebClient.Http.ICatalogElement;
                if (element != null && this.IsDir(element))
                {
                    if (this.selectNode != null)
                    {
                        this.selectNode.Expand();
                        foreach (WordAddInBase.Tree.AsyncTreeNode child in this.selectNode.Nodes)
                        {
                            if (child.NodeId == element.id)
                            {
                                this.selectNode = child;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (WordAddInBase.Tree.AsyncTreeNode root in this.treeView1.Nodes)
                        {
                            if (root.NodeId == element.id)
                            {
                                this.selectNode = root;
                                break;
                            }
                        }
                    }
                    this.treeView1.SelectedNode = this.selectNode;
                    // The id check skips the reload when no child or root matched; selectNode then
                    // stays as it was.
                    if (this.selectNode != null && this.selectNode.NodeId == element.id)
                    {
                        Talsarix.WebClient.Http.ICatalogElement[] children = this.catalogService.getChildElements(element.id);
                        // Replaces the placeholder or the children loaded before.
                        this.selectNode.Nodes.Clear();
                        this.FillChild(children, this.selectNode.Nodes);
                        this.FillList(children, this.listView1);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first selected item matters, since MultiSelect is off. Folders are opened
        /// before FolderDoubleClick is raised, so its handlers see the new contents.
        /// </summary>
        private void listView1_DoubleClick(object sender, System.EventArgs e)
        {
            if (this.listView1.SelectedItems.Count == 0)
            {
                return;
            }
            Talsarix.WebClient.Http.ICatalogElement element = this.listView1.SelectedItems[0].Tag as Talsarix.WebClient.Http.ICatalogElement;
            if (element != null)
            {
                if (this.IsDir(element))
                {
                    this.OpenFolder();
                    if (this.FolderDoubleClick != null)
                    {
                        this.FolderDoubleClick(this, element);
                        return;
                    }
                }
                else
                {
                    if (this.ResItemDoubleClick != null)
                    {
                        this.ResItemDoubleClick(this, element);
                    }
                }
            }
        }

        /// <summary>
        /// A new folder needs a current folder as its parent. After the form returns OK, that
        /// folder's children are reloaded into the tree and the list so the new folder appears.
        /// </summary>
        private void buttonMakeFolder_Click(object sender, EventArgs e)
        {
            if (this.selectNode == null)
            {
                System.Windows.Forms.MessageBox.Show(WordAddInBase.Resources.ResourceSelectControl_buttonMakeFolder_Click, WordAddInBase.StringResource.SystemTip);
                return;
            }
            using (MakeFolderForm form = new MakeFolderForm()
            {
                ParentNode = this.selectNode,
                CatalogService = this.catalogService
            })
            {
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.FillTreeNode(this.selectNode, true);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceSelectControl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.imageListSmall = new System.Windows.Forms.ImageList(this.components);
            this.listView1 = new System.Windows.Forms.ListView();
            this.imageListLarge = new System.Windows.Forms.ImageList(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.buttonMakeFolder = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeView1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.listView1);
            // 
            // treeView1
            // 
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.HideSelection = false;
            this.treeView1.ImageList = this.imageListSmall;
            this.treeView1.Name = "treeView1";
            this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // imageListSmall
            // 
            this.imageListSmall.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageListSmall, "imageListSmall");
            this.imageListSmall.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // listView1
            // 
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.HideSelection = false;
            this.listView1.LargeImageList = this.imageListLarge;
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.SmallImageList = this.imageListSmall;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.List;
            this.listView1.DoubleClick += new System.EventHandler(this.listView1_DoubleClick);
            // 
            // imageListLarge
            // 
            this.imageListLarge.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageListLarge, "imageListLarge");
            this.imageListLarge.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "button_bgicon_newFolder.png");
            // 
            // buttonMakeFolder
            // 
            resources.ApplyResources(this.buttonMakeFolder, "buttonMakeFolder");
            this.buttonMakeFolder.ImageList = this.imageList1;
            this.buttonMakeFolder.Name = "buttonMakeFolder";
            this.buttonMakeFolder.UseVisualStyleBackColor = true;
            this.buttonMakeFolder.Click += new System.EventHandler(this.buttonMakeFolder_Click);
            // 
            // ResourceSelectControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonMakeFolder);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.splitContainer1);
            this.Name = "ResourceSelectControl";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
