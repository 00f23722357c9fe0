// Stand-in for Outlook's MailItem and what hangs off it (recipients, attachments, property accessor).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class MailItem
    {
        readonly NameSpace session;
        string html, body;
        internal string Headers = "";
        internal Folder Folder;

        internal MailItem(NameSpace session)
        {
            this.session = session;
            PropertyAccessor = new PropertyAccessor(this);
        }

        public string EntryID { get; internal set; } = "";
        public string Subject { get; set; } = "";
        public string SenderName { get; internal set; } = "";
        public string SenderEmailAddress { get; internal set; } = "";
        public AddressEntry Sender => SenderEmailAddress == "" ? null : new AddressEntry { Name = SenderName, Address = SenderEmailAddress };
        public string To { get => Line(OlMailRecipientType.olTo); set => SetLine(OlMailRecipientType.olTo, value); }
        public string CC { get => Line(OlMailRecipientType.olCC); set => SetLine(OlMailRecipientType.olCC, value); }
        public Recipients Recipients { get; } = new Recipients();
        public Recipients ReplyRecipients { get; } = new Recipients();
        public OlBodyFormat BodyFormat { get; internal set; } = OlBodyFormat.olFormatPlain;
        public Attachments Attachments { get; } = new Attachments();
        public PropertyAccessor PropertyAccessor { get; }
        public DateTime ReceivedTime { get; internal set; }
        public bool Sent { get; internal set; }
        public bool UnRead { get; set; }
        public object Parent => Folder;

        public string HTMLBody
        {
            get => html ?? "";
            set { html = value; body = HtmlText(value); BodyFormat = OlBodyFormat.olFormatHTML; }
        }

        public string Body
        {
            get => body ?? "";
            set { body = value; html = null; BodyFormat = OlBodyFormat.olFormatPlain; }
        }

        public void Delete() => Folder?.Remove(this);

        public void Send()
        {
            if (Sent) throw new COMException("The item has been moved or deleted.");
            if (Recipients.Count == 0) throw new COMException("Outlook does not recognize one or more names.");
            // The mail is always sent from the first account in Accounts, and nothing is
            // transmitted; Outlook instead uses SendUsingAccount or the profile's default account,
            // a property this stub lacks.
            var account = session.Accounts.Count > 0 ? session.Accounts[1] : throw new COMException("No account to send from.");
            SenderName = account.DisplayName;
            SenderEmailAddress = account.SmtpAddress;
            ReceivedTime = DateTime.Now;
            EntryID = Mailbox.Id(Guid.NewGuid().ToString());
            Sent = true;
            account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Add(this);
        }

        string Line(OlMailRecipientType type) => string.Join("; ", Recipients.Snapshot().Where(r => r.Type == (int)type).Select(r => r.Name));

        /// <summary>
        /// Names in the line are never resolved against an address book as Outlook does; each one
        /// becomes a recipient whose Address is the text as typed.
        /// </summary>
        void SetLine(OlMailRecipientType type, string line)
        {
            lock (Recipients.List)
            {
                Recipients.List.RemoveAll(r => r.Type == (int)type);
                foreach (var name in (line ?? "").Split(';').Select(s => s.Trim()).Where(s => s != ""))
                    Recipients.List.Add(new Recipient { Name = name, Address = name, Type = (int)type });
            }
        }

        internal string AsText() => "From: " + SenderName + " <" + SenderEmailAddress + ">\r\nTo: " + To + "\r\nSubject: " + Subject + "\r\n\r\n" + Body;

        internal static string HtmlText(string html)
        {
            var s = Regex.Replace(html ?? "", @"<(script|style|head)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            s = Regex.Replace(s, @"<br\s*/?>|</(p|div|tr|li|h\d|table)\s*>", "\n", RegexOptions.IgnoreCase);
            s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
            return string.Join("\r\n", s.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l != ""));
        }
    }

    public class Recipient
    {
        public string Name { get; internal set; }
        public string Address { get; internal set; }
        public int Type { get; set; }
    }

    public class Recipients : OutlookList<Recipient>
    {
        public Recipient Add(string Name)
        {
            var recipient = new Recipient { Name = Name, Address = Name, Type = (int)OlMailRecipientType.olTo };
            lock (List) List.Add(recipient);
            return recipient;
        }
    }

    public class AddressEntry
    {
        public string Name { get; internal set; }
        public string Address { get; internal set; }
    }

    public class Attachments : OutlookList<Attachment>
    {
        /// <summary>
        /// Type and Position are ignored in this stub. A MailItem source becomes a plain-text
        /// snapshot named after its subject plus ".msg", not an embedded Outlook item as in
        /// Outlook.
        /// </summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            Attachment attachment;
            if (Source is MailItem mail)
                attachment = new Attachment(mail.Subject + ".msg", Encoding.UTF8.GetBytes(mail.AsText()));
            else if (Source is string path)
                attachment = new Attachment(Path.GetFileName(path), File.ReadAllBytes(path));
            else
                throw new ArgumentException("Attachments.Add: Source must be a file path or an Outlook item.");
            if (DisplayName is string name) attachment.DisplayName = name;
            lock (List) List.Add(attachment);
            return attachment;
        }
    }

    public class Attachment
    {
        internal readonly byte[] Content;

        internal Attachment(string fileName, byte[] content)
        {
            FileName = DisplayName = fileName;
            Content = content;
        }

        public string FileName { get; }
        public string DisplayName { get; internal set; }
        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
        internal string Text => Encoding.UTF8.GetString(Content);
    }

    public class PropertyAccessor
    {
        readonly MailItem mail;
        internal PropertyAccessor(MailItem mail) { this.mail = mail; }

        /// <summary>
        /// Only these two schema names are answered, and every other one throws a COMException,
        /// whereas Outlook's PropertyAccessor reads any MAPI property the item has.
        /// </summary>
        public object GetProperty(string SchemaName)
        {
            switch ((SchemaName ?? "").ToLowerInvariant())
            {
                case "http://schemas.microsoft.com/mapi/proptag/0x007d001f": return mail.Headers;
                case "http://schemas.microsoft.com/mapi/proptag/0x5d01001f": return mail.SenderEmailAddress;
                default: throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            }
        }
    }
}
