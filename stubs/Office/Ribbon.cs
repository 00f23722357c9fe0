// Stand-in for the VSTO ribbon runtime (Microsoft.Office.Tools.Ribbon): ribbons, tabs, groups, buttons, the factory that builds them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Every ribbon registers in one factory shared by the whole session, and any label,
    /// visibility, launcher or layout change raises that factory's Changed event so the host
    /// redraws the ribbon.
    /// </summary>
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public class RibbonUIEventArgs : EventArgs { }

    public class RibbonControlEventArgs : EventArgs
    {
        internal RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; }
    }

    public enum RibbonControlIdType { Custom = 0, Office = 1 }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
        public string OfficeId { get; set; }
    }

    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();
        internal event Action Changed;
        internal RibbonFactory() { }
        internal void OnChanged() => Changed?.Invoke();
        public RibbonTab CreateRibbonTab() => new RibbonTab { Owner = this };
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup { Owner = this };
        public RibbonButton CreateRibbonButton() => new RibbonButton { Owner = this };
        public RibbonDialogLauncher CreateRibbonDialogLauncher() => new RibbonDialogLauncher { Owner = this };
    }

    public abstract class RibbonBase : Component
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            lock (factory.Ribbons) factory.Ribbons.Add(this);
        }

        public RibbonFactory Factory { get; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public event RibbonUIEventHandler Load;
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) => Factory.OnChanged();
        internal void RaiseLoad() => Safe.Raise("Ribbon Load", Load, this, new RibbonUIEventArgs());

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (Factory.Ribbons) Factory.Ribbons.Remove(this);
                Factory.OnChanged();
            }
            base.Dispose(disposing);
        }
    }

    public class RibbonControl
    {
        string label;
        bool visible = true;
        internal RibbonFactory Owner;
        internal RibbonControl() { }
        public string Name { get; set; }
        public string Label { get => label; set { label = value; Owner?.OnChanged(); } }
        public bool Visible { get => visible; set { visible = value; Owner?.OnChanged(); } }
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) => Owner?.OnChanged();
        public void PerformLayout() => Owner?.OnChanged();
    }

    public class RibbonTab : RibbonControl
    {
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonControl
    {
        RibbonDialogLauncher launcher;
        public RibbonDialogLauncher DialogLauncher { get => launcher; set { launcher = value; Owner?.OnChanged(); } }
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
        public event RibbonControlEventHandler DialogLauncherClick;
        internal void ClickDialogLauncher() => Safe.Raise("DialogLauncherClick", DialogLauncherClick, this, new RibbonControlEventArgs(this));
    }

    public class RibbonButton : RibbonControl
    {
        public RibbonControlSize ControlSize { get; set; }
        public Image Image { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public bool ShowImage { get; set; }
        public event RibbonControlEventHandler Click;
        internal void PerformClick() => Safe.Raise("ribbon button Click", Click, this, new RibbonControlEventArgs(this));
    }

    public class RibbonDialogLauncher : RibbonControl { }

    public abstract class RibbonCollectionBase
    {
        readonly RibbonFactory factory;
        protected RibbonCollectionBase(RibbonFactory factory) { this.factory = factory; }

        protected T GetRibbon<T>() where T : RibbonBase
        {
            lock (factory.Ribbons) return factory.Ribbons.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The window argument is ignored: where VSTO keeps separate ribbon instances for each
        /// Outlook window, every collection here reaches the same single set of ribbons.
        /// </summary>
        protected T GetRibbonContextCollection<T>(object window) where T : RibbonCollectionBase =>
            (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { factory }, null);
    }
}
