// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): application, windows, accounts, stores, folders, searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }
    public enum OlAttachmentType { olByValue = 1, olEmbeddeditem = 5 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum OlDefaultFolders { olFolderSentMail = 5, olFolderInbox = 6 }

    public delegate void ApplicationEvents_11_AdvancedSearchCompleteEventHandler(Search SearchObject);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_10_CloseEventHandler();

    public class Application
    {
        readonly Explorer explorer;
        internal Control UI;

        internal Application(NameSpace session)
        {
            Session = session;
            explorer = new Explorer();
        }

        public Inspectors Inspectors { get; } = new Inspectors();
        public NameSpace Session { get; }
        public Core.LanguageSettings LanguageSettings { get; } = new Core.LanguageSettings();
        public event ApplicationEvents_11_AdvancedSearchCompleteEventHandler AdvancedSearchComplete;

        public Explorer ActiveExplorer() => explorer;
        public Inspector ActiveInspector() => Inspectors.Active;
        /// <summary>
        /// ItemType is ignored and a MailItem is always returned, unlike Outlook, which creates the
        /// item type asked for.
        /// </summary>
        public object CreateItem(OlItemType ItemType) => new MailItem(Session);

        public Search AdvancedSearch(string Scope, object Filter, object SearchSubFolders, object Tag)
        {
            var match = Dasl.Parse(Filter as string ?? "");
            var folders = new List<Folder>();
            var paths = Regex.Matches(Scope ?? "", "'((?:[^']|'')*)'").Cast<Match>().Select(m => m.Groups[1].Value.Replace("''", "'")).ToList();
            if (paths.Count == 0)
                paths = (Scope ?? "").Split(',').Select(p => p.Trim()).Where(p => p != "").ToList();
            foreach (var path in paths)
            {
                var folder = Session.FindFolder(path) ?? throw new COMException("The operation failed: no folder " + path + " in the search scope.");
                folders.AddRange(SearchSubFolders is bool sub && sub ? folder.WithSubfolders() : new[] { folder });
            }
            var search = new Search { Scope = Scope, Filter = Filter as string, Tag = Tag as string ?? Convert.ToString(Tag) };
            // Results are complete before AdvancedSearch returns, while in Outlook the search runs
            // in the background and Results are only complete once AdvancedSearchComplete fires.
            search.Results.List.AddRange(folders.Distinct().SelectMany(f => f.Items.Snapshot()).Where(match));
            Safe.Post(UI, () => Safe.Raise("AdvancedSearchComplete", AdvancedSearchComplete, search));
            return search;
        }
    }

    public class Explorer
    {
        internal Control Window;
        public Selection Selection { get; private set; } = new Selection();
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        internal void Select(IEnumerable<MailItem> mails)
        {
            var selection = new Selection();
            selection.List.AddRange(mails);
            Selection = selection;
            Safe.Raise("SelectionChange", SelectionChange);
        }
    }

    public class Inspectors
    {
        readonly List<Inspector> open = new List<Inspector>();
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;
        public int Count { get { lock (open) return open.Count; } }
        internal Inspector Active { get { lock (open) return open.LastOrDefault(); } }

        internal void Add(Inspector inspector)
        {
            lock (open) open.Add(inspector);
            Safe.Raise("NewInspector", NewInspector, inspector);
        }

        internal void Remove(Inspector inspector) { lock (open) open.Remove(inspector); }

        internal void Activate(Inspector inspector)
        {
            lock (open)
                if (open.Remove(inspector)) open.Add(inspector);
        }
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public class Inspector : InspectorEvents_10_Event
    {
        InspectorEvents_10_CloseEventHandler close;
        internal Control Window;
        internal Inspector(object item) { CurrentItem = item; }
        public object CurrentItem { get; }
        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close { add { close += value; } remove { close -= value; } }
        internal void RaiseClose() => Safe.Raise("Inspector.Close", close);
    }

    // Outlook's collections: 1-based indexer, Count, non-generic enumeration (over a copy, as other threads may change them).
    public abstract class OutlookList<T> : IEnumerable
    {
        internal readonly List<T> List = new List<T>();
        public int Count { get { lock (List) return List.Count; } }
        /// <summary>
        /// Only numeric indexes work, so a name such as "Inbox" fails in Convert.ToInt32, and an
        /// index out of range throws ArgumentOutOfRangeException; Outlook collections such as
        /// Folders also accept a name and report a bad index with a COMException.
        /// </summary>
        public T this[object index] { get { lock (List) return List[Convert.ToInt32(index) - 1]; } }
        public IEnumerator GetEnumerator() => Snapshot().GetEnumerator();
        internal List<T> Snapshot() { lock (List) return List.ToList(); }
    }

    public class Selection : OutlookList<MailItem> { }
    public class Accounts : OutlookList<Account> { }
    public class Stores : OutlookList<Store> { }
    public class Folders : OutlookList<Folder> { }
    public class Items : OutlookList<MailItem> { }
    public class Results : OutlookList<MailItem> { }

    public class Search
    {
        public Results Results { get; } = new Results();
        public string Tag { get; internal set; }
        public string Filter { get; internal set; }
        public string Scope { get; internal set; }
    }

    public class NameSpace
    {
        internal event Action Changed;
        public Accounts Accounts { get; } = new Accounts();
        public Stores Stores { get; } = new Stores();
        public object MAPIOBJECT { get; } = new object();

        /// <summary>
        /// EntryIDStore is ignored in this stub; all stores are searched for the EntryID.
        /// </summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null) =>
            AllMails().FirstOrDefault(m => m.EntryID == EntryIDItem) ?? throw new COMException("The attempted operation failed. An object could not be found.");

        internal IEnumerable<Folder> AllFolders() => Stores.Snapshot().SelectMany(s => s.GetRootFolder().WithSubfolders());
        internal List<MailItem> AllMails() => AllFolders().SelectMany(f => f.Items.Snapshot()).ToList();
        internal Folder FindFolder(string path) => AllFolders().FirstOrDefault(f => string.Equals(f.FolderPath, path.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase));
        internal void OnChanged() => Changed?.Invoke();
    }

    public class Account
    {
        internal Account(string smtpAddress, Store store)
        {
            SmtpAddress = smtpAddress;
            UserName = smtpAddress.Substring(0, smtpAddress.IndexOf('@'));
            DisplayName = smtpAddress;
            DeliveryStore = store;
        }

        public string SmtpAddress { get; }
        public string UserName { get; }
        public string DisplayName { get; }
        public Store DeliveryStore { get; }
    }

    public class Store
    {
        readonly Folder root;

        internal Store(NameSpace session, string name)
        {
            Session = session;
            DisplayName = name;
            StoreID = Mailbox.Id("store:" + name);
            root = new Folder(this, null, name);
        }

        internal NameSpace Session { get; }
        public string DisplayName { get; }
        public string StoreID { get; }
        public Folder GetRootFolder() => root;
        /// <summary>
        /// Every folder type other than the Inbox maps to "Sent Items", and a missing folder is
        /// created on demand, unlike Outlook, which gives each default folder type its own folder.
        /// </summary>
        public Folder GetDefaultFolder(OlDefaultFolders FolderType) => root.Child(FolderType == OlDefaultFolders.olFolderInbox ? "Inbox" : "Sent Items");
    }

    public class Folder
    {
        internal Folder(Store store, Folder parent, string name)
        {
            Store = store;
            Name = name;
            FolderPath = parent == null ? "\\\\" + name : parent.FolderPath + "\\" + name;
            EntryID = Mailbox.Id("folder:" + FolderPath);
        }

        public string Name { get; }
        public string FolderPath { get; }
        public string EntryID { get; }
        public string StoreID => Store.StoreID;
        public Store Store { get; }
        public Folders Folders { get; } = new Folders();
        public Items Items { get; } = new Items();

        internal Folder Child(string name)
        {
            lock (Folders.List)
            {
                var folder = Folders.List.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                if (folder == null) Folders.List.Add(folder = new Folder(Store, this, name));
                return folder;
            }
        }

        internal IEnumerable<Folder> WithSubfolders() => new[] { this }.Concat(Folders.Snapshot().SelectMany(f => f.WithSubfolders()));

        internal void Add(MailItem mail)
        {
            lock (Items.List) Items.List.Add(mail);
            mail.Folder = this;
            Store.Session.OnChanged();
        }

        internal void Remove(MailItem mail)
        {
            lock (Items.List) Items.List.Remove(mail);
            mail.Folder = null;
            Store.Session.OnChanged();
        }
    }
}
