// Stand-in for Outlook's program: opens the mailbox, loads the add-in as VSTO does, and drives its windows (also from tests).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace OutlookHost
{
    /// <summary>
    /// One explorer window and one set of ribbon instances serve the whole session, and the add-in
    /// is found by its startup attribute rather than by registration.
    /// </summary>
    public class Host : IDisposable
    {
        readonly Dictionary<Inspector, ReadWindow> reads = new Dictionary<Inspector, ReadWindow>();
        HostFactory factory;
        ExplorerWindow window;
        bool disposed;

        Host() { }

        public Microsoft.Office.Interop.Outlook.Application Application { get; private set; }
        public Form Window => window;
        public object AddIn { get; private set; }
        public IList<MailItem> Mails => SortedMails();

        public static Host Start(string addinDllPath, string mailboxDir)
        {
            addinDllPath = Path.GetFullPath(addinDllPath);
            var addinDir = Path.GetDirectoryName(addinDllPath);
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var path = Path.Combine(addinDir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            var host = new Host { Application = Mailbox.Open(mailboxDir) };
            host.factory = new HostFactory(host.Application);
            host.window = new ExplorerWindow(host, host.factory.RibbonFactory);
            host.window.Show();
            host.Application.UI = host.window;

            try
            {
                var types = Assembly.LoadFrom(addinDllPath).GetTypes();
                var startup = types.Single(t => t.IsDefined(typeof(StartupObjectAttribute), false));
                var addIn = (AddInBase)New(() => Activator.CreateInstance(startup, host.factory, (IServiceProvider)null));
                host.AddIn = addIn;
                addIn.Start();
                // Each ribbon type is created once, after Start, and its Load fires at once even
                // for read-window ribbons; Outlook creates ribbons for each window as it opens.
                foreach (var type in types.Where(t => typeof(RibbonBase).IsAssignableFrom(t) && !t.IsAbstract))
                    New(() => Activator.CreateInstance(type, true));
                foreach (var ribbon in host.Ribbons()) ribbon.RaiseLoad();
                return host;
            }
            catch
            {
                host.Dispose();
                throw;
            }
        }

        static object New(Func<object> create)
        {
            try { return create(); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        internal List<RibbonBase> Ribbons()
        {
            lock (factory.RibbonFactory.Ribbons) return factory.RibbonFactory.Ribbons.ToList();
        }

        IEnumerable<RibbonGroup> Groups() => Ribbons().SelectMany(r => r.Tabs).SelectMany(t => t.Groups);

        internal List<MailItem> SortedMails() => Application.Session.AllMails().OrderByDescending(m => m.ReceivedTime).ToList();

        public MailItem FindMail(string subject) => Mails.FirstOrDefault(m => m.Subject == subject);

        public void Select(params MailItem[] mails)
        {
            window.ShowSelection(mails);
            Application.ActiveExplorer().Select(mails);
        }

        public Inspector Open(MailItem mail)
        {
            var inspector = new Inspector(mail);
            var read = new ReadWindow(this, inspector);
            reads[inspector] = read;
            read.Show();
            Application.Inspectors.Add(inspector);
            return inspector;
        }

        public void Close(Inspector inspector)
        {
            if (!reads.TryGetValue(inspector, out var read)) return;
            reads.Remove(inspector);
            inspector.RaiseClose();
            Application.Inspectors.Remove(inspector);
            read.Close();
            read.Dispose();
        }

        public void ClickRibbonButton(string buttonName)
        {
            var button = Groups().SelectMany(g => g.Items).OfType<RibbonButton>().FirstOrDefault(b => b.Name == buttonName)
                ?? throw new ArgumentException("No ribbon button named " + buttonName);
            if (!button.Visible) throw new InvalidOperationException("The ribbon button " + buttonName + " is hidden.");
            button.PerformClick();
        }

        public void ClickDialogLauncher(string groupName)
        {
            var group = Groups().FirstOrDefault(g => g.Name == groupName) ?? throw new ArgumentException("No ribbon group named " + groupName);
            if (group.DialogLauncher == null) throw new InvalidOperationException("The ribbon group " + groupName + " has no dialog launcher.");
            group.ClickDialogLauncher();
        }

        public bool RunUntil(Func<bool> condition, int timeoutMs)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                System.Windows.Forms.Application.DoEvents();
                if (condition()) return true;
                if (clock.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(10);
            }
        }

        public IList<MailItem> FolderMails(string storeName, string folderName)
        {
            var folder = Application.Session.FindFolder("\\\\" + storeName + "\\" + folderName);
            return folder == null ? new List<MailItem>() : folder.Items.Snapshot();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            foreach (var inspector in reads.Keys.ToList()) Close(inspector);
            // Shutdown is raised on every close here, while Outlook by default does not raise it
            // when it exits.
            try { (AddIn as AddInBase)?.Stop(); }
            catch (Exception e) { Console.Error.WriteLine("Outlook: the add-in's shutdown threw: " + e); }
            if (!window.IsDisposed) window.Close();
            window.Dispose();
            foreach (var ribbon in Ribbons()) ribbon.Dispose();
        }
    }
}
