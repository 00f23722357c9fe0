/*
 * Builds, in one constructor, the analysis record of an Outlook MailItem that is sent to the web
 * service. It collects the addresses of the sender, the recipients and the reply list, and takes
 * the sender's IP and the SPF/DKIM/DMARC results from the raw header text. It also gathers links
 * and linked pictures from the HTML, or URLs matched in plain text, plus the links and listed
 * commands found in each attachment. The word and command lists come from AddInSettings.Settings
 * and the safe senders from OutlookAPIFunctions.SafeSenders, so both should be loaded before a
 * mail is analyzed. The constructor also calls the service once per domain, so building a record
 * makes network calls, and a failure there leaves the constructor.
 */
using HtmlAgilityPack;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn_VSTO.Helpers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace OutlookAddIn_VSTO.Models
{
    /// <summary>
    /// What the add-in extracts from one mail: addresses, links, pictures, domains with their
    /// categories, attachments, suspicious words and the authentication results of its headers.
    /// </summary>
    public class EmailProperties
    {
        private static readonly Regex urlRegex = new Regex(@"\b(https?|ftp|file)://[-A-Z0-9+&@#/%?=~_|!:,.;]*[-A-Z0-9+&@#/%=~_|]", RegexOptions.IgnoreCase);

        public string _user { get; set; } = "";
        public string subject { get; set; } = "";
        public string date { get; set; } = "";
        public SenderType sender { get; set; } = new SenderType();
        public EmailAddressType from { get; set; } = new EmailAddressType();
        public List<EmailAddressType> to { get; set; } = new List<EmailAddressType>();
        public List<EmailAddressType> cc { get; set; } = new List<EmailAddressType>();
        public List<EmailAddressType> reply_to { get; set; } = new List<EmailAddressType>();
        public List<LinkType> links { get; set; } = new List<LinkType>();
        public List<PictureType> pictures { get; set; } = new List<PictureType>();
        public List<DomainType> domains { get; set; } = new List<DomainType>();
        public List<AttachmentType> attachments { get; set; } = new List<AttachmentType>();
        public List<string> suspicious_words { get; set; } = new List<string>();
        public string content_type { get; set; } = "";
        public bool spf { get; set; }
        public bool dkim { get; set; }
        public bool dmarc { get; set; }
        /// <summary>
        /// Set at the end of the constructor, from the safe-sender list as it stands at that
        /// moment.
        /// </summary>
        public bool isSenderSafe { get; set; }
        /// <summary>
        /// The constructor does not set tags, so it stays null unless assigned later.
        /// </summary>
        public MailTags tags { get; set; }

        public EmailProperties(MailItem mailItem)
        {
            AVLog.Log(LogSource.EmailProperties, "EmailProperties -> Extracting properties of: " + mailItem.Subject);

            _user = Globals.ThisAddIn.CurrentEmailAccount ?? "";
            subject = mailItem.Subject ?? "";
            // The time is converted to UTC before formatting, so the literal Z suffix is true.
            date = mailItem.ReceivedTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            // SenderName is copied as it is and may be null, while the email falls back to ''. Of
            // these two records, only sender later gets ip.
            sender = new SenderType { name = mailItem.SenderName, email = mailItem.SenderEmailAddress ?? "" };
            from = new EmailAddressType { name = mailItem.SenderName, email = mailItem.SenderEmailAddress ?? "" };
            foreach (Recipient recipient in mailItem.Recipients)
            {
                var address = new EmailAddressType { name = recipient.Name, email = recipient.Address ?? "" };
                // Recipient.Type is an int, hence the casts. BCC and any other recipient types go
                // to neither list.
                if (recipient.Type == (int)OlMailRecipientType.olCC)
                    cc.Add(address);
                else if (recipient.Type == (int)OlMailRecipientType.olTo)
                    to.Add(address);
            }
            foreach (Recipient recipient in mailItem.ReplyRecipients)
                reply_to.Add(new EmailAddressType { name = recipient.Name, email = recipient.Address ?? "" });

            // This header text is what the searches below run on. Anything that is not a string
            // becomes '', which leaves ip empty and all three checks false.
            string headers = mailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x007D001F") as string ?? "";
            Match received = Regex.Match(headers, @"^Received:[^\[]*\[(\d{1,3}(?:\.\d{1,3}){3})\]", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            sender.ip = received.Success ? received.Groups[1].Value : "";
            // Only the first Authentication-Results header is read, together with its folded lines
            // that begin with a space or tab. With no such header, Value is '', so spf, dkim and
            // dmarc all stay false.
            Match authentication = Regex.Match(headers, @"^Authentication-Results:.*(?:\r?\n[ \t].*)*", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // The \b on both sides makes 'spf=pass' count but not 'spf=passed'.
            spf = Regex.IsMatch(authentication.Value, @"\bspf=pass\b", RegexOptions.IgnoreCase);
            dkim = Regex.IsMatch(authentication.Value, @"\bdkim=pass\b", RegexOptions.IgnoreCase);
            dmarc = Regex.IsMatch(authentication.Value, @"\bdmarc=pass\b", RegexOptions.IgnoreCase);

            // Every format other than HTML, RTF included, is treated as text and searched through
            // Body.
            content_type = mailItem.BodyFormat == OlBodyFormat.olFormatHTML ? "html" : "text";
            string bodyText = mailItem.Body ?? "";
            if (content_type == "html")
            {
                var html = new HtmlDocument();
                html.LoadHtml(mailItem.HTMLBody ?? "");
                // Only anchors with a non-empty href count. The name is the visible text with
                // entities decoded, so it can be compared with the href.
                foreach (HtmlNode anchor in html.DocumentNode.Descendants("a").Where(a => a.GetAttributeValue("href", "") != ""))
                    links.Add(new LinkType { name = HtmlEntity.DeEntitize(anchor.InnerText).Trim(), href = anchor.GetAttributeValue("href", "").Trim() });
                // Every img is recorded. Its links are the hrefs of the anchors around it, nearest
                // first, so a picture outside any link gets an empty list.
                foreach (HtmlNode image in html.DocumentNode.Descendants("img"))
                    pictures.Add(new PictureType { links = image.Ancestors("a").Select(a => a.GetAttributeValue("href", "").Trim()).Where(h => h != "").ToList() });
                // From here on, suspicious words are searched in the visible text of the HTML, not
                // in Body.
                bodyText = HtmlEntity.DeEntitize(html.DocumentNode.InnerText);
            }
            else
            {
                // Plain text has no link text, so name stays ''.
                foreach (Match url in urlRegex.Matches(bodyText))
                    links.Add(new LinkType { name = "", href = url.Value });
            }

            foreach (Attachment attachment in mailItem.Attachments)
            {
                // A fresh GUID name in the temp folder keeps apart attachments that share a file
                // name.
                string path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
                string content = "";
                try
                {
                    attachment.SaveAsFile(path);
                    // The file is read as text whatever its type, so ASCII text inside binary
                    // files still matches the URL pattern and the command list.
                    content = File.ReadAllText(path);
                }
                finally
                {
                    // This runs even when saving or reading fails. That exception then leaves the
                    // constructor, and no record is built.
                    File.Delete(path);
                }
                attachments.Add(new AttachmentType
                {
                    name = attachment.FileName,
                    links = urlRegex.Matches(content).Cast<Match>().Select(m => m.Value).Distinct().ToList(),
                    commands = AddInSettings.Settings.suspicious_commands.Where(c => content.IndexOf(c, System.StringComparison.OrdinalIgnoreCase) >= 0).ToList()
                });
            }

            // A plain substring search that ignores case, so a listed 'pay' also counts for
            // 'Payment'.
            suspicious_words = AddInSettings.Settings.suspicious_words.Where(w => bodyText.IndexOf(w, System.StringComparison.OrdinalIgnoreCase) >= 0).ToList();

            // The sender's domain comes first, then each other domain of the links and pictures once.
            string senderDomain = sender.email.Contains("@") ? sender.email.Split('@')[1].ToLower() : "";
            // An address without '@' adds no sender domain.
            if (senderDomain != "")
                domains.Add(new DomainType { domain = senderDomain, isSenderDomain = true });
            // Hosts already listed are skipped, so an entry keeps the flags of the first place its
            // host was seen. The sender's domain, added first, is never listed again as a link
            // domain.
            AddDomains(links.Select(l => l.href), false);
            AddDomains(pictures.SelectMany(p => p.links), true);
            // Makes one service call per domain, in order, once the list is complete.
            foreach (DomainType domain in domains)
                domain.category = OutlookAPIFunctions.GetDomainCategory(domain.domain);

            // An exact match against the lower-cased list. While SafeSenders is still empty, every
            // sender counts as not safe.
            isSenderSafe = OutlookAPIFunctions.SafeSenders.Contains(sender.email.ToLower());
            AVLog.Log(LogSource.EmailProperties, "EmailProperties -> " + links.Count + " links, " + domains.Count + " domains, " + attachments.Count + " attachments.");
        }

        /// <summary>
        /// Skips hrefs that are not absolute URIs and those without a host, such as local file
        /// URIs. Hosts are both compared and stored in lower case.
        /// </summary>
        private void AddDomains(IEnumerable<string> hrefs, bool isPictureDomain)
        {
            foreach (string href in hrefs)
            {
                if (System.Uri.TryCreate(href, System.UriKind.Absolute, out System.Uri uri) && uri.Host != "" && !domains.Any(d => d.domain == uri.Host.ToLower()))
                    domains.Add(new DomainType { domain = uri.Host.ToLower(), isPictureDomain = isPictureDomain });
            }
        }
    }

    public class EmailAddressType
    {
        public string name { get; set; } = "";
        public string email { get; set; } = "";
    }

    public class SenderType : EmailAddressType
    {
        public string ip { get; set; } = "";
        /// <summary>
        /// The constructor above does not set this, so it stays 0 there.
        /// </summary>
        public int seen_count_in_time_period { get; set; }
    }

    public class LinkType
    {
        public string name { get; set; } = "";
        public string href { get; set; } = "";
    }

    public class PictureType
    {
        public List<string> links { get; set; } = new List<string>();
    }

    public class DomainType
    {
        public string domain { get; set; } = "";
        /// <summary>
        /// Starts as '' and is filled from the service's answer once the domain list is complete.
        /// </summary>
        public string category { get; set; } = "";
        public bool isPictureDomain { get; set; }
        public bool isSenderDomain { get; set; }
    }

    public class AttachmentType
    {
        public string name { get; set; } = "";
        public List<string> links { get; set; } = new List<string>();
        public List<string> commands { get; set; } = new List<string>();
    }
}
