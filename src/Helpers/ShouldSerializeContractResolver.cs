/*
 * Json.NET contract resolver that attaches a ShouldSerialize predicate to each property declared
 * on MailTags or a subclass. The predicate is decided per property name when the contract is
 * built, then evaluated against each object as it is written. It reads the current value by
 * reflection, using the JSON property name, and checks it against the three readonly name arrays
 * plus one fixed name. Callers share the static Instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using OutlookAddIn_VSTO.Models;
using System.Linq;
using System.Reflection;

namespace OutlookAddIn_VSTO.Helpers
{
    /// <summary>
    /// Leaves false indicators and empty indicator lists out of MailTags JSON; every other
    /// property is always written.
    /// </summary>
    public class ShouldSerializeContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Json.NET calls this once per member while building a type's contract; the predicate set
        /// here is then run for every object of that type being written.
        /// </summary>
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            // The base call keeps the default naming, converters and attributes, so only
            // ShouldSerialize changes.
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            // The check runs per property at contract-creation time, so only members declared on
            // MailTags or its subclasses get the predicate.
            if (typeof(MailTags).IsAssignableFrom(member.DeclaringType))
            {
                // The lambda captures property, so the name it checks is the JSON name, which is
                // also the name passed to GetProperty below.
                property.ShouldSerialize = instance =>
                {
                    // The cast holds because the predicate is only attached to members whose
                    // declaring type is MailTags or derives from it.
                    MailTags mailTags = (MailTags)instance;

                    // Each name must match an MailTags property of the cast type, or the
                    // reflection lookup or the cast throws while serialising.
                    if (boolProps.Contains(property.PropertyName))
                    {
                        // Example: spf_fail false makes the predicate return false and the key is
                        // left out; true writes "spf_fail": true, so a listed bool never appears
                        // as false.
                        return (bool)mailTags.GetType().GetProperty(property.PropertyName).GetValue(mailTags, null);
                    }
                    else if (intListProps.Contains(property.PropertyName))
                    {
                        // An empty list returns false and is omitted; a null list is not treated
                        // as empty, because reading Count on it throws.
                        return ((System.Collections.Generic.List<int>)mailTags.GetType().GetProperty(property.PropertyName).GetValue(mailTags, null)).Count > 0;
                    }
                    else if (stringListProps.Contains(property.PropertyName))
                    {
                        return ((System.Collections.Generic.List<string>)mailTags.GetType().GetProperty(property.PropertyName).GetValue(mailTags, null)).Count > 0;
                    }
                    else if (property.PropertyName == "link_number_in_attachment")
                    {
                        // This is the only list name checked directly rather than through an
                        // array; its items are LinkNumberInAttachmentType.
                        return ((System.Collections.Generic.List<LinkNumberInAttachmentType>)mailTags.GetType().GetProperty(property.PropertyName).GetValue(mailTags, null)).Count > 0;
                    }
                    else
                    {
                        // Any name not matched above, such as an id or a string field, is written
                        // whatever its value.
                        return true;
                    }
                };
            }

            // Members declared on other types come back with no predicate, so they serialise as
            // usual.
            return property;
        }
        
        /// <summary>
        /// Names listed here must be bool properties on MailTags.
        /// </summary>
        readonly string[] boolProps = {
                        "first_time_seen",
                        "spf_fail",
                        "dkim_fail",
                        "dmarc_fail",
                        "ip_out_of_range",
                        "suspicious_sender_domain_by_extension",
                        "risky_category_in_first_email",
                        "form_or_shortener_in_first_email",
                        "form_or_shortener_in_any_email",
                        "macro_analysis",
                        "html_form_analysis",
                        "html_attachment_form_analysis",
                        "reported_by_user",
                        "reported_by_addin",
                    };
        /// <summary>
        /// Names whose value must be a List&lt;int&gt;; each is written only when the list has at
        /// least one item.
        /// </summary>
        readonly string[] intListProps = {
                        "link_mismatch",
                        "links_in_pictures",
                        "suspicious_domains_by_extension",
                        "suspicious_attachments",
                        "suspicious_attachments_by_commands",
                        "suspicious_domains_by_category",
                        "malicious_domains_by_category",
                    };
        /// <summary>
        /// Names whose value must be a List&lt;string&gt;, with the same non-empty rule.
        /// </summary>
        readonly string[] stringListProps = {
                        "suspicious_words_in_mail",
                        "risky_url_by_words",
                    };

        /// <summary>
        /// One shared resolver; its only state is the readonly name arrays.
        /// </summary>
        public static readonly ShouldSerializeContractResolver Instance = new ShouldSerializeContractResolver();
    }
}
