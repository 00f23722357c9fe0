// Stand-in for the Outlook profile's mail stores: loads a copy of a mailbox folder of JSON files into memory.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class Mailbox
    {
        internal static Application Open(string dir)
        {
            dir = Path.GetFullPath(dir);
            if (!Directory.Exists(dir)) throw new DirectoryNotFoundException("No mailbox folder " + dir);
            var session = new NameSpace();
            foreach (var storeDir in Directory.GetDirectories(dir).OrderBy(d => d, StringComparer.Ordinal))
            {
                var store = new Store(session, Path.GetFileName(storeDir));
                session.Stores.List.Add(store);
                // Accounts come here only from store folder names that contain "@", while Outlook
                // takes them from the accounts set up in the profile.
                if (store.DisplayName.Contains("@")) session.Accounts.List.Add(new Account(store.DisplayName, store));
                Load(store.GetRootFolder(), storeDir, dir.Length + 1, session);
            }
            return new Application(session);
        }

        static void Load(Folder folder, string path, int rootLength, NameSpace session)
        {
            foreach (var sub in Directory.GetDirectories(path).OrderBy(d => d, StringComparer.Ordinal))
                Load(folder.Child(Path.GetFileName(sub)), sub, rootLength, session);
            foreach (var file in Directory.GetFiles(path, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                var mail = Read(JObject.Parse(File.ReadAllText(file)), session);
                // EntryID here is the MD5 hex of the mail file's path under the mailbox folder, so
                // it repeats across runs over the same folder; in Outlook the store assigns it.
                mail.EntryID = Id(file.Substring(rootLength).Replace('\\', '/'));
                mail.Folder = folder;
                folder.Items.List.Add(mail);
            }
        }

        static MailItem Read(JObject j, NameSpace session)
        {
            var mail = new MailItem(session)
            {
                Subject = (string)j["subject"] ?? "",
                SenderName = (string)j["senderName"] ?? "",
                SenderEmailAddress = (string)j["senderEmail"] ?? "",
                Headers = (string)j["headers"] ?? "",
                Sent = true,
                ReceivedTime = j["receivedTime"] != null ? (DateTime)j["receivedTime"]
                    : DateTime.Now.AddDays(-((double?)j["receivedDaysAgo"] ?? 0)),
            };
            if (j["htmlBody"] != null) mail.HTMLBody = (string)j["htmlBody"];
            else mail.Body = (string)j["body"] ?? "";
            AddRecipients(mail.Recipients, j["to"], OlMailRecipientType.olTo);
            AddRecipients(mail.Recipients, j["cc"], OlMailRecipientType.olCC);
            AddRecipients(mail.ReplyRecipients, j["replyTo"], OlMailRecipientType.olTo);
            foreach (var a in j["attachments"] ?? new JArray())
                mail.Attachments.List.Add(new Attachment((string)a["fileName"] ?? "", Encoding.UTF8.GetBytes((string)a["content"] ?? "")));
            return mail;
        }

        static void AddRecipients(Recipients recipients, JToken list, OlMailRecipientType type)
        {
            foreach (var r in list ?? new JArray())
            {
                var email = (string)r["email"] ?? "";
                var name = (string)r["name"];
                recipients.List.Add(new Recipient { Name = string.IsNullOrEmpty(name) ? email : name, Address = email, Type = (int)type });
            }
        }

        internal static string Id(string key)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(key)).Select(b => b.ToString("X2")));
        }
    }
}
