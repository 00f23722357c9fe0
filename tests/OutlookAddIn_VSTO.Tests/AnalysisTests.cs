/*
 * Drives the add-in through the shared Outlook of the "Outlook" collection. Each test either
 * selects a mail by subject or calls the summary control directly, then reads text, class and
 * style attributes of the summary and analyzer pages. The pages change after the selection, so the
 * assertions poll with WaitUntil instead of reading once, and changes to the add-in or its panes
 * go through Ui. All tests share one mailbox and one add-in. A setting a test changes is therefore
 * restored in finally, and a mail the add-in deletes stays deleted for the tests that run after
 * it.
 */
using OutlookAddIn_VSTO.Models;
using Settings = OutlookAddIn_VSTO.Models.AddInSettingsProperties;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace OutlookAddIn_VSTO.Tests
{
    /// <summary>
    /// Selecting mails in the stand-in Outlook: the panes' pages, show details, and the deletions.
    /// </summary>
    [Collection("Outlook")]
    public class AnalysisTests
    {
        private readonly OutlookFixture outlook;

        public AnalysisTests(OutlookFixture outlook)
        {
            this.outlook = outlook;
        }

        /// <summary>
        /// The class attribute of the summary div carries the verdict's colour as a "cc-bg-"
        /// suffix, e.g. "cc-bg-warning". The tests poll it to know the analysis has finished.
        /// </summary>
        private string SummaryClass => outlook.Attribute(outlook.SummaryPage, "add-in-summary-taskpane-div", "class");

        [Fact]
        public void SelectedMailShowsVerdictLinksDomainsAndSenderCount()
        {
            outlook.SelectAndWait("Your parcel is waiting");
            HtmlDocument page = outlook.AnalyzerPage;

            // A link to a notify category: the suspicious-links text in the warning colour.
            Assert.True(outlook.WaitUntil(() => SummaryClass.Contains("cc-bg-warning")));
            Assert.Equal(AddInSettings.Settings.summarySuspiciousLinks, outlook.Text(outlook.SummaryPage, "add-in-summary-result-div"));
            Assert.Contains("1 e-mails were received from notify@parcel-delivery.example in the last 3 months", outlook.Text(page, "sender-check"));
            string links = outlook.Text(page, "links-table");
            Assert.Contains("https://shop.example/track", links);
            Assert.Contains("http://new-domain.example/login", links);
            string domains = outlook.Text(page, "domains-table");
            Assert.Contains("parcel-delivery.example", domains);
            Assert.Contains("Newly Registered", domains);
            // Selecting a mail also makes the summary pane visible, read on the UI side through
            // Ui.
            Assert.True(outlook.Ui(() => outlook.AddIn.SummaryTaskPane.Visible));

            // A known safe sender with three mails in the period.
            outlook.SelectAndWait("Quarterly report");
            Assert.True(outlook.WaitUntil(() => SummaryClass.Contains("cc-bg-success")));
            Assert.Equal(AddInSettings.Settings.summaryKnownSender, outlook.Text(outlook.SummaryPage, "add-in-summary-result-div"));
            Assert.Contains("3 e-mails were received from colleague@contoso.example", outlook.Text(outlook.AnalyzerPage, "sender-check"));
        }

        [Fact]
        public void SummaryVerdictTakesTheFirstMatchingBranch()
        {
            Settings settings = AddInSettings.Settings;
            (string text, string colour) Verdict(SummaryProperties summary)
            {
                outlook.Ui(() => outlook.AddIn.SummaryTaskPaneControl.UpdateSummaryForSelectedMessage(summary));
                return (outlook.Text(outlook.SummaryPage, "add-in-summary-result-div"), SummaryClass.Replace("cc-result-section-summary-summary cc-bg-", ""));
            }

            // Each case sets the flag of the expected branch plus one of a later branch, so a
            // passing case proves the earlier branch wins. The order this fixes is: suspicious
            // attachments, harmful link domains, sender in the exception list, notification
            // domains, then first-seen and seen-before mails.
            Assert.Equal((settings.summarySuspiciousAttachments, "danger"), Verdict(new SummaryProperties { IsSuspiciousAttachmentExisted = true, IsAnyDomainInHarmfulCategory = true }));
            Assert.Equal((settings.summarySuspiciousLinks, "danger"), Verdict(new SummaryProperties { IsAnyDomainInHarmfulCategory = true, IsSenderInExceptionList = true }));
            Assert.Equal((settings.summaryKnownSender, "success"), Verdict(new SummaryProperties { IsSenderInExceptionList = true, IsAnyDomainInNotificationCategory = true }));
            // AreAttachmentAndLinkNotExist does not override a notification domain, which still
            // gives the links text in warning colour.
            Assert.Equal((settings.summarySuspiciousLinks, "warning"), Verdict(new SummaryProperties { IsAnyDomainInNotificationCategory = true, AreAttachmentAndLinkNotExist = true }));
            // With no earlier mail from the sender, a link makes the first-seen warning. The same
            // link after earlier mails (two cases down) gives summaryEmailWithURL instead.
            Assert.Equal((settings.summaryFirstSeenWithLinkOrAttachment, "warning"), Verdict(new SummaryProperties { IsThereAnyLink = true }));
            Assert.Equal((settings.summaryFirstSeenNoLinkOrAttachment, "success"), Verdict(new SummaryProperties { AreAttachmentAndLinkNotExist = true }));
            Assert.Equal((settings.summaryEmailWithURL, "warning"), Verdict(new SummaryProperties { IsAnyEmailReceivedFromThisSenderBefore = true, IsThereAnyLink = true }));
            Assert.Equal((settings.summaryLastMessage, "success"), Verdict(new SummaryProperties { IsAnyEmailReceivedFromThisSenderBefore = true }));
        }

        [Fact]
        public void NothingSelectedMailOfNoAccountAndDisabledAddIn()
        {
            outlook.SelectAndWait("Updated payment details");
            // Select with no argument leaves nothing selected, and both panes then ask for a mail
            // to be chosen.
            outlook.Ui(() => outlook.Host.Select());
            Assert.True(outlook.WaitUntil(() => outlook.Text(outlook.SummaryPage, "add-in-summary-result-div") == Literals.Literals.chooseMailItemToAnalyze));
            Assert.Equal(Literals.Literals.chooseMailItemToAnalyze, outlook.Text(outlook.AnalyzerPage, "add-in-info-result-div"));
            // The same mail selected again is analysed again.
            outlook.SelectAndWait("Updated payment details");
            // Once the analysis is shown, the info div is hidden by a style containing "none".
            Assert.True(outlook.WaitUntil(() => outlook.Attribute(outlook.AnalyzerPage, "add-in-info-div", "style").Contains("none")));

            var archived = outlook.Mail("Old newsletter");
            outlook.Ui(() => outlook.Host.Select(archived));
            // This mail gets the not-analysed verdict rather than a colour-coded one.
            Assert.True(outlook.WaitUntil(() => outlook.Text(outlook.SummaryPage, "add-in-summary-result-div") == AddInSettings.Settings.summaryEmailNotAnalyzed));

            // The add-in is shared by every test in the collection, so it is switched back on even
            // when the assertion fails.
            try
            {
                outlook.Ui(() => outlook.AddIn.IsAddinDisabled = true);
                var mail = outlook.Mail("Quarterly report");
                outlook.Ui(() => outlook.Host.Select(mail));
                // While disabled, the add-in still records the selected mail's EntryID but keeps
                // both panes hidden.
                Assert.True(outlook.WaitUntil(() => outlook.AddIn.RecordedEmailEntryId == mail.EntryID && !outlook.AddIn.SummaryTaskPane.Visible && !outlook.AddIn.AnalyzerTaskPane.Visible));
            }
            finally
            {
                outlook.Ui(() => outlook.AddIn.IsAddinDisabled = false);
            }
        }

        [Fact]
        public void RibbonButtonAndSummaryDetailsButtonShowTheAnalyzerPane()
        {
            outlook.SelectAndWait("Invoice attached");
            // The analyzer pane is hidden first, so seeing it visible afterwards proves the ribbon
            // button showed it, and that the button hid the summary pane.
            outlook.Ui(() => outlook.AddIn.AnalyzerTaskPane.Visible = false);
            outlook.Ui(() => outlook.Host.ClickRibbonButton("buttonRibbonMailAnalyzer"));
            Assert.True(outlook.WaitUntil(() => outlook.AddIn.AnalyzerTaskPane.Visible && !outlook.AddIn.SummaryTaskPane.Visible));

            outlook.Ui(() => { outlook.AddIn.AnalyzerTaskPane.Visible = false; outlook.AddIn.SummaryTaskPane.Visible = true; });
            // The details button on the summary page moves the user from the summary pane to the
            // analyzer pane.
            outlook.ClickPageButton(outlook.AddIn.SummaryTaskPaneControl, "details-btn-div");
            Assert.True(outlook.WaitUntil(() => outlook.AddIn.AnalyzerTaskPane.Visible && !outlook.AddIn.SummaryTaskPane.Visible));
        }

        [Fact]
        public void MailLinkingToADeleteCategoryIsDeletedAfterAWarning()
        {
            outlook.Ui(() => outlook.Host.Select(outlook.Host.FindMail("Account verification required")));
            // The mail disappears from the host without the test answering anything, and the
            // warning it raised is found among the message boxes shown so far.
            Assert.True(outlook.WaitUntil(() => outlook.Host.FindMail("Account verification required") == null));
            Assert.Contains(Literals.Literals.deleteByCategoryMessage, outlook.AllMessageBoxes());
        }

        [Fact]
        public void MailTheServiceFlagsIsDeletedAfterTheSenderSearch()
        {
            outlook.SelectAndWait("Updated payment details");
            // Selecting one mail leads to another, "Flagged phishing", being removed. Later tests
            // in the collection no longer find that mail.
            Assert.True(outlook.WaitUntil(() => outlook.Host.FindMail("Flagged phishing") == null));
            Assert.Contains(Literals.Literals.automaticDeletionMessage, outlook.AllMessageBoxes());
        }
    }
}
