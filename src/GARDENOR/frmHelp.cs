/*
 * A help window that shows documentation pages in an embedded browser next to a tree of topics.
 * The constructor chooses the documentation base address and page-id prefix, sizes the window from
 * the screen under the cursor, and stores the language, application and preselected page. Load
 * builds the tree by scraping list items from the application's start page through LoadTOC and
 * AddOnlineDir, then navigates to the preselected page or the start page. Page ids are made of the
 * prefix, short language, application and page, joined by colons. When the registered WM_SHOWME
 * message arrives, ShowMe reads new values from a temp file and navigates there.
 */
using System;
using System.Windows.Forms;

using System.IO;

namespace GARDENOR
{

    public class frmHelp : System.Windows.Forms.Form
    {
        #region Deklarationer
        /// <summary>
        /// Page id below the application; it may itself contain colons.
        /// </summary>
        private string Preselected = "";
        private string sLang = "";
        private string sApp = "";
        /// <summary>
        /// Language code used in page ids. Load changes an empty or "svenska" sLang to "Svenska"
        /// and sets this to "sv".
        /// </summary>
        private string sShortLang = "";
        private HelpTypes helptype = HelpTypes.Online;
        /// <summary>
        /// When true, page ids leave out the language segment. Both constructor branches set it to
        /// false.
        /// </summary>
        private bool bNoLang = false;
        /// <summary>
        /// Text placed in front of the language in every page id: empty, or "wiki:" when com is
        /// set.
        /// </summary>
        private string sLeader = "";
        private string sDocPath = "";
        private string sDocSePath = "http://doc.helpsite-se.example";
        private string sDocComPath = "http://doc.helpsite-com.example";
        /// <summary>
        /// Text of the tree's root node. It becomes "Help" when the language is not "sv".
        /// </summary>
        private string sRootHelp = "Hjälp";

        #region Hjälpstring
        internal class NativeMethods
        {
            public const int HWND_BROADCAST = 0xffff;
            /// <summary>
            /// RegisterWindowMessage returns the same id for the same string in every process of
            /// the session, so a message posted under this name elsewhere matches in WndProc.
            /// </summary>
            public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME");
            [System.Runtime.InteropServices.DllImport("user32")]
            public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
            [System.Runtime.InteropServices.DllImport("user32")]
            public static extern int RegisterWindowMessage(string message);
        }
        #endregion

        #region Struct och enum
        /// <summary>
        /// Stored in each tree node's Tag. RealName is a file path for local pages or a path
        /// relative to sDocPath for online ones. Tag is the file-name part before '#', which
        /// FindSection matches on. level is the TOC depth, and the root is 0.
        /// </summary>
        private struct HelpInfo
        {
            public string RealName;
            public string Tag;
            public int level;
        }
        private enum HelpTypes
        {
            Local,
            Online
        }
        #endregion
        /// <summary>
        /// Image 0 marks pages; folder nodes use 1 normally and 2 when selected.
        /// </summary>
        private System.Windows.Forms.ImageList ilIcons;
		#endregion

        #region Publika metoder

        public void Goto(string page)
        {
            // The language segment is always included. For example, with an empty sLeader, "sv",
            // "app" and page "intro", the id becomes "sv:app:intro".
            String s = sDocPath + "/doku.php?id=" + sLeader + sShortLang + ":" + sApp +":"+ page;
            webBrowser1.Navigate(new Uri(s));
        }

        #endregion

        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.TreeView tvHelpItems;
        private System.Windows.Forms.Label lblTitle;
        private System.ComponentModel.IContainer components = null;

        #region Konstruktor
        public frmHelp(string Application, string Language, string SelectedFunction, bool com = false)
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // Chooses between the two documentation bases and sets the prefix that goes with each.
            if (com)
            {
                bNoLang = false;
                sLeader = "wiki:";
                sDocPath = sDocComPath;
            }
            else
            {
                bNoLang = false;
                sLeader = "";
                sDocPath = sDocSePath;
            }


