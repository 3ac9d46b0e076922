using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows.Forms;
using GARDENOR;

namespace HelpTests
{
    /// <summary>
    /// What the tests see of the help windows under Mono: the addresses handed to each browser pane
    /// (Mono's WebBrowser has no engine here), the windows that a modal call shows, the tree, and
    /// window messages posted as a user or another program would.
    /// </summary>
    static class Desktop
    {
        static readonly FieldInfo WebHost = typeof(WebBrowserBase).GetField("webHost", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Dictionary<WebBrowser, List<string>> Addresses = new Dictionary<WebBrowser, List<string>>();
        static readonly Type XplatUI = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
        static readonly Type Msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        /// <summary>
        /// frmHelp downloads its topics in Load, before it navigates: each download puts a recorder
        /// into the browser pane of every open help window that has none yet.
        /// </summary>
        public static void RecordBrowsers()
        {
            WebRequest.RegisterPrefix("http://doc.helpsite-", new Hook());
        }

        public static List<string> Navigated(Form help)
        {
            return Addresses[help.Controls.OfType<WebBrowser>().Single()];
        }

        /// <summary>
        /// Calls show, which opens modal windows; a WinForms timer hands each window it shows,
        /// innermost first, to inspect and then closes it.
        /// </summary>
        public static void Modal(Action show, Action<Form> inspect)
        {
            Exception failure = null;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop();
                try { inspect(form); }
                catch (Exception ex) { failure = failure ?? ex; }
                form.Close();
                timer.Start();
            };
            timer.Start();
            try { show(); }
            finally { timer.Dispose(); }
            if (failure != null) throw failure;
        }

        /// <summary>Calls show, which opens a modeless window; any window that blocks it fails the test.</summary>
        public static frmHelp Modeless(Func<frmHelp> show)
        {
            frmHelp help = null;
            Modal(() => help = show(), form => { throw new InvalidOperationException("A window blocked the call: " + form.Text); });
            return help;
        }

        public static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
        }

        public static TreeView Tree(Form help)
        {
            return help.Controls.OfType<TreeView>().Single();
        }

        /// <summary>The tree as text, for example "Help(order(New order))".</summary>
        public static string Outline(TreeNodeCollection nodes)
        {
            return string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? "(" + Outline(n.Nodes) + ")" : "")));
        }

        public static TreeNode Node(TreeNodeCollection nodes, string text)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text == text ? n : Node(n.Nodes, text)).FirstOrDefault(n => n != null);
        }

        public static void Click(TreeView tree, TreeNode node)
        {
            int at = (node.Bounds.Top + node.Bounds.Height / 2) << 16 | (node.Bounds.Left + 2);
            Post(tree, 0x0201, 1, at);
            Post(tree, 0x0202, 0, at);
        }

        /// <summary>Posts a message to the control's window and lets the message loop run.</summary>
        public static void Post(Control control, int message, int wparam, int lparam)
        {
            XplatUI.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), Msg, typeof(IntPtr), typeof(IntPtr) }, null)
                .Invoke(null, new object[] { control.Handle, Enum.ToObject(Msg, message), (IntPtr)wparam, (IntPtr)lparam });
            Settle();
        }

        public static void Settle()
        {
            for (int i = 0; i < 25; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        class Hook : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                foreach (WebBrowser pane in Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<WebBrowser>()))
                {
                    if (Addresses.ContainsKey(pane)) continue;
                    Addresses[pane] = new List<string>();
                    WebHost.SetValue(pane, new Recorder(WebHost.FieldType, Addresses[pane]).GetTransparentProxy());
                }
                return (WebRequest)Activator.CreateInstance(typeof(HttpWebRequest), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { uri }, null);
            }
        }

        /// <summary>Stands in for the pane's engine; its Navigation records each Go(address).</summary>
        class Recorder : RealProxy
        {
            readonly List<string> addresses;

            public Recorder(Type type, List<string> addresses) : base(type)
            {
                this.addresses = addresses;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                object result = method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
                if (method.Name == "get_Navigation") result = new Recorder(method.ReturnType, addresses).GetTransparentProxy();
                if (method.Name == "Go" && call.ArgCount == 1 && call.Args[0] is string) addresses.Add((string)call.Args[0]);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
