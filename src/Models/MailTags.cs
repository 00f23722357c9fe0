/*
 * Turns the properties gathered from one email into a flat set of warning tags, all computed in
 * the constructor in a single pass. Boolean tags start as true or false and flip when evidence is
 * found. List tags hold indexes into the matching EmailProperties collections (links, pictures,
 * attachments, domains), or the matched strings themselves. Several checks read lists from
 * AddInSettings.Settings, so those settings must be loaded before a MailTags is built. An
 * exception anywhere in the constructor is logged and swallowed, which leaves every later tag at
 * its initial value.
 */
using OutlookAddIn_VSTO.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OutlookAddIn_VSTO.Models
{
    public class MailTags
    {
        /// <summary>
        /// Each block reads EmailProperties and sets one tag. The blocks don't depend on each
        /// other, but they share one try, so a throw stops all the blocks after it. For example, a
        /// null sender IP reaching IpToNum does this.
        /// </summary>
        public MailTags(EmailProperties emailProperties)
        {
            try
            {
                string[] senderInfoSplitted;
                string senderUser;
                for (int i = 0; i < emailProperties.links.Count; i++)
                {
                    // A link counts as mismatched when its visible text is non-empty and differs,
                    // case-sensitively, from its href. For example, the text "Pay here" over any
                    // real address is recorded by its index.
                    if (emailProperties.links[i].name != "" && emailProperties.links[i].name != emailProperties.links[i].href)
                    {
                        link_mismatch.Add(i);
                    }
                }

                senderInfoSplitted = emailProperties.sender.name != null ? emailProperties.sender.name.Split(' ') : "".Split(' ');
                // The user is the part before the @; an address without one, such as an Exchange
                // one, is taken whole.
                senderUser = emailProperties.sender.email.Split('@')[0].ToLower();
                foreach (string str in senderInfoSplitted)
                {
                    if (sender_info_mismatch)
                    {
                        if (emailProperties.sender.email.ToLower().Contains(str.ToLower()) || str.ToLower().Contains(senderUser) || emailProperties.sender.email.ToLower().Contains(str.ToLower(new CultureInfo("en-US", false))) || str.ToLower(new CultureInfo("en-US", false)).Contains(senderUser))
                        {
                            sender_info_mismatch = false;
                        }
                    }
                }
                // Only the content type "html", in any case, marks the body as HTML; any other
                // type leaves it false.
                mail_body = emailProperties.content_type.ToLower() == "html";
                attachment = emailProperties.attachments.Count > 0;
                picture = emailProperties.pictures.Count > 0;
                link = emailProperties.links.Count > 0;
                // ToList builds a new list, so later changes to the source collection don't alter
                // this tag.
                suspicious_words_in_mail = emailProperties.suspicious_words.ToList();
                if(emailProperties.domains.Count == 1)
                {
                    link_sender_domain_mismatch = false;
                }
                else
                {
                    foreach(DomainType domain in emailProperties.domains)
                    {
                        if(!domain.isPictureDomain && !domain.isSenderDomain &&
                            domain.domain.ToLower().Contains(emailProperties.sender.email.Split('@').Last().ToLower()))
                        {
                            link_sender_domain_mismatch = false;
                        }
                    }
                }
                for (int i = 0; i < emailProperties.pictures.Count; i++)
                {
                    if (emailProperties.pictures[i].links.Count > 0)
                    {
                        links_in_pictures.Add(i);
                    }
                }
                // A seen count of 0 or 1 in the tracked period counts as a first contact.
                first_time_seen = emailProperties.sender.seen_count_in_time_period <= 1;
                from_reply_to_mismatch = emailProperties.reply_to.Count > 0;
                foreach (EmailAddressType item in emailProperties.reply_to)
                {
                    if (item.email == emailProperties.from.email || item.email.Split('@').Last().ToLower() == emailProperties.from.email.Split('@').Last().ToLower())
                    {
                        from_reply_to_mismatch = false;
                    }
                }
                to_and_cc_empty = emailProperties.to.Count == 0 && emailProperties.cc.Count == 0;
                spf_fail = !emailProperties.spf;
                for (int i = 0; i < emailProperties.attachments.Count; i++)
                {
                    if (emailProperties.attachments[i].commands.Count > 0)
                    {
                        suspicious_attachments_by_commands.Add(i);
                    }
                }
                // There is one entry per attachment, including attachments with no links, so each
                // attachment_index lines up with the attachments list.
                for (int i = 0; i < emailProperties.attachments.Count; i++)
                {
                    link_number_in_attachment.Add(new LinkNumberInAttachmentType()
                    {
                        attachment_index = i,
                        count = emailProperties.attachments[i].links.Count
                    });
                }
                // The flag is cleared when any To address equals the mailbox user, ignoring case.
                // The From comparison in the next loop is case-sensitive by contrast.
                foreach (EmailAddressType item in emailProperties.to)
                {
                    if (item.email.ToLower() == emailProperties._user.ToLower())
                    {
                        to_and_mailbox_mismatch = false;
                    }
                }
                foreach (EmailAddressType item in emailProperties.to)
                {
                    if (item.email == emailProperties.from.email)
                    {
                        to_and_from_same = true;
                    }
                }
                dkim_fail = !emailProperties.dkim;
                dmarc_fail = !emailProperties.dmarc;
                // Each configured range holds its lower bound in IpList[0] and its upper bound in
                // IpList[1]. A sender IP inside any range, bounds included, clears the flag. With
                // no ranges configured, the flag stays true.
                foreach (var item in AddInSettings.Settings.ipOutOfRange)
                {
                    if (IpToNum(item.IpList[0]) <= IpToNum(emailProperties.sender.ip) && IpToNum(item.IpList[1]) >= IpToNum(emailProperties.sender.ip))
                    {
                        ip_out_of_range = false;
                    }
                }
                // GetExtension takes the text after the last dot, so "login.example.xyz" yields
                // "xyz", which is matched against each configured extension ignoring case. A
                // setting listed twice adds the same index twice.
                for (int i = 0; i < emailProperties.domains.Count; i++)
                {
                    foreach (string item in AddInSettings.Settings.suspicious_domains_by_extension)
                    {
                        if (System.IO.Path.GetExtension(emailProperties.domains[i].domain).Replace(".", "").ToLower() == item.ToLower())
                        {
                            suspicious_domains_by_extension.Add(i);
                        }
                    }
                }
                for (int i = 0; i < emailProperties.attachments.Count; i++)
                {
                    foreach (string item in AddInSettings.Settings.suspicious_attachments)
                    {
                        if (System.IO.Path.GetExtension(emailProperties.attachments[i].name).Replace(".", "").ToLower() == item.ToLower())
                        {
                            suspicious_attachments.Add(i);
                        }
                    }
                }
                foreach (string item in AddInSettings.Settings.suspicious_sender_domain_by_extension)
                {
                    if (System.IO.Path.GetExtension(emailProperties.sender.email).Replace(".", "").ToLower() == item.ToLower())
                    {
                        suspicious_sender_domain_by_extension = true;
                    }
                }
                for (int i = 0; i < emailProperties.domains.Count; i++)
                {
                    foreach (string item in AddInSettings.Settings.suspicious_character_in_domain)
                    {
                        if (emailProperties.domains[i].domain.Contains(item))
                        {
                            suspicious_character_in_domain.Add(i);
                        }
                    }
                }
                // Each configured character is added once for every To address that contains it.
                // It is added for From only if no To address already matched. So two matching To
                // addresses add it twice.
                foreach (string item in AddInSettings.Settings.suspicious_character_in_from_to)
                {
                    foreach (EmailAddressType address in emailProperties.to)
                    {
                        if (address.email.Contains(item))
                        {
                            suspicious_character_in_from_to.Add(item);
                        }
                    }
                    if (!suspicious_character_in_from_to.Contains(item) && emailProperties.from.email.Contains(item))
                    {
                        suspicious_character_in_from_to.Add(item);
                    }
                }
                // Domains whose category matches a notify category, ignoring case, are recorded
                // here. The next loop does the same against the delete categories, so one domain
                // can appear in both lists.
                for (int i = 0; i < emailProperties.domains.Count; i++)
                {
                    foreach (string str in AddInSettings.Settings.notifyCategories)
                    {
                        if (str.ToLower() == emailProperties.domains[i].category.ToLower())
                        {
                            suspicious_domains_by_category.Add(i);
                        }
                    }
                }
                for (int i = 0; i < emailProperties.domains.Count; i++)
                {
                    foreach (string str in AddInSettings.Settings.deleteCategories)
                    {
                        if (str.ToLower() == emailProperties.domains[i].category.ToLower())
                        {
                            malicious_domains_by_category.Add(i);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message and the first inner exception's message are logged. The caller
                // still receives the object with whatever tags were set before the throw.
                Globals.ThisAddIn.Logger.Error("MailTags.MailTags Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }

        public List <int> link_mismatch { get; set; } = new List<int>();
        /// <summary>
        /// This flag and the others initialised to true mean "mismatch until the constructor finds
        /// a match".
        /// </summary>
        public bool sender_info_mismatch { get; set; } = true;
        public bool mail_body { get; set; }
        public bool attachment { get; set; }
        public bool picture { get; set; }
        public bool link { get; set; }
        public List<string> suspicious_words_in_mail { get; set; } = new List<string>();
        public bool link_sender_domain_mismatch { get; set; } = true;
        public List <int> links_in_pictures { get; set; } = new List<int>();
        public bool first_time_seen { get; set; } = true;
        public bool from_reply_to_mismatch { get; set; }
        public bool to_and_cc_empty { get; set; }
        public bool spf_fail { get; set; }
        public List<int> suspicious_attachments_by_commands { get; set; } = new List<int>();
        public List<LinkNumberInAttachmentType> link_number_in_attachment { get; set; } = new List<LinkNumberInAttachmentType>();
        public bool to_and_mailbox_mismatch { get; set; } = true;
        public bool to_and_from_same { get; set; }
        public bool dkim_fail { get; set; }
        public bool dmarc_fail { get; set; }
        public bool ip_out_of_range { get; set; } = true;
        public List<int> suspicious_domains_by_extension { get; set; } = new List<int>();
        public List<int> suspicious_attachments { get; set; } = new List<int>();
        public bool suspicious_sender_domain_by_extension { get; set; }
        public List<int> suspicious_character_in_domain { get; set; } = new List<int>();
        public List<string> suspicious_character_in_from_to { get; set; } = new List<string>();
        public List<int> suspicious_domains_by_category { get; set; } = new List<int>();
        public List<int> malicious_domains_by_category { get; set; } = new List<int>();
        public bool from_shared_intelligence { get; set; }
        public bool from_phishing_feed { get; set; }

        private long IpToNum(string ip)
        {
            try
            {
                string ipAsNum = "";
                long num;
                foreach (string ipOktet in ip.Split('.'))
                {
                    ipAsNum += ipOktet.PadLeft(3, '0');
                }
                long.TryParse(ipAsNum, out num);
                return num;
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error("MailTags.IpToNum Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
                throw;
            }
        }
    }
}