            // Uses the screen under the cursor, so on several monitors the window opens where the
            // user is working.
            Screen s = Screen.FromPoint(Cursor.Position);

            int width = s.Bounds.Width;
            int height = s.Bounds.Height;

            // Offset by 20% and sized to 80% of the screen under the cursor. On a 1920x1080 screen
            // at (0, 0) this gives (384, 216) and 1536x864.
            Location = new System.Drawing.Point(s.Bounds.X + width * 20 / 100, s.Bounds.Y + height * 20 / 100);
            Size = new System.Drawing.Size(width * 80 / 100, height * 80 / 100);
            sApp = Application;
            sLang = Language;
            sShortLang = Language;

            Preselected = SelectedFunction;

            // Only a language of "sv", in any case, keeps the Swedish captions set by the
            // designer. Any other value, including an empty one, switches the label, caption and
            // root text to English.
            if (sLang.ToLower() != "sv")
            {
                lblTitle.Text = "Help topics";
                this.Text = "Help";
                sRootHelp = "Help";
            }
            helptype = HelpTypes.Online;
        }
        #endregion

        #region Protected
        protected override void WndProc(ref Message m)
        {

            // Any window that handles this registered id shows new content; base.WndProc still
            // runs afterwards for every message.
            if (m.Msg == NativeMethods.WM_SHOWME)
            {
                ShowMe();
            }
            base.WndProc(ref m);
        }
        #endregion

