// Stand-in for Office core (office.dll: Microsoft.Office.Core) and the VSTO StartupObject attribute.
using System;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoCTPDockPosition { msoCTPDockPositionLeft = 0, msoCTPDockPositionTop = 1, msoCTPDockPositionRight = 2, msoCTPDockPositionBottom = 3, msoCTPDockPositionFloating = 4 }
    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }
    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2 }

    public class LanguageSettings
    {
        internal int LanguageID = 1033;
        public int get_LanguageID(MsoAppLanguageID id) => LanguageID;
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { Index = index; }
        public int Index { get; }
    }
}

namespace Microsoft.Office
{
    // How the host calls into the add-in: handlers' exceptions are swallowed (as Outlook does), UI work goes to the UI thread.
    internal static class Safe
    {
        // Each handler on its own, as each add-in's sink is on its own in Outlook.
        internal static void Raise(string what, Delegate handlers, params object[] args)
        {
            foreach (Delegate handler in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                try { handler.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Console.Error.WriteLine("Outlook: a handler of " + what + " threw " + e.InnerException.GetType().Name + ": " + e.InnerException.Message); }
            }
        }

        internal static void OnUi(Control ui, Action action)
        {
            if (ui == null || !ui.IsHandleCreated) action();
            else if (!ui.IsDisposed) { if (ui.InvokeRequired) ui.BeginInvoke(action); else action(); }
        }

        internal static void Post(Control ui, Action action)
        {
            if (ui != null && ui.IsHandleCreated && !ui.IsDisposed) ui.BeginInvoke(action);
            else System.Threading.ThreadPool.QueueUserWorkItem(_ => action());
        }
    }
}
