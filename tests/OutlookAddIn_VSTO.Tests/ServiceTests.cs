/*
 * Exercises the analyzer pane's report and safe-sender buttons, the tracking timer and the content
 * rules against the fixture's service, checking both what the pane shows and what the service
 * recorded. Each test first selects a mail, because the ribbon and task pane act on the current
 * selection. Outlook objects are touched only through Ui, and results that arrive asynchronously
 * are polled with WaitUntil. Tests that change shared state, such as the API key or
 * items-to-delete.json, put it back in finally blocks, because every class in the Outlook
 * collection shares one fixture and later tests rely on the original values.
 */
using OutlookAddIn_VSTO.Models;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace OutlookAddIn_VSTO.Tests
{
    /// <summary>
    /// What talks to the web service's replacement: report, safe-sender request, the
    /// tracking timer and the content rules.
    /// </summary>
    [Collection("Outlook")]
    public class ServiceTests
    {
        /// <summary>
        /// The shared Outlook host and add-in. The Outlook collection makes xUnit inject the same
        /// instance into every test class in it and run those tests one at a time.
        /// </summary>
        private readonly OutlookFixture outlook;

        public ServiceTests(OutlookFixture outlook)
        {
            this.outlook = outlook;
        }

        /// <summary>
        /// Reads the text of the element with the given id from the analyzer page's HTML document;
        /// used to poll the status labels that the pane rewrites after a service answer.
        /// </summary>
        private string Label(string id) => outlook.Text(outlook.AnalyzerPage, id);

        [Fact]
        public void FirstReportIsStoredAndForwardedTheSecondSaysReportedAgain()
        {
            outlook.SelectAndWait("Invoice attached");
            outlook.Ui(() => outlook.Host.ClickRibbonButton("buttonRibbonMailAnalyzer"));
            outlook.ClickPageButton(outlook.AddIn.AnalyzerTaskPaneControl, "report-request-btn-div");
            // The label changes only once the service has replied, so it is polled rather than
            // read once.
            Assert.True(outlook.WaitUntil(() => Label("report-request-label").Contains(AddInSettings.Settings.afterReportMessage)));
            // Exactly one stored report for this subject and sender, so the first click is
            // recorded once.
            Assert.Single(outlook.Stored("reports.json"), r => (string)r["subject"] == "Invoice attached" && (string)r["sender"]["email"] == "billing@fabrikam.example");
            // A reported mail is also forwarded: the copy is looked up in the account's Sent Items
            // by its prefixed subject.
            var forwarded = outlook.Ui(() => outlook.Host.FolderMails("user@contoso.example", "Sent Items").Single(m => m.Subject == "[Reported] Invoice attached"));
            Assert.Equal("security@contoso.example", forwarded.To);
            // The forwarded copy carries the reported mail as its only attachment, a .msg named
            // after the subject.
            Assert.Equal("Invoice attached", outlook.Ui(() => forwarded.Attachments.Cast<Microsoft.Office.Interop.Outlook.Attachment>().Single().FileName).Replace(".msg", ""));

            // Selecting another mail and then this one again reloads the pane for it, so the
            // second report starts from a freshly loaded page.
            outlook.SelectAndWait("Your parcel is waiting");
            outlook.SelectAndWait("Invoice attached");
            outlook.Ui(() => outlook.Host.ClickRibbonButton("buttonRibbonMailAnalyzer"));
            outlook.ClickPageButton(outlook.AddIn.AnalyzerTaskPaneControl, "report-request-btn-div");
            Assert.True(outlook.WaitUntil(() => Label("report-request-label").Contains(Literals.Literals.reportingAgainMessage)));
            // Still a single entry: the repeated report gets the reported-again text and is not
            // stored a second time.
            Assert.Single(outlook.Stored("reports.json"), r => (string)r["subject"] == "Invoice attached");
        }

        [Fact]
        public void SafeSenderRequestIsStoredOnce()
        {
            outlook.SelectAndWait("Your parcel is waiting");
            outlook.Ui(() => outlook.Host.ClickRibbonButton("buttonRibbonMailAnalyzer"));
            outlook.ClickPageButton(outlook.AddIn.AnalyzerTaskPaneControl, "safe-sender-request-btn-div");
            Assert.True(outlook.WaitUntil(() => Label("safe-sender-request-label").Contains(Literals.Literals.afterAddingAsSafeSenderMessage)));
            // The button passes if it has no text or its style is display: none; it must not still
            // be offered after the request.
            Assert.False(outlook.Text(outlook.AnalyzerPage, "safe-sender-request-btn-div") != "" && outlook.Attribute(outlook.AnalyzerPage, "safe-sender-request-btn-div", "style") != "display: none");
            // Only one request for this sender is recorded.
            Assert.Single(outlook.Stored("safe-sender-requests.json"), r => (string)r["sender"]["email"] == "notify@parcel-delivery.example");
        }

        [Fact]
        public void ReportWithAWrongKeyShowsTheError()
        {
            outlook.SelectAndWait("Updated payment details");
            try
            {
                // AddInSettings holds the key statically, so this change reaches every request
                // until the finally block restores the fixture's key.
                AddInSettings.DorvoVikAPIKey = "wrong-key";
                outlook.Ui(() => outlook.Host.ClickRibbonButton("buttonRibbonMailAnalyzer"));
            outlook.ClickPageButton(outlook.AddIn.AnalyzerTaskPaneControl, "report-request-btn-div");
                Assert.True(outlook.WaitUntil(() => Label("report-request-label").Contains(Literals.Literals.reportingErrorMessage)));
            }
            finally
            {
                AddInSettings.DorvoVikAPIKey = OutlookFixture.ApiKey;
            }
            // A rejected report leaves nothing in reports.json.
            Assert.DoesNotContain(outlook.Stored("reports.json"), r => (string)r["subject"] == "Updated payment details");
        }

        [Fact]
        public void TrackingTickPostsKeepAliveHandlesFlaggedMailsShowsMessagesAndReloadsSettings()
        {
            outlook.SelectAndWait("Quarterly report");
            string itemsToDelete = Path.Combine(outlook.DataDir, "items-to-delete.json");
            // The service's list of flagged mails is saved here so that the finally block can
            // restore it for the other tests.
            string flagged = File.ReadAllText(itemsToDelete);
            string settingsFile = Path.Combine(outlook.AddIn.CommonAppDataSettingsPath, "settings.json");
            // One second early, so a settings save made in the same second as the start still
            // passes the last-write-time comparison below.
            DateTime start = DateTime.Now.AddSeconds(-1);
            try
            {
                // Flags one mail, matched by subject and sender, for the tick to delete.
                File.WriteAllText(itemsToDelete, "[{\"subject\": \"Weekly digest\", \"sender\": {\"email\": \"digest@shop.example\"}}]");
                // One tick of the tracking timer, dispatched from the message loop as the timer does.
                outlook.Host.Window.BeginInvoke(new Action(() => typeof(Ribbon_Mail).GetMethod("AddinTrackingTimer_OnTimedEvent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Globals.Ribbons.Ribbon_Mail, new object[] { null, EventArgs.Empty })));

                // The tick runs later on the message loop, so the keep-alive record is awaited;
                // Last takes the newest entry in case earlier ticks also posted.
                Assert.True(outlook.WaitUntil(() => outlook.Stored("tracking.json").Count > 0));
                var keepAlive = outlook.Stored("tracking.json").Last();
                Assert.Equal("user@contoso.example", (string)keepAlive["account_email"]);
                Assert.Equal("1.0.0", (string)keepAlive["version"]);
                Assert.True(outlook.WaitUntil(() => outlook.Stored("deleted-items.json").Any(d => (string)d["subject"] == "Weekly digest")));
                // The flagged mail is gone from the mailbox, not only reported as deleted.
                Assert.Null(outlook.Mail("Weekly digest"));
                // The same tick also posts search matches, and this mail is expected among them.
                Assert.True(outlook.WaitUntil(() => outlook.Stored("search-results.json").Any(d => (string)d["subject"] == "Updated payment details" && (string)d["sender"] == "supplier@shop.example")), "search results");
                // A text from the service reaches the user as a message box; on failure, the boxes
                // seen so far are joined into the assertion message.
                Assert.True(outlook.WaitUntil(() => outlook.AllMessageBoxes().Contains("Never send your password by e-mail. The IT team will never ask for it.")), string.Join("|", outlook.AllMessageBoxes()));
                // Each automatic deletion is announced in a box that starts with the deletion text
                // and names the deleted mail.
                Assert.Contains(outlook.AllMessageBoxes(), m => m.StartsWith(Literals.Literals.automaticDeletionMessage) && m.Contains("Weekly digest"));
                // The tick reloads the settings and writes settings.json under the common app-data
                // settings path.
                Assert.True(outlook.WaitUntil(() => File.GetLastWriteTime(settingsFile) >= start), "settings.json not saved");
                // A successful tick leaves the add-in enabled.
                Assert.False(outlook.AddIn.IsAddinDisabled);
            }
            finally
            {
                // Restores the original flagged list, whatever the assertions did.
                File.WriteAllText(itemsToDelete, flagged);
            }
        }

        [Fact]
        public void ContentRulesAreBuiltFromTheServiceAnswer()
        {
            var rules = new ContentAnalysisRules();
            // Fetches the rule list from the service and turns each rule into an Outlook filter
            // string, on the UI thread.
            outlook.Ui(() => rules.GetAndCreateRulesFromJson());
            Assert.Equal(new[] { "Encoded PowerShell in attachment", "Password request from outside" }, rules.Rules.Select(r => r.name));
            // The first filter has one wrapping character at each end, which Substring(1, Length -
            // 2) strips; its two conditions are joined by AND.
            Assert.Equal("(\"http://schemas.microsoft.com/mapi/proptag/0x0EA5001E\" ci_phrasematch 'powershell -enc') AND (\"http://schemas.microsoft.com/mapi/proptag/0x3704001F\" ci_phrasematch 'invoice')",
                rules.Rules[0].filterString.Substring(1, rules.Rules[0].filterString.Length - 2));
            // The second shows the nesting: a body match ANDed with either a sender outside the
            // organisation's domain or an exact subject.
            Assert.Equal("((urn:schemas:httpmail:textdescription like '%password%') AND ((NOT(urn:schemas:httpmail:fromemail like '%contoso.example%' OR \"http://schemas.microsoft.com/mapi/proptag/0x5D01001F\" like '%contoso.example%')) OR (urn:schemas:httpmail:subject = 'Account verification required')))",
                rules.Rules[1].filterString);
        }
    }
}