        #region Privata metoder
        private void ShowMe()
        {
            String[] lines;

            // The file holds up to five lines: the language code, the application, then up to
            // three page parts that are joined with colons.
            if (System.IO.File.Exists(Path.GetTempPath() + "\\wikihelp.tmp"))
            {
                lines = System.IO.File.ReadAllLines(Path.GetTempPath() + "\\wikihelp.tmp");
                if (lines.Length > 0)
                {
                    // Both language fields take this line, so it must be a short code such as "sv"
                    // for the page ids to be right.
                    sLang = sShortLang = lines[0];
                }
                if (lines.Length > 1)
                {
                    sApp = lines[1];
                }
                if (lines.Length > 2)
                {
                    Preselected = lines[2];
                }
                if (lines.Length > 3)
                {
                    Preselected = Preselected + ":" + lines[3];
                }
                if (lines.Length > 4)
                {
                    Preselected = Preselected + ":" + lines[4];
                }
                // With fewer than three lines, Preselected keeps its earlier value and that page
                // is loaded again.
                Goto(Preselected);
                // If deleting fails, the error is ignored, and the same file is read again on the
                // next message.
                try
                {
                    System.IO.File.Delete(Path.GetTempPath() + "\\wikihelp.tmp");
                }
                catch (Exception e)
                {
                }
            }
            // Setting TopMost to true and back again brings the window in front of others without
            // leaving it always on top.
            if (this.WindowState == FormWindowState.Minimized) this.WindowState = FormWindowState.Normal;
            bool top = this.TopMost;
            this.TopMost = true;
            this.TopMost = top;

        }
        private void lvHelpItems_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                string p = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\help\\";
            }
            catch (System.Exception ex)
            {
            }

        }
        private void OpenFile(string filename)
        {
        }
        /// <summary>
        /// Adds one page node for each *.htm file in the folder. A name such as "intro#Getting
        /// started.htm" gives the node text "Getting started.htm" and the Tag "intro"; text after a
        /// second '#' is dropped. Any exception ends the loop but keeps the nodes already added.
        /// </summary>
        private void AddFiles(string path, TreeNode node)
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(path, "*.htm");

                foreach (string file in files)
                {
                    string filename = System.IO.Path.GetFileName(file);
                    string[] splitname = filename.Split('#');
                    HelpInfo hi;
                    TreeNode tn;
                    if (splitname.Length > 1)
                    {
                        tn = node.Nodes.Add(splitname[1]);
                        hi.Tag = splitname[0];
                    }
                    else
                    {
                        tn = node.Nodes.Add(filename);
                        hi.Tag = "";
                    }
                    hi.RealName = file;

                    hi.level = 1;

                    tn.Tag = hi;
                    tn.ImageIndex = 0;
                }
            }
            catch (System.Exception ex)
            {

            }
        }
        /// <summary>
        /// Works recursively, depth first: inside each folder, its subfolders are added before its
        /// files. A folder that cannot be read stops the walk at that level.
        /// </summary>
        private void AddDir(string path, TreeNode node)
        {
            try
            {
                string[] dirs = System.IO.Directory.GetDirectories(path);
                foreach (string dir in dirs)
                {
                    string dirname = System.IO.Path.GetFileName(dir);
                    TreeNode dirnode = node.Nodes.Add(dirname);
                    dirnode.ImageIndex = 1;
                    dirnode.SelectedImageIndex = 2;
                    AddDir(dir, dirnode);
                    AddFiles(dir, dirnode);
                }
            }
            catch (System.Exception ex)
            {

            }
        }
        /// <summary>
        /// Climbs from lastnode to the nearest ancestor whose level is lower than the new level,
        /// then adds the node under it. After a level-2 node, a new level 2 becomes its sibling,
        /// level 1 goes under the root, and level 3 becomes its child. A level of 0 or less climbs
        /// past the root, the exception is caught, and null is returned.
        /// </summary>
        private TreeNode AddOnlineDir(int level, string title, string path, TreeNode lastnode)
        {
            TreeNode doadd = lastnode;
            try
            {
                // Every node on the path must carry a HelpInfo, because the cast needs it; the
                // root's level 0 stops the climb for levels of 1 and above.
                while (((HelpInfo)doadd.Tag).level >= level)
                {
                    doadd = doadd.Parent;
                }
                TreeNode dirnode = doadd.Nodes.Add(title);
                dirnode.ImageIndex = 1;
                dirnode.SelectedImageIndex = 2;
                HelpInfo hi;
                hi.RealName = path;
                hi.level = level;
                hi.Tag = "";
                dirnode.Tag = hi;

                return dirnode;
            }
            catch (System.Exception ex)
            {

            }
            return null;
        }
        #endregion

        #region Events
        /// <summary>
        /// Must run after the constructor's caption choice: it only changes the language fields
        /// used for page ids and folder names.
        /// </summary>
        private void frmHelp_Load(object sender, EventArgs e)
        {
            // LOAD
            string p = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            if (string.IsNullOrEmpty(sLang) || sLang.ToLower()=="svenska")
            {
                sLang = "Svenska";
                sShortLang = "sv";
            }

            // Uses a backslash as the separator for node paths.
            tvHelpItems.PathSeparator = @"\";
            TreeNode root = tvHelpItems.Nodes.Add(sRootHelp);
            root.ImageIndex = 1;
            root.SelectedImageIndex = 2;
            HelpInfo hi;

            hi.level = 0;
            // The start page, relative to sDocPath, so clicking the root opens it.
            hi.RealName = "/doku.php?id=" + sLeader + sShortLang + ":" + sApp;
            hi.Tag = "";
            root.Tag = hi;


            // Local help is read from Help\, or Help\<sLang>\, under the program folder.
            if (helptype == HelpTypes.Local)
            {
                if (bNoLang)
                {
                    AddDir(p + @"\Help\", root);
                    AddFiles(p + @"\Help\", root);
                }
                else
                {
                    AddDir(p + @"\Help\" + sLang + @"\", root);
                    AddFiles(p + @"\Help\" + sLang + @"\", root);
                }
                root.Expand();

                // Selects the preselected page in the local tree.
                if (!String.IsNullOrEmpty(Preselected)) FindSection(Preselected, tvHelpItems.Nodes);
            }
            else
            {
                LoadTOC(root);

                root.ExpandAll();
                // For example, Preselected "intro" opens the id "sv:app:intro", after the prefix,
                // when the language is used.
                if (!String.IsNullOrEmpty(Preselected))
                {
                    if (bNoLang)
                    {
                        p = sDocPath + "/doku.php?id=" + sLeader + sApp + ":" + Preselected;
                    }
                    else
                    {
                        p = sDocPath + "/doku.php?id=" + sLeader + sShortLang + ":" + sApp + ":" + Preselected;
                    }
                    webBrowser1.Navigate(new Uri(p));
                }
                else
                {
                    if (bNoLang)
                    {
                        p = sDocPath + "/doku.php?id=" + sLeader + sApp;
                    }
                    else
                    {
                        p = sDocPath + "/doku.php?id=" + sLeader + sShortLang + ":" + sApp;
                    }
                    webBrowser1.Navigate(new Uri(p));
                }
            }
        }

        /// <summary>
        /// Returns an empty string on any failure. LoadTOC treats an empty result as a failed
        /// download. The text is decoded as UTF-8.
        /// </summary>
        public static string DownloadString(string address)
        {
#pragma warning disable
            string res = "";
            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    res = client.DownloadString(address);
                }
            }
            catch (System.Exception e)
            {
            }
            return res;
#pragma warning restore
        }
        /// <summary>
        /// Widens the tree to the right edge of the widest child of the expanded node. Because it
        /// starts from the current width, it never shrinks the tree.
        /// </summary>
        private void treeViewAfterExpand(object sender, TreeViewEventArgs e)
        {
            // Width of the tree part
            int treeWidth = tvHelpItems.ClientSize.Width;

            // Update the width of the tree part...
            if (e.Node.Nodes != null)
            {
                foreach (TreeNode node in e.Node.Nodes)
                {
                    treeWidth = Math.Max(treeWidth, node.Bounds.Right);
                }
            }

            // Set the tree part width to fit the nodes...
            tvHelpItems.ClientSize = new System.Drawing.Size(treeWidth, tvHelpItems.ClientSize.Height);
        }

        /// <summary>
        /// Scrapes the start page into the tree. Each `&lt;li class="level` gives a level, the next
        /// href value gives the page path, and the text between the next '&gt;' and '&lt;' gives
        /// the title. For `&lt;li class="level2 node"&gt;&lt;div class="li"&gt;&lt;a href="P"
        /// class="c"&gt;Intro&lt;/a&gt;`, this yields level 2, path "P" and title "Intro".
        /// </summary>
        private void LoadTOC(TreeNode node)
        {

            string res;
            if (bNoLang)
            {
                res = DownloadString(sDocPath + "/doku.php?id=" + sLeader + sApp);
            }
            else
            {
                res = DownloadString(sDocPath + "/doku.php?id=" + sLeader + sShortLang + ":" + sApp);
                // An empty result means the download failed: an error box is shown and the tree
                // keeps only the root.
                if (res == "")
                {
                    if (sLang.ToLower() != "sv") MessageBox.Show("Error accessing online help content. Please verify that you are connected to the internet and try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Fel vid läsning av onlinehjälpen. Kontrollera din internetanslutning och försök igen.", "Fel", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // The loop goes on only while all six markers are found in order. Each pass cuts res
            // to just after the title, so the loop always ends.
            bool doit = true;
            while (doit)
            {
                doit = false;
                string start1tag = "<li class=\"level";
                string end1tag = "\"";
                string start2tag = "<a href=\"";
                string end2tag = "\"";
                string start3tag = ">";
                string end3tag = "<";

                int lvl = -1;
                string title = "";
                string uri = "";
                int pos1 = res.IndexOf(start1tag);
                if (pos1 >= 0)
                {
                    res = res.Substring(pos1 + start1tag.Length);
                    int pos2 = res.IndexOf(end1tag);
                    if (pos2 >= 0)
                    {
                        string sLvl = res.Substring(0, pos2);
                        sLvl = sLvl.Replace(" node", "");
                        // Only " node" is removed. Any other extra text in the class value makes
                        // Convert.ToInt32 throw, and nothing here catches it.
                        lvl = Convert.ToInt32(sLvl);
                        res = res.Substring(pos2 + end1tag.Length);
                        int pos3 = res.IndexOf(start2tag);
                        if (pos3 >= 0)
                        {
                            res = res.Substring(pos3 + start2tag.Length);
                            int pos4 = res.IndexOf(end2tag);
                            if (pos4 >= 0)
                            {
                                uri = res.Substring(0, pos4);
                                res = res.Substring(pos4 + end2tag.Length);
                                int pos5 = res.IndexOf(start3tag);
                                if (pos5 >= 0)
                                {
                                    res = res.Substring(pos5 + start3tag.Length);
                                    int pos6 = res.IndexOf(end3tag);
                                    if (pos6 >= 0)
                                    {
                                        title = res.Substring(0, pos6);
                                        res = res.Substring(pos6 + end3tag.Length);
                                        doit = true;
                                        // The newly added node is where the next AddOnlineDir
                                        // climb starts.
                                        node = AddOnlineDir(lvl, title, uri, node);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Searches depth first and matches HelpInfo.Tag without regard to case. return leaves only
        /// the current level, so the calling loops keep searching, and a later match can navigate
        /// again.
        /// </summary>
        private void FindSection(string Find, TreeNodeCollection nodes)
        {
            foreach (TreeNode tn in nodes)
            {
                if (tn.Tag != null)
                {
                    HelpInfo hi = (HelpInfo)tn.Tag;
                    if (hi.Tag.ToLower() == Find.ToLower())
                    {
                        webBrowser1.Navigate(new Uri(hi.RealName));
                        tvHelpItems.SelectedNode = tn;
                        return;
                    }
                }
                if (tn.Nodes != null)
                {
                    FindSection(Find, tn.Nodes);
                }
            }
        }
        private void tvHelpItems_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node != null)
            {
                if (e.Node.Tag != null)
                {
                    if (helptype == HelpTypes.Local)
                    {
                        HelpInfo hi = (HelpInfo)e.Node.Tag;
                        webBrowser1.Navigate(new Uri(hi.RealName));
                    }
                    else
                    {

                        HelpInfo hi = (HelpInfo)e.Node.Tag;
                        // Online paths are relative, so the base address is put in front; local
                        // nodes already hold a full file path.
                        string page = sDocPath + hi.RealName;
                        webBrowser1.Navigate(new Uri(page));

                    }
                }
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmHelp));
            this.ilIcons = new System.Windows.Forms.ImageList(this.components);
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.tvHelpItems = new System.Windows.Forms.TreeView();
            this.lblTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // ilIcons
            // 
            this.ilIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilIcons.ImageStream")));
            this.ilIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.ilIcons.Images.SetKeyName(0, "helpmark.png");
            this.ilIcons.Images.SetKeyName(1, "bookclosed.png");
            this.ilIcons.Images.SetKeyName(2, "bookopen.png");
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(205, 40);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(811, 482);
            this.webBrowser1.TabIndex = 0;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(199, 40);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(6, 482);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // tvHelpItems
            // 
            this.tvHelpItems.Dock = System.Windows.Forms.DockStyle.Left;
            this.tvHelpItems.ImageIndex = 0;
            this.tvHelpItems.ImageList = this.ilIcons;
            this.tvHelpItems.Location = new System.Drawing.Point(0, 40);
            this.tvHelpItems.Name = "tvHelpItems";
            this.tvHelpItems.SelectedImageIndex = 0;
            this.tvHelpItems.Size = new System.Drawing.Size(199, 482);
            this.tvHelpItems.TabIndex = 2;
            this.tvHelpItems.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeViewAfterExpand);
            this.tvHelpItems.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvHelpItems_NodeMouseClick);
            // 
            // lblTitle
            // 
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(0, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.lblTitle.Size = new System.Drawing.Size(1016, 40);
            this.lblTitle.TabIndex = 3;
            this.lblTitle.Text = "Hjälpavsnitt";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // frmHelp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1016, 522);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.tvHelpItems);
            this.Controls.Add(this.lblTitle);
            this.Name = "frmHelp";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Hjälp";
            this.Load += new System.EventHandler(this.frmHelp_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
