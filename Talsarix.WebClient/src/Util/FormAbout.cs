/*
 * Builds an About dialog whose constructor fills in, in a fixed order, a server-supplied logo, the
 * build time read from the assembly file's PE header, a background colour, the server version
 * (only with a logged-in session) and a license grid built from a JSON object. Every step writes
 * to controls created by InitializeComponent, so that call comes first. An exception in any step
 * after the logo abandons the rest, leaving those controls as designed. Link handlers start a
 * browser or mail handler. SetRegInfo is a separate public call that reveals the registration
 * line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Talsarix.Core;
using Talsarix.WebClient.Http;
using Newtonsoft.Json.Linq;

namespace Talsarix.WebClient.Util
{
    public class FormAbout : FormBase
    {
        /// <summary>
        /// Released in Dispose when set.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private PictureBox pictureBox1;
        private Label labelBuild;
        private LinkLabel linkLabelAbout;
        private LinkLabel linkLabelHistory;
        /// <summary>
        /// Hidden by the constructor; SetRegInfo fills it and makes it visible.
        /// </summary>
        private Label labelRegInfo;
        private Label label1;
        private LinkLabel linkLabelContactUs;
        private LinkLabel linkLabelWebsite;
        private TabControl tabControl1;
        private TabPage aboutTabPage;
        /// <summary>
        /// Removed by initLicenseTabPage when no license JSON is given.
        /// </summary>
        private TabPage licenseTabPage;
        /// <summary>
        /// The constructor removes it by its Name; initJavaTabPage removes it by reference when its
        /// list is null.
        /// </summary>
        private TabPage javaTabPage;
        /// <summary>
        /// Two read-only columns: a Resource label on the left and a value from the license JSON on
        /// the right.
        /// </summary>
        private DataGridView licenseGrid;
        private DataGridView javaGrid;
        private DataGridViewTextBoxColumn licenseKey;
        private DataGridViewTextBoxColumn licenseValue;
        private DataGridViewTextBoxColumn javaKey;
        private DataGridViewTextBoxColumn javaValue;
        private Label label2;
        private Label labelServer;
        private Panel panel1;

        /// <summary>
        /// Pack = 1 matches the on-disk layout, so the marshalled size is exactly 20 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        private struct _IMAGE_FILE_HEADER
        {
            public ushort Machine;
            public ushort NumberOfSections;
            /// <summary>
            /// The only field read, at byte offset 4 of the header after the two ushort fields.
            /// </summary>
            public uint TimeDateStamp;
            public uint PointerToSymbolTable;
            public uint NumberOfSymbols;
            public ushort SizeOfOptionalHeader;
            public ushort Characteristics;
        }

        /// <summary>
        /// Reads in a fixed order: the offset stored at 0x3C, a seek to the signature, a skip past
        /// it, then the 20-byte header. The result is in local time.
        /// </summary>
        private static DateTime GetBuildDateTime(Assembly assembly)
        {
            if (System.IO.File.Exists(assembly.Location))
            {
                // Holds the 20-byte COFF file header. The first 4 bytes are also reused to read
                // the 32-bit PE header offset.
                var buffer = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];
                // The file is opened read-only and closed before parsing, since only the buffer is
                // needed afterward.
                using (var fileStream = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read))
                {
                    // 0x3C is where a PE file stores the offset of its "PE\0\0" signature. The
                    // COFF file header follows that signature.
                    fileStream.Position = 0x3C;
                    fileStream.Read(buffer, 0, 4);
                    // For example, on a little-endian machine the bytes 80 00 00 00 move the
                    // stream to byte 128.
                    fileStream.Position = BitConverter.ToUInt32(buffer, 0);
                    // This read skips the 4-byte signature, so the next read starts at the COFF
                    // file header.
                    fileStream.Read(buffer, 0, 4);
                    // Fills the whole buffer with the COFF header.
                    fileStream.Read(buffer, 0, buffer.Length);
                }
                // The buffer is pinned so PtrToStructure reads from an address the GC will not
                // move.
                var pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    // Copies the pinned bytes into a new struct value. Pack = 1 puts TimeDateStamp
                    // at bytes 4 to 7.
                    var coffHeader = (_IMAGE_FILE_HEADER)Marshal
                                                             .PtrToStructure(pinnedBuffer.AddrOfPinnedObject(), typeof(_IMAGE_FILE_HEADER));
                    // TimeDateStamp counts seconds since 1970-01-01 UTC. uint times long gives a
                    // long, so it cannot overflow. For example, 86400 becomes 1970-01-02 00:00 UTC
                    // before conversion to local time.
                    return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1) + new TimeSpan(coffHeader.TimeDateStamp * TimeSpan.TicksPerSecond));
                }
                finally
                {
                    // Freed in finally so the pin is released even if PtrToStructure throws.
                    pinnedBuffer.Free();
                }
            }
            // Reached when the assembly has no file on disk. The build label then shows
            // "0001-01-01 00:00".
            return default(DateTime);
        }

        /// <summary>
        /// A null connect fails at its first use, and the outer catch then leaves every control as
        /// designed.
        /// </summary>
        public FormAbout(WebConnect connect, Assembly assmbly, String version, JObject licenseInfo, List<List<String>> javaInfo)
        {
            // Must run first because every later step writes to controls it creates.
            InitializeComponent();
            // Stays hidden unless SetRegInfo is called.
            labelRegInfo.Visible = false;
            // Any other exception skips every remaining step, leaving those controls at their
            // designer values.
            try
            {
                // The logo URL is the server's base URL plus a fixed path and query.
                String logoUrl = connect.getServerInfo().serverURL + "/vision/writeCustomBgImg.jsp?theType=AboutLogo";
                // The request carries the connection's cookie container.
                WebRequest webRequest = HttpWebRequestUtil.CreateWebRequest(connect.CookieContainer, logoUrl);
                // A logo failure is swallowed here so the build, server and license details still
                // get filled in.
                try
                {
                    WebResponse webResponse = webRequest.GetResponse();
                    using (Stream imageStream = webResponse.GetResponseStream())
                    {
                        // The image keeps reading its stream, so it gets a copy that stays open.
                        MemoryStream ms = new MemoryStream();
                        // The whole body is read into ms before the using block closes the network
                        // stream.
                        imageStream.CopyTo(ms);
                        this.pictureBox1.Image = System.Drawing.Image.FromStream(ms);
                    }
                    // This placement is applied only after the image loads. On failure the
                    // designer layout stays.
                    pictureBox1.Left = 60;
                    pictureBox1.Top = 40;
                    this.pictureBox1.Width = 320;
                    this.pictureBox1.Height = 30;
                    this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
                }
                catch
                { }

                {
                    DateTime dt = GetBuildDateTime(assmbly);
                    // The time is formatted in 24-hour form to the minute and passed as the first
                    // argument of the AboutForm_PakageData template.
                    this.labelBuild.Text = string.Format(Resource.AboutForm_PakageData, dt.ToString("yyyy-MM-dd HH:mm"));

                    String backColor = ResourceService.GetString("About.BackColor", "#F4F6FA");
                    // The value is parsed as an HTML colour. A value FromHtml cannot parse throws,
                    // and the outer catch then skips the server, link and license steps.
                    this.BackColor = System.Drawing.ColorTranslator.FromHtml(backColor);

                    // This becomes the About link's caption, but clicking that link opens the
                    // separate About.WebUrl value.
                    String webText = ResourceService.GetString("About.WebText", "http://www.vendor.example");

                    // The server version is fetched only with a logged-in session. The response
                    // bytes are decoded as UTF-8.
                    if (connect.hasLogging)
                    {
                        MemoryStream stream = new MemoryStream();
                        // HttpGet writes the response body into stream. A failure here lands in
                        // the outer catch and leaves labelServer and the license grid unset.
                        RemoteInvoker.HttpGet(connect.CookieContainer, connect.getServerInfo().serverURL + "/vision/packageinfo.txt", "GET", stream);
                        // The leading CRLF puts the version text on its own line after the
                        // template's prefix.
                        this.labelServer.Text = string.Format(Resource.AboutForm_ServerVersion, "\r\n" + System.Text.Encoding.UTF8.GetString(stream.ToArray()));
                    }
                    else
                    {
                        this.labelServer.Text =  Resource.AboutForm_UnLogin;
                    }

                    this.linkLabelAbout.Text = webText;
                    // A bad count aborts here: rows added before it stay, and the Java tab is then
                    // not removed.
                    initLicenseTabPage(licenseInfo);
                    // Removed by key, so this depends on the page's Name staying "javaTabPage".
                    // The page is removed whatever javaInfo holds.
                    tabControl1.TabPages.RemoveByKey("javaTabPage");
                }
            }
            catch (Exception)
            {
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Starts IExplore.exe with the About.WebUrl value as its command-line argument. Both
        /// linkLabelAbout and linkLabelWebsite end up here.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Process.Start exceptions are not caught here, unlike in
            // linkLabelContactUs_LinkClicked.
            ProcessStartInfo sInfo = new ProcessStartInfo("IExplore.exe");
            sInfo.WindowStyle = ProcessWindowStyle.Normal;
            String webUrl = ResourceService.GetString("About.WebUrl", "http://www.vendor.example");
            sInfo.Arguments = webUrl;
            Process.Start(sInfo);
        }

        /// <summary>
        /// Uses the same launch path as linkLabel1_LinkClicked, but with the About.VersionUrl
        /// value. It is wired to linkLabelHistory.
        /// </summary>
        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ProcessStartInfo sInfo = new ProcessStartInfo("IExplore.exe");
            sInfo.WindowStyle = ProcessWindowStyle.Normal;
            String webUrl = ResourceService.GetString("About.VersionUrl", "http://wiki.vendor.example:18081/pages/viewpage.action?pageId=3244873");
            sInfo.Arguments = webUrl;
            Process.Start(sInfo);
        }

        /// <summary>
        /// isReg chooses between a fixed unlicensed text and a fixed prefix followed by name.
        /// String concatenation turns a null name into just the prefix.
        /// </summary>
        public void SetRegInfo(bool isReg, String name)
        {
            if (isReg)
            {
                labelRegInfo.Text = "本产品已授权给:" + name;
            }
            else
            {
                labelRegInfo.Text = "本产品未授权";
            }
            labelRegInfo.Visible = true;
        }

        /// <summary>
        /// Opens a mailto link through the shell's mail handler and ignores any failure, such as no
        /// handler being registered.
        /// </summary>
        private void linkLabelContactUs_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start("mailto:support@vendor.example");
            }
            catch (Exception)
            {
            }
        }

        private void linkLabelWebsite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Reuses the About link handler, so both links open About.WebUrl.
            this.linkLabel1_LinkClicked(sender, e);
        }

        /// <summary>
        /// Adds six rows in fixed order: type, licensee, then four counts, each count passed
        /// through parseLicenseCount.
        /// </summary>
        private void initLicenseTabPage(JObject licenseInfo)
        {
            if (licenseInfo != null)
            {
                String type = getJSONValue(licenseInfo, "type");
                // Any value other than "evaluation", including a missing "type", is shown as a
                // formal license.
                if (("evaluation").Equals(type))
                {
                    type = Resource.License_Evaluation;
                }
                else
                {
                    type = Resource.License_Formal;
                }
                licenseGrid.Rows.Add(new object[] { Resource.License_Type, type});
                licenseGrid.Rows.Add(new object[] { Resource.License_Licensee, getJSONValue(licenseInfo, "licensee")});
                // For example, authorizedUsers "-1" shows License_Unlimited, and a missing key
                // shows License_NoMessage.
                licenseGrid.Rows.Add(new object[] { Resource.License_AuthorizedUsersCount, parseLicenseCount(getJSONValue(licenseInfo, "authorizedUsers")) });
                licenseGrid.Rows.Add(new object[] { Resource.License_SessionCount, parseLicenseCount(getJSONValue(licenseInfo, "sessionCount"))});
                licenseGrid.Rows.Add(new object[] { Resource.License_ReportCount, parseLicenseCount(getJSONValue(licenseInfo, "reportCount")) });
                licenseGrid.Rows.Add(new object[] { Resource.License_MobileCount, parseLicenseCount(getJSONValue(licenseInfo, "mobile"))});
            }
            else
            {
                // A null licenseInfo drops the license tab instead of showing an empty grid.
                tabControl1.TabPages.Remove(licenseTabPage);
            }
        }

        /// <summary>
        /// Looks the property up by exact name. A numeric JSON value comes back as its text, for
        /// example 50 as "50". A JSON null gives null, which parseLicenseCount treats like a
        /// missing value.
        /// </summary>
        private String getJSONValue(JObject json, String property)
        {
            JToken value;
            if (json.TryGetValue(property, out value))
            {
                return value.Value<String>();
            }
            else
            {
                // A missing property yields "", which parseLicenseCount shows as
                // License_NoMessage.
                return "";
            }
        }

        /// <summary>
        /// A number outside the int range throws OverflowException, which also ends in the
        /// constructor's catch.
        /// </summary>
        private String parseLicenseCount(String count)
        {
            if (String.IsNullOrEmpty(count))
            {
                return Resource.License_NoMessage;
            }
            // A non-numeric count throws FormatException, which reaches the constructor's catch.
            int c = Convert.ToInt32(count);
            // -1 marks an unlimited count. Other numbers are shown as the original text, for
            // example "50" stays "50".
            if (-1 == c)
            {
                return Resource.License_Unlimited;
            }
            return count;
        }

        /// <summary>
        /// Adds one key/value row per inner list, in list order. A null list removes the Java tab
        /// by reference instead.
        /// </summary>
        private void initJavaTabPage(List<List<String>> javaInfo)
        {
            if (javaInfo != null)
            {
                for (int i = 0; i < javaInfo.Count; i++)
                {
                    // Each inner list must hold at least two entries: key first, then value.
                    javaGrid.Rows.Add(new object[] {javaInfo[i][0], javaInfo[i][1]});
                }
            }
            else
            {
                tabControl1.TabPages.Remove(javaTabPage);
            }
        }

        /// <summary>
        /// Releases components only on an explicit dispose, then lets FormBase release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control and applies the localized layout from the form's resources. It
        /// nests pictureBox1 in panel1 and the three tab pages in tabControl1, and wires the four
        /// link handlers. Layout is suspended while this runs and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAbout));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelBuild = new System.Windows.Forms.Label();
            this.linkLabelAbout = new System.Windows.Forms.LinkLabel();
            this.linkLabelHistory = new System.Windows.Forms.LinkLabel();
            this.labelRegInfo = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabelContactUs = new System.Windows.Forms.LinkLabel();
            this.linkLabelWebsite = new System.Windows.Forms.LinkLabel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.aboutTabPage = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelServer = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.licenseTabPage = new System.Windows.Forms.TabPage();
            this.licenseGrid = new System.Windows.Forms.DataGridView();
            this.licenseKey = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.licenseValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.javaTabPage = new System.Windows.Forms.TabPage();
            this.javaGrid = new System.Windows.Forms.DataGridView();
            this.javaKey = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.javaValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.aboutTabPage.SuspendLayout();
            this.panel1.SuspendLayout();
            this.licenseTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.licenseGrid)).BeginInit();
            this.javaTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.javaGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // labelBuild
            // 
            resources.ApplyResources(this.labelBuild, "labelBuild");
            this.labelBuild.Name = "labelBuild";
            // 
            // linkLabelAbout
            // 
            resources.ApplyResources(this.linkLabelAbout, "linkLabelAbout");
            this.linkLabelAbout.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabelAbout.LinkColor = System.Drawing.Color.Blue;
            this.linkLabelAbout.Name = "linkLabelAbout";
            this.linkLabelAbout.TabStop = true;
            this.linkLabelAbout.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // linkLabelHistory
            // 
            resources.ApplyResources(this.linkLabelHistory, "linkLabelHistory");
            this.linkLabelHistory.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabelHistory.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(103)))), ((int)(((byte)(90)))), ((int)(((byte)(218)))));
            this.linkLabelHistory.Name = "linkLabelHistory";
            this.linkLabelHistory.TabStop = true;
            this.linkLabelHistory.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // labelRegInfo
            // 
            resources.ApplyResources(this.labelRegInfo, "labelRegInfo");
            this.labelRegInfo.Name = "labelRegInfo";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // linkLabelContactUs
            // 
            resources.ApplyResources(this.linkLabelContactUs, "linkLabelContactUs");
            this.linkLabelContactUs.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(103)))), ((int)(((byte)(90)))), ((int)(((byte)(218)))));
            this.linkLabelContactUs.Name = "linkLabelContactUs";
            this.linkLabelContactUs.TabStop = true;
            this.linkLabelContactUs.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelContactUs_LinkClicked);
            // 
            // linkLabelWebsite
            // 
            resources.ApplyResources(this.linkLabelWebsite, "linkLabelWebsite");
            this.linkLabelWebsite.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.linkLabelWebsite.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(103)))), ((int)(((byte)(90)))), ((int)(((byte)(218)))));
            this.linkLabelWebsite.Name = "linkLabelWebsite";
            this.linkLabelWebsite.TabStop = true;
            this.linkLabelWebsite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelWebsite_LinkClicked);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.aboutTabPage);
            this.tabControl1.Controls.Add(this.licenseTabPage);
            this.tabControl1.Controls.Add(this.javaTabPage);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // aboutTabPage
            // 
            this.aboutTabPage.BackColor = System.Drawing.SystemColors.Control;
            this.aboutTabPage.Controls.Add(this.panel1);
            this.aboutTabPage.Controls.Add(this.labelServer);
            this.aboutTabPage.Controls.Add(this.label2);
            this.aboutTabPage.Controls.Add(this.labelBuild);
            this.aboutTabPage.Controls.Add(this.label1);
            this.aboutTabPage.Controls.Add(this.linkLabelAbout);
            this.aboutTabPage.Controls.Add(this.linkLabelWebsite);
            this.aboutTabPage.Controls.Add(this.linkLabelHistory);
            this.aboutTabPage.Controls.Add(this.linkLabelContactUs);
            this.aboutTabPage.Controls.Add(this.labelRegInfo);
            resources.ApplyResources(this.aboutTabPage, "aboutTabPage");
            this.aboutTabPage.Name = "aboutTabPage";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Name = "panel1";
            // 
            // labelServer
            // 
            resources.ApplyResources(this.labelServer, "labelServer");
            this.labelServer.Name = "labelServer";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // licenseTabPage
            // 
            this.licenseTabPage.BackColor = System.Drawing.SystemColors.Control;
            this.licenseTabPage.Controls.Add(this.licenseGrid);
            resources.ApplyResources(this.licenseTabPage, "licenseTabPage");
            this.licenseTabPage.Name = "licenseTabPage";
            // 
            // licenseGrid
            // 
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.White;
            this.licenseGrid.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.licenseGrid.BackgroundColor = System.Drawing.SystemColors.Control;
            this.licenseGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.licenseGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.licenseGrid.ColumnHeadersVisible = false;
            this.licenseGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.licenseKey,
            this.licenseValue});
            resources.ApplyResources(this.licenseGrid, "licenseGrid");
            this.licenseGrid.Name = "licenseGrid";
            this.licenseGrid.ReadOnly = true;
            this.licenseGrid.RowHeadersVisible = false;
            this.licenseGrid.RowTemplate.Height = 23;
            // 
            // licenseKey
            // 
            resources.ApplyResources(this.licenseKey, "licenseKey");
            this.licenseKey.Name = "licenseKey";
            this.licenseKey.ReadOnly = true;
            // 
            // licenseValue
            // 
            resources.ApplyResources(this.licenseValue, "licenseValue");
            this.licenseValue.Name = "licenseValue";
            this.licenseValue.ReadOnly = true;
            // 
            // javaTabPage
            // 
            this.javaTabPage.BackColor = System.Drawing.SystemColors.Control;
            this.javaTabPage.Controls.Add(this.javaGrid);
            resources.ApplyResources(this.javaTabPage, "javaTabPage");
            this.javaTabPage.Name = "javaTabPage";
            // 
            // javaGrid
            // 
            this.javaGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.javaGrid.BackgroundColor = System.Drawing.SystemColors.Control;
            this.javaGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.javaGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.javaGrid.ColumnHeadersVisible = false;
            // No new-record row: Mono's grid fails to size AllCells columns while that row exists.
            this.javaGrid.AllowUserToAddRows = false;
            this.javaGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.javaKey,
            this.javaValue});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.javaGrid.DefaultCellStyle = dataGridViewCellStyle2;
            resources.ApplyResources(this.javaGrid, "javaGrid");
            this.javaGrid.Name = "javaGrid";
            this.javaGrid.ReadOnly = true;
            this.javaGrid.RowHeadersVisible = false;
            this.javaGrid.RowTemplate.Height = 23;
            // 
            // javaKey
            // 
            resources.ApplyResources(this.javaKey, "javaKey");
            this.javaKey.Name = "javaKey";
            this.javaKey.ReadOnly = true;
            // 
            // javaValue
            // 
            resources.ApplyResources(this.javaValue, "javaValue");
            this.javaValue.Name = "javaValue";
            this.javaValue.ReadOnly = true;
            // 
            // FormAbout
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAbout";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.aboutTabPage.ResumeLayout(false);
            this.aboutTabPage.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.licenseTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.licenseGrid)).EndInit();
            this.javaTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.javaGrid)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
