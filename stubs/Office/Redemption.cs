// Stand-in for Redemption (RDO), the extended-MAPI library the add-in reads and deletes mails through.
using System;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    /// <summary>
    /// Only mail items convert here; real Redemption also returns RDO objects for folders and other
    /// Outlook items.
    /// </summary>
    public class RDOSession
    {
        public object MAPIOBJECT { get; set; }

        public RDOMail GetRDOObjectFromOutlookObject(object OutlookObject) =>
            OutlookObject is MailItem mail ? new RDOMail(mail) : throw new ArgumentException("GetRDOObjectFromOutlookObject: not a supported Outlook object.");
    }

    public class RDOMail
    {
        readonly MailItem mail;
        internal RDOMail(MailItem mail) { this.mail = mail; }
        public string Subject => mail.Subject;
        public DateTime ReceivedTime => mail.ReceivedTime;
        public RDOAddressEntry Sender => mail.Sender == null ? null : new RDOAddressEntry { Name = mail.SenderName, SMTPAddress = mail.SenderEmailAddress };
        public string SenderEmailAddress => mail.SenderEmailAddress;
        public string EntryID => mail.EntryID;
        public void Delete() => mail.Delete();
    }

    public class RDOAddressEntry
    {
        public string Name { get; internal set; }
        public string SMTPAddress { get; internal set; }
    }
}
