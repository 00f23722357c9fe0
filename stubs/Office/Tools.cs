// Stand-in for the VSTO runtime (Microsoft.Office.Tools, Microsoft.Office.Tools.Outlook): add-in base, factory, custom task panes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// Task panes are plain panels docked inside the target window's content control, and the
    /// add-in is started by the host calling Start instead of by the Office loader.
    /// </summary>
    public interface Factory
    {
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent);
    }

    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }

    public abstract class AddInBase
    {
        internal Interop.Outlook.Application HostApplication;
        public event EventHandler Startup;
        public event EventHandler Shutdown;
        public void BeginInit() { }
        public void EndInit() { }
        protected ICachedDataProvider DataHost => null;
        protected T GetHostItem<T>(Type type, string cookie) => (T)(object)HostApplication;
        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
        protected virtual void Initialize() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void FinishInitialization() { }

        internal void Start()
        {
            Initialize();
            InitializeDataBindings();
            FinishInitialization();
        }

        internal void Stop() => OnShutdown();
    }

    public class CustomTaskPaneCollection : IDisposable
    {
        readonly Interop.Outlook.Application application;
        readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();
        internal CustomTaskPaneCollection(Interop.Outlook.Application application) { this.application = application; }

        public void BeginInit() { }
        public void EndInit() { }
        public int Count { get { lock (panes) return panes.Count; } }
        public CustomTaskPane this[int index] { get { lock (panes) return panes[index]; } }
        public CustomTaskPane Add(UserControl control, string title) => Add(control, title, application.ActiveExplorer());

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var host = (window as Interop.Outlook.Inspector)?.Window ?? (window as Interop.Outlook.Explorer)?.Window;
            if (host == null || host.IsDisposed) throw new ArgumentException("The window is not an open explorer or inspector.");
            var pane = new CustomTaskPane(control, title, window, host);
            lock (panes) panes.Add(pane);
            return pane;
        }

        public void Remove(CustomTaskPane pane)
        {
            lock (panes) panes.Remove(pane);
            pane.Detach();
        }

        public void Dispose()
        {
            lock (panes) panes.ToList().ForEach(Remove);
        }
    }

    public class CustomTaskPane
    {
        /// <summary>
        /// The fifth entry docks a floating pane on the right, where Office would float it in a
        /// window of its own.
        /// </summary>
        static readonly DockStyle[] Docks = { DockStyle.Left, DockStyle.Top, DockStyle.Right, DockStyle.Bottom, DockStyle.Right };
        readonly Control host;
        readonly Panel frame = new Panel { BorderStyle = BorderStyle.FixedSingle };
        MsoCTPDockPosition dock = MsoCTPDockPosition.msoCTPDockPositionRight;
        int height = 150, width = 300;
        /// <summary>
        /// Panes start visible here; in Office a newly added pane stays hidden until Visible is set
        /// to true.
        /// </summary>
        bool visible = true;

        internal CustomTaskPane(UserControl control, string title, object window, Control host)
        {
            Control = control;
            Title = title;
            Window = window;
            this.host = host;
            Safe.OnUi(host, () =>
            {
                control.Dock = DockStyle.Fill;
                frame.Controls.Add(control);
                frame.Controls.Add(new Label { Text = title, Dock = DockStyle.Top, Height = 18 });
                Layout();
                host.Controls.Add(frame);
            });
        }

        public UserControl Control { get; }
        public string Title { get; }
        public object Window { get; }
        public event EventHandler VisibleChanged;
        public MsoCTPDockPosition DockPosition { get => dock; set { dock = value; Safe.OnUi(host, Layout); } }
        public int Height { get => height; set { height = value; Safe.OnUi(host, Layout); } }
        public int Width { get => width; set { width = value; Safe.OnUi(host, Layout); } }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                Safe.OnUi(host, () => { Layout(); Safe.Raise("VisibleChanged", VisibleChanged, this, EventArgs.Empty); });
            }
        }

        void Layout()
        {
            frame.Dock = Docks[(int)dock];
            if (frame.Dock == DockStyle.Top || frame.Dock == DockStyle.Bottom) frame.Height = height; else frame.Width = width;
            frame.Visible = visible;
        }

        internal void Detach() => Safe.OnUi(host, () => host.Controls.Remove(frame));
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public interface Factory : Microsoft.Office.Tools.Factory
    {
        RibbonFactory GetRibbonFactory();
    }

    public abstract class OutlookAddInBase : AddInBase
    {
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            // Only a HostFactory yields an application; the service provider, cookie and
            // identifier are ignored.
            HostApplication = (factory as HostFactory)?.Application;
        }
    }

    internal class HostFactory : Factory
    {
        internal HostFactory(Interop.Outlook.Application application) { Application = application; }
        internal Interop.Outlook.Application Application { get; }
        internal RibbonFactory RibbonFactory { get; } = new RibbonFactory();
        public RibbonFactory GetRibbonFactory() => RibbonFactory;

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent) =>
            new CustomTaskPaneCollection(Application);
    }
}
