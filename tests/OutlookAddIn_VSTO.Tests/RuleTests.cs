/*
 * Calls the add-in's rule code directly. CreateFilterStringForSearch and ContentAnalysisRule turn
 * JSON input into the DASL-style filter strings Outlook searches with. MailTags reads the signs of
 * a mail from EmailProperties built from a host mail. AddInSettingsProperties reads the service's
 * settings JSON under the current UI culture, and INIFile reads and writes a rules file. Filters
 * that carry a date window are passed through Window first, so the expected strings do not depend
 * on the clock. Anything shared that a test changes, such as the thread's UI culture, is restored
 * in finally.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OutlookAddIn_VSTO.Helpers;
using OutlookAddIn_VSTO.Models;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace OutlookAddIn_VSTO.Tests
{
    /// <summary>
    /// The rules the analysis rests on: search filters, content rules, mail tags, settings from the
    /// service, and the INI file.
    /// </summary>
    [Collection("Outlook")]
    public class RuleTests
    {
        /// <summary>
        /// The quoted property name that every sender clause ORs with
        /// urn:schemas:httpmail:fromemail, so a mail matches on either address.
        /// </summary>
        private const string Sender = "\"http://schemas.microsoft.com/mapi/proptag/0x5D01001F\"";
        private readonly OutlookFixture outlook;

        public RuleTests(OutlookFixture outlook)
        {
            this.outlook = outlook;
        }

        /// <summary>
        /// Replaces each datereceived bound written as four-digit year, month, day, hour and minute
        /// with 'D'. The group $1 keeps the &gt; or &lt; of the bound.
        /// </summary>
        private static string Window(string filter) => Regex.Replace(filter, @"datereceived ([<>]) '\d{4}-\d\d-\d\d \d\d:\d\d'", "datereceived $1 'D'");

        [Fact]
        public void SearchFiltersForEachModeAndNoFilterForEmptyOrBadInput()
        {
            // A single quote in the address is doubled, o'neil becoming o''neil, so it cannot end
            // the quoted value. The sender and the date window are joined by AND.
            Assert.Equal("(urn:schemas:httpmail:fromemail = 'o''neil@x.example' OR " + Sender + " = 'o''neil@x.example') AND (urn:schemas:httpmail:datereceived > 'D' AND urn:schemas:httpmail:datereceived < 'D')",
                Window(OutlookHelperFunctions.CreateFilterStringForSearch(SearchMode.SearchBySender, "o'neil@x.example", 90)));
            string window = OutlookHelperFunctions.CreateFilterStringForSearch(SearchMode.SearchBySender, "a@x.example", 7);
            // Only the first ten characters, the date part, of the lower bound are compared, so
            // the 7-day window is checked without depending on the minute.
            Assert.Contains("datereceived > '" + OutlookHelperFunctions.FormatDateTimeForSearh(DateTime.Now.AddDays(-7)).Substring(0, 10), window);

            string items = "{\"doc\": [{\"subject\": \"A\", \"sender\": {\"email\": \"a@x.example\"}}, {\"subject\": \"B's\", \"sender\": {\"email\": \"b@x.example\"}}]}";
            // Each entry of "doc" becomes a subject AND sender AND window clause, and the entries
            // are joined by OR. The subject is quoted the same way, so B's becomes B''s.
            Assert.Equal("((urn:schemas:httpmail:subject = 'A') AND (urn:schemas:httpmail:fromemail = 'a@x.example' OR " + Sender + " = 'a@x.example') AND (urn:schemas:httpmail:datereceived > 'D' AND urn:schemas:httpmail:datereceived < 'D'))"
                + " OR ((urn:schemas:httpmail:subject = 'B''s') AND (urn:schemas:httpmail:fromemail = 'b@x.example' OR " + Sender + " = 'b@x.example') AND (urn:schemas:httpmail:datereceived > 'D' AND urn:schemas:httpmail:datereceived < 'D'))",
                Window(OutlookHelperFunctions.CreateFilterStringForSearch(SearchMode.SearchByItem, items, 90)));
            // The investigation mode reads the address from "from" rather than "sender" and adds
            // no date window, so it takes no day count.
            Assert.Equal("((urn:schemas:httpmail:subject = 'A') AND (urn:schemas:httpmail:fromemail = 'f@x.example' OR " + Sender + " = 'f@x.example'))",
                OutlookHelperFunctions.CreateFilterStringForSearch(SearchMode.SearchByItemForInvestigation, "{\"doc\": [{\"subject\": \"A\", \"from\": {\"email\": \"f@x.example\"}}]}"));

            // An empty sender, null or malformed JSON, an empty "doc" list or a missing "doc" key
            // all give an empty string rather than an exception.
            Assert.Equal("", OutlookHelperFunctions.CreateFilterStringForSearch(SearchMode.SearchBySender, ""));
            Assert.Equal("", OutlookHelperFunctions.CreateFilterStringForSearch(SearchMode.SearchByItem, null, 90));
            Assert.Equal("", OutlookHelperFunctions.CreateFilterStringForSearch(SearchMode.SearchByItem, "{\"doc\": []}", 90));
            Assert.Equal("", OutlookHelperFunctions.CreateFilterStringForSearch(SearchMode.SearchByItem, "not json", 90));
            Assert.Equal("", OutlookHelperFunctions.CreateFilterStringForSearch(SearchMode.SearchByItem, "{\"items\": []}", 90));
            // An entry without its sender gives no filter rather than the part built before it.
            Assert.Equal("", OutlookHelperFunctions.CreateFilterStringForSearch(SearchMode.SearchByItem, "{\"doc\": [{\"subject\": \"A\", \"sender\": {\"email\": \"a@x.example\"}}, {\"subject\": \"B\"}]}", 90));
        }

        /// <summary>
        /// Builds a rule from its JSON form. The two flags say where a "content" leaf may search,
        /// and _match_conds_json holds a tree of nodes: an op with an opd list of children, or a
        /// leaf.
        /// </summary>
        private static ContentAnalysisRule Rule(bool inBody, bool inAttachment, object conditions) =>
            new ContentAnalysisRule(JObject.FromObject(new { name = "r", content_search_in_body = inBody, content_search_in_attachment = inAttachment, _match_conds_json = conditions }));

        /// <summary>
        /// A leaf tests one property with one operator against a single operand, and not negates
        /// it.
        /// </summary>
        private static object Leaf(string prop, string op, string value, bool not = false) => new { prop, op, opd = new[] { value }, not };

        [Fact]
        public void ContentRuleFiltersFollowTheOperatorsNotAndTheContentFlags()
        {
            // "eq" on "to" also tests a second recipient property with like. "contain" becomes
            // like '%Hi%', not wraps the leaf in NOT(...), and "or" joins the bracketed children.
            Assert.Equal("((urn:schemas:httpmail:to = 'a@x.example' OR \"http://schemas.microsoft.com/mapi/proptag/0x0EA6001F\" like 'a@x.example') OR (NOT(urn:schemas:httpmail:subject like '%Hi%')))",
                Rule(false, false, new { op = "or", opd = new[] { Leaf("to", "eq", "a@x.example"), Leaf("subject", "contain", "Hi", true) } }).filterString);
            // A content leaf with neither place to search drops out of its "and".
            Assert.Equal("(urn:schemas:httpmail:subject = 'Hi')",
                Rule(false, false, new { op = "and", opd = new[] { Leaf("content", "contain", "x"), Leaf("subject", "eq", "Hi") } }).filterString);
            // With both flags set, a content leaf ORs a like on the body text with a
            // ci_phrasematch on a second property. With only the body flag, just the body clause
            // is left.
            Assert.Equal("(urn:schemas:httpmail:textdescription like '%pay%' OR \"http://schemas.microsoft.com/mapi/proptag/0x0EA5001E\" ci_phrasematch 'pay')",
                Rule(true, true, Leaf("content", "contain", "pay")).filterString);
            Assert.Equal("(urn:schemas:httpmail:textdescription = 'pay')", Rule(true, false, Leaf("content", "eq", "pay")).filterString);
            // An operator the rule does not know, such as "xor", makes the whole filter empty.
            Assert.Equal("", Rule(true, false, new { op = "xor", opd = new[] { Leaf("to", "eq", "a"), Leaf("subject", "eq", "b") } }).filterString);
        }

        /// <summary>
        /// The seen count is set by hand in place of a sender search. The tags are then rebuilt,
        /// because MailTags reads the properties when it is constructed and would otherwise keep
        /// the old count.
        /// </summary>
        private EmailProperties Properties(string subject, int seenCount)
        {
            var properties = outlook.Ui(() => new EmailProperties(outlook.Host.FindMail(subject)));
            properties.sender.seen_count_in_time_period = seenCount;
            properties.tags = new MailTags(properties);
            return properties;
        }

        [Fact]
        public void MailTagsFlagTheSignsOfEachMailAndTheReportLeavesOutTheAbsentOnes()
        {
            // The mailbox of the selected mail is the one the tags compare the recipients with.
            outlook.SelectAndWait("Quarterly report");
            EmailProperties parcel = Properties("Your parcel is waiting", 1);
            Assert.Equal(new[] { 0 }, parcel.tags.link_mismatch);
            // A seen count of 1 gives first_time_seen, while the count of 3 below does not.
            Assert.True(parcel.tags.first_time_seen);
            Assert.True(parcel.tags.from_reply_to_mismatch);
            Assert.True(parcel.tags.link_sender_domain_mismatch);
            Assert.False(parcel.tags.to_and_mailbox_mismatch);
            Assert.False(parcel.tags.spf_fail);
            Assert.True(parcel.tags.ip_out_of_range);
            // suspicious_domains_by_category holds positions in the mail's domains list, here the
            // index of new-domain.example.
            Assert.Equal(new[] { parcel.domains.FindIndex(d => d.domain == "new-domain.example") }, parcel.tags.suspicious_domains_by_category);

            EmailProperties invoice = Properties("Invoice attached", 1);
            Assert.Equal(new[] { 0 }, invoice.tags.suspicious_attachments_by_commands);
            Assert.Equal(1, invoice.tags.link_number_in_attachment.Single().count);

            EmailProperties known = Properties("Quarterly report", 3);
            Assert.True(known.isSenderSafe);
            Assert.False(known.tags.first_time_seen);
            Assert.False(known.tags.link_sender_domain_mismatch);
            Assert.False(known.tags.ip_out_of_range);
            // An Exchange address, with no @, still lets every later sign be read.
            known.sender.email = known.from.email = "/O=CONTOSO/OU=EXCHANGE/CN=RECIPIENTS/CN=COLLEAGUE";
            // Giving reply-to the same address as from is what clears from_reply_to_mismatch.
            known.reply_to.Add(new EmailAddressType { email = known.sender.email });
            known.tags = new MailTags(known);
            Assert.False(known.tags.from_reply_to_mismatch);
            Assert.False(known.tags.ip_out_of_range);

            // The contract resolver leaves out tags that are false or absent for this mail, such
            // as spf_fail. Set flags and the non-empty link_mismatch stay in the report.
            JObject report = JObject.Parse(JsonConvert.SerializeObject(parcel, new JsonSerializerSettings { ContractResolver = ShouldSerializeContractResolver.Instance }));
            var tags = (JObject)report["tags"];
            Assert.NotNull(tags["link_mismatch"]);
            Assert.NotNull(tags["first_time_seen"]);
            Assert.Null(tags["spf_fail"]);
            Assert.Null(tags["suspicious_attachments_by_commands"]);
            Assert.NotNull(tags["from_reply_to_mismatch"]);
        }

        [Fact]
        public void SettingsFromTheServiceReadBangKeysIpRangesAndTextsInTheUiLanguage()
        {
            // A key ending in "!" sets the matching _S flag, while the same key without it sets
            // the number, here 30 for first_time_seen. A key with a ".de" suffix holds the German
            // text, and ip_out_of_range is a list of address pairs.
            string json = "{\"first_time_seen!\": true, \"ip_out_of_range\": [[\"10.0.0.1\", \"10.0.0.9\"]], \"summaryKnownSender\": \"known\", \"summaryKnownSender.de\": \"bekannt\", \"summaryKnownSenderSeverity\": \"info\", \"first_time_seen\": 30}";
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // The UI culture belongs to the test thread, so it is always restored, even if an
            // assertion fails.
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                var english = new AddInSettingsProperties(json);
                Assert.True(english.first_time_seen_S);
                // A missing bang key leaves its flag false.
                Assert.False(english.link_mismatch_S);
                Assert.Equal(30, english.first_time_seen);
                Assert.Equal(new[] { "10.0.0.1", "10.0.0.9" }, english.ipOutOfRange.Single().IpList);
                Assert.Equal("known", english.summaryKnownSender);
                Assert.Equal("info", english.summaryKnownSenderSeverity);
                // A severity the JSON does not give falls back to "danger" for suspicious links,
                // and a text it does not give falls back to the Literals resource.
                Assert.Equal("danger", english.summarySuspiciousLinksSeverity);
                Assert.Equal(Literals.Literals.summaryLastMessage, english.summaryLastMessage);

                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                var german = new AddInSettingsProperties(json);
                // Under de-DE the ".de" text replaces the plain one.
                Assert.Equal("bekannt", german.summaryKnownSender);
                Assert.Equal(Literals.Literals.analyzeButtonLabel, german.agentButtonTitle);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void IniFileReadsAndWritesValuesBySectionAndKey()
        {
            var ini = new INI.INIFile(Path.Combine(outlook.Root, "rules", "test.ini"));
            // Before anything is written, a read returns the default passed in.
            Assert.Equal("fallback", ini.INIReadValue("General", "Version", "fallback"));
            ini.INIWriteValue("General", "Version", "1.2.3");
            ini.INIWriteValue("Other", "Version", "9");
            ini.INIWriteValue("General", "DetailLogging", "True");
            ini.INIWriteValue("General", "Version", "2.0.0");
            // Rewriting General/Version replaces the value in place, and a read with lower-case
            // section and key still finds it.
            Assert.Equal("2.0.0", ini.INIReadValue("general", "version"));
            Assert.Equal("9", ini.INIReadValue("Other", "Version"));
            Assert.Equal("True", ini.INIReadValue("General", "DetailLogging"));
            // The file keeps sections in the order first written and keys in insertion order. The
            // same key in another section is stored separately.
            Assert.Equal(new[] { "[General]", "Version=2.0.0", "DetailLogging=True", "[Other]", "Version=9" }, File.ReadAllLines(ini.path));
        }
    }
}
