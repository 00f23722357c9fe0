// Stand-in for the browser engine: what Mono's System.Windows.Forms.WebBrowser drives as its "webkit" engine.
using System;
using System.Reflection;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events of the interface that this engine never raises

namespace Mono.WebKit
{
    /// <summary>
    /// Mono's Manager creates this class by name from the assembly "mono-webkit" when MONO_BROWSER_ENGINE=webkit.
    /// Pages are local files parsed by HtmlAgilityPack; their visible text is drawn by <see cref="Canvas"/>.
    /// </summary>
    public class WebBrowser : IWebBrowser, INavigation
    {
        internal static System.Exception NotSupported() => new NotSupportedException("Not supported by the mono-webkit stand-in");

        Control host;
        Canvas canvas;
        Document document;
        int navigation;
        bool redrawPending;

        // The WebBrowserBase constructor calls Load with its own (already created) handle.
        public bool Load(IntPtr handle, int width, int height)
        {
            host = Control.FromHandle(handle) ?? throw new InvalidOperationException("No control for handle " + handle);
            canvas = new Canvas(this) { Dock = DockStyle.Fill };
            host.Controls.Add(canvas);
            return true;
        }

        public IDocument Document => document;
        internal Document CurrentDocument => document;
        public INavigation Navigation => this;
        public bool Initialized => host != null;
        public bool Offline { get => false; set => throw NotSupported(); }
        public IWindow Window => throw NotSupported();

        public void Go(string url)
        {
            string uri = "about:blank", html = "<html><head></head><body></body></html>";
            if (!string.IsNullOrEmpty(url) && url != "about:blank")
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out var u) && !u.IsFile)
                {
                    uri = u.AbsoluteUri;
                    html = Message("This engine shows local files only: " + url);
                }
                else
                {
                    string path = Path.GetFullPath(u != null ? u.LocalPath : url);
                    uri = new Uri(path).AbsoluteUri;
                    html = File.Exists(path) ? File.ReadAllText(path) : Message("The page cannot be found: " + path);
                }
            }
            int n = ++navigation;
            LoadStarted?.Invoke(this, new LoadStartedEventArgs(uri, ""));
            document = new Document(this, uri, html);
            LoadCommited?.Invoke(this, new LoadCommitedEventArgs(uri));
            // A later Go (or Stop) before this runs aborts this navigation, as Internet Explorer does.
            host.BeginInvoke((Action)(() =>
            {
                if (n != navigation) return;
                canvas.Relayout();
                LoadFinished?.Invoke(this, new LoadFinishedEventArgs(uri));
            }));
        }

        static string Message(string text) => "<html><body><p>" + WebUtility.HtmlEncode(text) + "</p></body></html>";

        /// <summary>Called after every DOM change, from any thread; one redraw per burst of changes.</summary>
        internal void Changed(Document changed)
        {
            if (changed != document || redrawPending || host == null || !host.IsHandleCreated) return;
            redrawPending = true;
            host.BeginInvoke((Action)(() => { redrawPending = false; canvas.Relayout(); }));
        }

        public void Go(string url, LoadFlags flags) => Go(url);
        public void Stop() => navigation++;
        public void Activate() { }
        public void Deactivate() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Resize(int width, int height) { }
        public void Shutdown() => navigation++;

        public void ExecuteScript(string script) => throw NotSupported();
        public void Render(byte[] data) => throw NotSupported();
        public void Render(string html) => throw NotSupported();
        public void Render(string html, string uri, string contentType) => throw NotSupported();
        public bool Back() => throw NotSupported();
        public bool Forward() => throw NotSupported();
        public void Go(int index) => throw NotSupported();
        public void Go(int index, bool relative) => throw NotSupported();
        public void Home() => throw NotSupported();
        // Mono's control reloads whenever a parent's Enabled changes (a modal dialog opens), and
        // forgets that its document is ready first. Internet Explorer keeps the page there, so the
        // page is only redrawn, with its DOM kept, and the control told that it is still ready.
        public void Reload() => Reload(ReloadOption.None);
        public void Reload(ReloadOption option)
        {
            typeof(WebBrowserBase).GetField("documentReady", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(host, document != null);
            // A message box shown from another thread changes Enabled there: redraw on the UI thread.
            Changed(document);
        }
        public bool CanGoBack => throw NotSupported();
        public bool CanGoForward => throw NotSupported();
        public int HistoryCount => throw NotSupported();

        public event AlertEventHandler Alert;
        public event ContextMenuEventHandler ContextMenuShown;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event EventHandler Focus;
        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
        public event LoadStartedEventHandler LoadStarted;
        public event NavigationRequestedEventHandler NavigationRequested;
        public event ProgressChangedEventHandler ProgressChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event StatusChangedEventHandler StatusChanged;
    }
}
