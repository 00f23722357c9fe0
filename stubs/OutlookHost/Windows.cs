// Stand-in for Outlook's windows: the explorer (ribbon, mail list, task panes) and the read window (Inspector).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;

namespace OutlookHost
{
    /// <summary>
    /// The explorer lists the mails of every folder at once, with an In Folder column, where
    /// Outlook shows only the current folder.
    /// </summary>
    class ExplorerWindow : Form
    {
        readonly Host host;
        readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        bool filling, pending;

        internal ExplorerWindow(Host host, RibbonFactory ribbons)
        {
            this.host = host;
            Text = "Inbox - Outlook";
            Size = new Size(1200, 760);
            list.Columns.Add("From", 200);
            list.Columns.Add("Subject", 380);
            list.Columns.Add("Received", 140);
            list.Columns.Add("In Folder", 240);
            var content = new Panel { Dock = DockStyle.Fill };
            content.Controls.Add(list);
            Controls.Add(content);
            Controls.Add(new RibbonStrip(host, ribbons, r => string.IsNullOrEmpty(r.RibbonType) || r.RibbonType.Contains("Explorer")));
            host.Application.ActiveExplorer().Window = content;
            list.SelectedIndexChanged += (s, e) =>
            {
                if (filling || pending) return;
                pending = true;
                BeginInvoke((Action)(() =>
                {
                    pending = false;
                    var explorer = host.Application.ActiveExplorer();
                    var mails = list.SelectedItems.Cast<ListViewItem>().Select(i => (MailItem)i.Tag).ToList();
                    if (!mails.SequenceEqual(explorer.Selection.Cast<MailItem>())) explorer.Select(mails);
                }));
            };
            list.ItemActivate += (s, e) =>
            {
                if (list.SelectedItems.Count > 0) host.Open((MailItem)list.SelectedItems[0].Tag);
            };
            host.Application.Session.Changed += StoreChanged;
            FormClosed += (s, e) => host.Application.Session.Changed -= StoreChanged;
            Fill();
        }

        // A mail was filed or deleted: Outlook updates the list and the selection later, from its message loop.
        void StoreChanged()
        {
            if (IsHandleCreated && !IsDisposed) BeginInvoke((Action)(() =>
            {
                if (IsDisposed) return;
                Fill();
                var explorer = host.Application.ActiveExplorer();
                var selected = explorer.Selection.Cast<MailItem>().ToList();
                if (selected.Any(m => m.Parent == null)) explorer.Select(selected.Where(m => m.Parent != null).ToList());
            }));
        }

        void Fill()
        {
            var selected = new HashSet<MailItem>(host.Application.ActiveExplorer().Selection.Cast<MailItem>());
            filling = true;
            list.BeginUpdate();
            list.Items.Clear();
            foreach (var m in host.SortedMails())
                list.Items.Add(new ListViewItem(new[] { m.SenderName, m.Subject, m.ReceivedTime.ToString("yyyy-MM-dd HH:mm"), ((Folder)m.Parent).FolderPath })
                    { Tag = m, Selected = selected.Contains(m) });
            list.EndUpdate();
            filling = false;
        }

        internal void ShowSelection(ICollection<MailItem> mails)
        {
            filling = true;
            foreach (ListViewItem item in list.Items) item.Selected = mails.Contains((MailItem)item.Tag);
            filling = false;
        }
    }

    /// <summary>
    /// The read window has no ribbon, so ribbons meant for read windows are never drawn, and the
    /// message shows as plain text.
    /// </summary>
    class ReadWindow : Form
    {
        internal ReadWindow(Host host, Inspector inspector)
        {
            var mail = (MailItem)inspector.CurrentItem;
            Text = mail.Subject + " - Message";
            Size = new Size(1000, 640);
            var text = new Label { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(8) };
            text.Text = ("From: " + mail.SenderName + " <" + mail.SenderEmailAddress + ">\nTo: " + mail.To + "\nSubject: " + mail.Subject +
                "\nReceived: " + mail.ReceivedTime.ToString("yyyy-MM-dd HH:mm") + "\n\n" + mail.Body).Replace("\r\n", "\n").Replace("\n", "\r\n");
            var content = new Panel { Dock = DockStyle.Fill };
            content.Controls.Add(text);
            Controls.Add(content);
            inspector.Window = content;
            Activated += (s, e) => host.Application.Inspectors.Activate(inspector);
            FormClosed += (s, e) => host.Close(inspector);
        }
    }

    // The ribbon as Outlook draws it: each group's visible buttons, its label and its dialog launcher, rebuilt after any change.
    class RibbonStrip : FlowLayoutPanel
    {
        readonly Host host;
        readonly RibbonFactory ribbons;
        readonly Func<RibbonBase, bool> shown;
        bool pending;

        internal RibbonStrip(Host host, RibbonFactory ribbons, Func<RibbonBase, bool> shown)
        {
            this.host = host;
            this.ribbons = ribbons;
            this.shown = shown;
            Dock = DockStyle.Top;
            Height = 100;
            BackColor = Color.WhiteSmoke;
            ribbons.Changed += Changed;
            Disposed += (s, e) => ribbons.Changed -= Changed;
            HandleCreated += (s, e) => Build();
        }

        void Changed()
        {
            if (pending || IsDisposed) return;
            if (!IsHandleCreated) { Build(); return; }
            pending = true;
            BeginInvoke((Action)Build);
        }

        void Build()
        {
            pending = false;
            if (IsDisposed) return;
            SuspendLayout();
            foreach (var old in Controls.Cast<Control>().ToList()) old.Dispose();
            foreach (var group in host.Ribbons().Where(shown).SelectMany(r => r.Tabs).SelectMany(t => t.Groups).Where(g => g.Visible))
            {
                var buttons = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
                foreach (var b in group.Items.OfType<RibbonButton>().Where(b => b.Visible))
                {
                    var button = new Button { Text = b.Label, AutoSize = true, Height = 44, Tag = b.Name };
                    button.Click += (s, e) => host.ClickRibbonButton((string)button.Tag);
                    buttons.Controls.Add(button);
                }
                var footer = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
                footer.Controls.Add(new Label { Text = group.Label, AutoSize = true, Margin = new Padding(3, 6, 3, 0) });
                if (group.DialogLauncher != null)
                {
                    var launcher = new Button { Text = "⌄", Width = 24, Height = 22, Tag = group.Name };
                    launcher.Click += (s, e) => host.ClickDialogLauncher((string)launcher.Tag);
                    footer.Controls.Add(launcher);
                }
                var box = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BorderStyle = BorderStyle.FixedSingle };
                box.Controls.Add(buttons);
                box.Controls.Add(footer);
                Controls.Add(box);
            }
            Visible = Controls.Count > 0;
            ResumeLayout();
        }
    }
}
