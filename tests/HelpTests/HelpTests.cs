/*
 * Tests drive the help viewer through Help's public calls and check what Desktop can observe: the
 * addresses each browser pane navigates to, the tree outline, message-box texts and window
 * placement. Most tests open windows through Desktop.Modal, which inspects and then closes each
 * window the call shows. Tests that need a lasting window use Desktop.Modeless and close it in a
 * finally block. Parallel runs are disabled because the tests share process-wide state: Desktop's
 * static address table, the WebRequest prefix hook, the default proxy and a temp file.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using GARDENOR;
using Xunit;
using Help = DWHelp.Help;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HelpTests
{
    /// <summary>
    /// Runs with the stand-ins from stubs/ (stubs/run.sh) on a 1280x1024 screen with a window
    /// manager, as the README's test command starts them.
    /// </summary>
    public class HelpTests
    {
        /// <summary>
        /// Expected addresses are one of these bases followed by the joined id. For example,
        /// ShowHelp("en", "app", "order:new") expects Se + "en:app:order:new".
        /// </summary>
        const string Se = "http://doc.helpsite-se.example/doku.php?id=";
        const string Com = "http://doc.helpsite-com.example/doku.php?id=";
        /// <summary>
        /// Uses Desktop.Outline's format: a node's children sit in parentheses after its text, and
        /// siblings are separated by commas.
        /// </summary>
        const string SvApp = "Hjälp(Kom igång,Order(arkiv(Gamla order),Ny order),Rapporter)";

        public HelpTests()
        {
            // xUnit builds a new instance for every test, so the hook is in place before any
            // download that frmHelp starts in Load. Without it, Desktop.Navigated finds no
            // recorder for the pane.
            Desktop.RecordBrowsers();
        }

        [Fact]
        public void Test_ShowsOk()
        {
            string text = null;
            // Modal hands the message box to the lambda, which reads the text from Mono's private
            // field before the box is closed.
            Desktop.Modal(Help.Test, box => text = Desktop.MessageText(box));
            Assert.Equal("Ok!!", text);
        }

        [Fact]
        public void ShowHelp_WithoutLanguage_OpensSwedishPages()
        {
            List<string> addresses = null;
            string tree = null;
            // The inspection runs while the window is still open, so the recorded list holds only
            // the navigation done on opening.
            Desktop.Modal(Help.ShowHelp, help => { addresses = Desktop.Navigated(help); tree = Desktop.Outline(Desktop.Tree(help).Nodes); });
            Assert.Equal(new[] { Se + "sv:" }, addresses);
            // Swedish pages, English texts: the constructor only keeps the Swedish ones for "sv".
            Assert.StartsWith("Help(Ordersystemet(Kom igång,Order(", tree);
        }

        [Fact]
        public void ShowHelp_OpensApplicationAndLanguageAtTopic()
        {
            List<string> addresses = null;
            string tree = null;
            Desktop.Modal(() => Help.ShowHelp("en", "app", "order:new"), help => { addresses = Desktop.Navigated(help); tree = Desktop.Outline(Desktop.Tree(help).Nodes); });
            // The topic's colons pass into the id unchanged, and the non-web call uses the Se
            // site.
            Assert.Equal(new[] { Se + "en:app:order:new" }, addresses);
            Assert.Equal("Help(order(New order))", tree);
        }

        [Fact]
        public void ShowHelpRaw_RejoinsEverythingAfterTheSecondColonAsTopic()
        {
            List<string> addresses = null;
            // Splitting at colons gives language "sv" and application "app". The remaining parts
            // "order:arkiv:gamla" are rejoined as the topic.
            Desktop.Modal(() => Help.ShowHelpRaw("sv:app:order:arkiv:gamla"), help => addresses = Desktop.Navigated(help));
            Assert.Equal(new[] { Se + "sv:app:order:arkiv:gamla" }, addresses);
        }

        [Fact]
        public void ShowHelp_WithThreeParts_SkipsEmptyParts()
        {
            List<string> addresses = null;
            // The empty fourth part is dropped, so the id has no "::".
            Desktop.Modal(() => Help.ShowHelp("sv", "app", "order", "", "ny"), help => addresses = Desktop.Navigated(help));
            Assert.Equal(new[] { Se + "sv:app:order:ny" }, addresses);
        }

        [Fact]
        public void ShowHelp_Com_IsModelessOnTheSecondSiteWithWikiIds()
        {
            // Modeless fails the test if any window appears during the call, so the call with true
            // must return with the window shown and no modal loop running. The outline shows that
            // this site has its own tree texts.
            frmHelp help = Desktop.Modeless(() => Help.ShowHelp("en", "app", "order:new", true));
            try
            {
                Assert.True(help.Visible);
                Assert.False(help.Modal);
                Assert.Equal("Help(order(New web order))", Desktop.Outline(Desktop.Tree(help).Nodes));
                // Goto appends to the same recorder list, so the list holds the opening page and
                // then the "order" page, both with the "wiki:" prefix.
                help.Goto("order");
                Assert.Equal(new[] { Com + "wiki:en:app:order:new", Com + "wiki:en:app:order" }, Desktop.Navigated(help));
            }
            finally { help.Close(); }
        }

        [Fact]
        public void Goto_NavigatesTheOpenWindow()
        {
            frmHelp help = Desktop.Modeless(() => Help.ShowHelp("sv", "app", "", false));
            try
            {
                help.Goto("rapporter");
                // Last() skips the start page recorded when the window opened.
                Assert.Equal(Se + "sv:app:rapporter", Desktop.Navigated(help).Last());
            }
            finally { help.Close(); }
        }

        [Fact]
        public void Tree_IsNestedByLevel_AndTheWindowOpensTheStartPageWithoutTopic()
        {
            List<string> addresses = null;
            string tree = null;
            Desktop.Modal(() => Help.ShowHelp("sv", "app", ""), help => { addresses = Desktop.Navigated(help); tree = Desktop.Outline(Desktop.Tree(help).Nodes); });
            // "Ny order" (level 2) follows "Gamla order" (level 3) and climbs back under "Order".
            Assert.Equal(SvApp, tree);
            // An empty topic gives "sv:app", with no trailing colon.
            Assert.Equal(new[] { Se + "sv:app" }, addresses);
        }

        [Fact]
        public void UnknownApplicationOrUnreachableSite_ShowsTheErrorAndOnlyTheRoot()
        {
            var seen = new List<string>();
            // Modal hands over the last visible form first, so the error box is recorded before
            // its help window. That help window's outline is the root alone.
            System.Action<Form> record = form => seen.Add(form is frmHelp ? Desktop.Outline(Desktop.Tree(form).Nodes) : Desktop.MessageText(form));
            Desktop.Modal(() => Help.ShowHelp("en", "nosuchapp", ""), record);
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            try
            {
                Desktop.Modal(() => Help.ShowHelp("sv", "app", ""), record);
            }
            finally { WebRequest.DefaultWebProxy = proxy; }
            Assert.Equal(new[]
            {
                "Error accessing online help content. Please verify that you are connected to the internet and try again.", "Help",
                "Fel vid läsning av onlinehjälpen. Kontrollera din internetanslutning och försök igen.", "Hjälp",
            }, seen);
        }

        [Fact]
        public void ClickingANode_OpensItsPage()
        {
            List<string> addresses = null;
            Desktop.Modal(() => Help.ShowHelp("sv", "app", ""), help =>
            {
                TreeView tree = Desktop.Tree(help);
                // Click posts a left-button down and up at the middle of the node's row. Clicking
                // the root afterwards navigates back to "sv:app", giving three addresses.
                Desktop.Click(tree, Desktop.Node(tree.Nodes, "Ny order"));
                Desktop.Click(tree, tree.Nodes[0]);
                addresses = Desktop.Navigated(help);
            });
            Assert.Equal(new[] { Se + "sv:app", Se + "sv:app:order:ny", Se + "sv:app" }, addresses);
        }

        [Fact]
        public void ExpandingANode_WidensTheTreeToItsWidestChild()
        {
            int width = 0;
            Rectangle[] children = null;
            Desktop.Modal(() => Help.ShowHelp("sv", "app", ""), help =>
            {
                TreeView tree = Desktop.Tree(help);
                TreeNode order = Desktop.Node(tree.Nodes, "Order");
                // The tree is collapsed and shrunk to 60 pixels so that expanding must widen it.
                // Each child's right edge then lies between 61 and the new width.
                order.Collapse();
                tree.ClientSize = new Size(60, tree.ClientSize.Height);
                order.Expand();
                width = tree.ClientSize.Width;
                children = order.Nodes.Cast<TreeNode>().Select(n => n.Bounds).ToArray();
            });
            Assert.Equal(2, children.Length);
            Assert.All(children, bounds => Assert.InRange(bounds.Right, 61, width));
        }

        [Fact]
        public void ShowMeMessage_GoesToTheTopicInTheTempFile_AndRestoresTheWindow()
        {
            string file = Path.Combine(Path.GetTempPath(), "wikihelp.tmp");
            int showMe = Desktop.RegisterWindowMessage("WM_SHOWME");
            frmHelp help = Desktop.Modeless(() => Help.ShowHelp("sv", "app", "", false));
            try
            {
                // The lines become language, application and topic parts, which join to
                // "en:app:order:new".
                File.WriteAllLines(file, new[] { "en", "app", "order", "new" });
                help.WindowState = FormWindowState.Minimized;
                // Settle pumps messages so the minimize has taken effect before the assertion.
                Desktop.Settle();
                Assert.Equal(FormWindowState.Minimized, help.WindowState);
                Desktop.Post(help, showMe, 0, 0);
                Assert.Equal(FormWindowState.Normal, help.WindowState);
                Assert.Equal(new[] { Se + "sv:app", Se + "en:app:order:new" }, Desktop.Navigated(help));

                help.WindowState = FormWindowState.Minimized;
                Desktop.Settle();
                Desktop.Post(help, showMe, 0, 0);
                Assert.Equal(FormWindowState.Normal, help.WindowState);
                // The second WM_SHOWME still restores the window but adds no address, so the count
                // stays at two.
                Assert.Equal(2, Desktop.Navigated(help).Count);
            }
            finally
            {
                help.Close();
                // The file is deleted even when an assertion fails, so later runs do not start
                // with it already present.
                File.Delete(file);
            }
        }

        [Fact]
        public void DownloadString_GivesThePageAsUtf8_OrEmptyOnFailure()
        {
            Assert.Contains("Hjälp för ordersystemet.", frmHelp.DownloadString(Se + "sv:app"));
            // A page that cannot be loaded yields an empty string, not an exception.
            Assert.Equal("", frmHelp.DownloadString(Se + "sv:nosuchapp"));
        }

        [Fact]
        public void Window_IsPlacedOnTheScreen_AndKeepsSwedishTextsOnlyForSv()
        {
            var seen = new List<string>();
            // "SV" in capitals still gets the Swedish texts, so the language check ignores case.
            // On the 1280x1024 screen the expected window is 80% of its size: 1024 = 0.8 * 1280
            // and 819 = 0.8 * 1024, rounded down from 819.2. It sits at 20%: 256 and 204, rounded
            // down from 204.8. Its right edge therefore reaches 1280.
            foreach (string language in new[] { "SV", "en" })
            {
                Desktop.Modal(() => Help.ShowHelp(language, "app", ""), help =>
                    seen.Add(help.Text + "/" + help.Controls.OfType<Label>().Single().Text + "/" + help.Location + "/" + help.Size));
            }
            // The test screen is 1280x1024.
            Assert.Equal(new[]
            {
                "Hjälp/Hjälpavsnitt/{X=256,Y=204}/{Width=1024, Height=819}",
                "Help/Help topics/{X=256,Y=204}/{Width=1024, Height=819}",
            }, seen);
        }
    }
}
