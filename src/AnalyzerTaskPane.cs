/*
 * Drives an HTML panel, hosted in a WinForms WebBrowser, that shows the analysis of one Outlook
 * mail: its links, domains, a sender-history line and a summary verdict. The constructor only
 * starts navigation. Once DocumentCompleted fires for the real page, the pane keeps the document
 * and its empty markup, and subscribes to Application.AdvancedSearchComplete. InitializeAddin
 * builds EmailProperties, fills the tables, checks domain categories and starts a sender search on
 * another thread. Completion of that search shows the seen count and the summary, then starts an
 * item search whose hits are deleted. The per-mail state lives in _emailProperties, _summary and
 * four flags, which ClearAnalyzerTaskPane resets before the next mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using OutlookAddIn_VSTO.Models;
using static OutlookAddIn_VSTO.Helpers.OutlookHelperFunctions;
using static OutlookAddIn_VSTO.Helpers.OutlookAPIFunctions;
using OutlookAddIn_VSTO.Helpers;
using System.Text.RegularExpressions;
using static HtmlAgilityPack.HtmlDocument;
using System.Diagnostics;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn_VSTO.Literals;
using Microsoft.Office.Tools.Outlook;

namespace OutlookAddIn_VSTO
{
    public partial class AnalyzerTaskPane : UserControl
    {
        /// <summary>
        /// Caption for every message box this pane shows; the parameterless constructor leaves it
        /// null.
        /// </summary>
        string _addInDisplayName;

        /// <summary>
        /// The mail under analysis. Each InitializeAddin call replaces it, and the search handlers,
        /// report requests and summary steps read it; it stays null until InitializeAddin first
        /// gets past the settings check.
        /// </summary>
        EmailProperties _emailProperties;
        /// <summary>
        /// Holds the flags that decide the verdict. It is recreated in each constructor and in
        /// ClearAnalyzerTaskPane, so flags from one mail do not carry into the next.
        /// </summary>
        SummaryProperties _summary;
        /// <summary>
        /// Taken when the page has loaded (the engine gives no document before), together with the
        /// page's empty state that ClearAnalyzerTaskPane puts back.
        /// </summary>
        System.Windows.Forms.HtmlDocument webBrowserDocument;
        /// <summary>
        /// Captured before UpdateHtmlTexts first runs, so it holds the page's own text; the
        /// literals have to be applied again after every restore.
        /// </summary>
        string emptyPageHtml;

        /// <summary>
        /// True once the page has loaded, so the pane can be cleared and filled.
        /// </summary>
        public bool IsAnalyzerTaskPaneReady { get; private set; } = false;

        #region Constructor

        /// <summary>
        /// Only starts the navigation. The page loads asynchronously, so the document cannot be
        /// used until DocumentCompleted sets IsAnalyzerTaskPaneReady. Any exception, including one
        /// from InitializeComponent, is logged and swallowed, and the pane may then never become
        /// ready.
        /// </summary>
        public AnalyzerTaskPane()
        {
            try
            {
                InitializeComponent();
                _summary = new SummaryProperties();
                this.WebBrowserAnalyserTaskPane.Navigate(AddInSettings.Settings.AnalyserTaskPaneHtmlUri);
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.AnalyserTaskPane Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Same as the parameterless constructor, but also keeps the display name that titles the
        /// message boxes.
        /// </summary>
        public AnalyzerTaskPane(String displayName)
        {
            try
            {
                InitializeComponent();
                _summary = new SummaryProperties();
                this._addInDisplayName = displayName;
                this.WebBrowserAnalyserTaskPane.Navigate(AddInSettings.Settings.AnalyserTaskPaneHtmlUri);
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.AnalyserTaskPane Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the localized headings, table headers and button label from Literals into fixed
        /// element ids. GetElementById returns null for an id the page lacks, and setting InnerText
        /// on it throws. The labels after that id then stay unset, and the caller's catch, if it
        /// has one, gets the exception.
        /// </summary>
        private void UpdateHtmlTexts()
        {
            webBrowserDocument.GetElementById("add-in-error-div-header").InnerText = Literals.Literals.errorHeader;
            webBrowserDocument.GetElementById("add-in-summary-div-header").InnerText = Literals.Literals.summaryHeader;
            webBrowserDocument.GetElementById("sender-check-header").InnerText = Literals.Literals.senderCheckHeader;
            webBrowserDocument.GetElementById("domains-div-header").InnerText = Literals.Literals.domainsHeader;
            webBrowserDocument.GetElementById("domains-table-header1").InnerText = Literals.Literals.domainsTableHeader1;
            webBrowserDocument.GetElementById("domains-table-header2").InnerText = Literals.Literals.domainsTableHeader2;
            webBrowserDocument.GetElementById("links-div-header").InnerText = Literals.Literals.linksHeader;
            webBrowserDocument.GetElementById("links-div-body").InnerText = Literals.Literals.linksBodyText;
            webBrowserDocument.GetElementById("links-table-header1").InnerText = Literals.Literals.linksTableHeader1;
            webBrowserDocument.GetElementById("links-table-header2").InnerText = Literals.Literals.linksTableHeader2;
            webBrowserDocument.GetElementById("links-div-nolink-header").InnerText = Literals.Literals.noLinksHeader;
            webBrowserDocument.GetElementById("links-div-nolink-body").InnerText = Literals.Literals.noLinksBodyText;
            webBrowserDocument.GetElementById("report-request-btn").InnerText = Literals.Literals.reportBtnLabel;
        }

        /// <summary>
        /// Per-mail guards for the two request buttons. They are set by the click handler and
        /// cleared only by ClearAnalyzerTaskPane.
        /// </summary>
        private bool isReportedButtonClicked = false;
        private bool isSafeSenderButtonCliked = false;
        /// <summary>
        /// Attached to the whole document, so it runs for every click anywhere on the page and
        /// picks an action from the id of the active element; clicks elsewhere do nothing.
        /// </summary>
        private void WebBrowserAnalyserTaskPane_Click(object sender, HtmlElementEventArgs e)
        {
            try
            {
                // ActiveElement is the element under the click. Each button acts at most once per
                // mail, but the flag is set only after the call returns. If the call throws, the
                // catch below logs it and the flag stays false.
                if (isReportedButtonClicked == false && webBrowserDocument.ActiveElement.Id == "report-request-btn-div")
                {
                    // Passes false, so the outcome appears only in the page label and not in a
                    // message box. The method rethrows on failure, and the exception ends up in
                    // the catch below.
                    ReportEmailAndSendNotificationEmail(false);

                    isReportedButtonClicked = true;
                }

                if (isSafeSenderButtonCliked == false && webBrowserDocument.ActiveElement.Id == "safe-sender-request-btn-div")
                {
                    ReportEmailToAddSenderToSafeSenderList();

                    isSafeSenderButtonCliked = true;
                }

                // Hides only the info notice. The summary and body that ShowInfoToUserOnTaskPane
                // hid stay hidden.
                if (webBrowserDocument.ActiveElement.Id == "add-in-info-close-btn-div")
                    webBrowserDocument.GetElementById("add-in-info-div").Style = "display: none;";
            }
            catch (Exception ee)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.webBrowserTaskPane_Click Function - Exception: " + ee.Message + (ee.InnerException != null ? " - Inner Exception: " + ee.InnerException.Message : ""));
            }
        }
        private void WebBrowserAnalyserTaskPane_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Refreshed on every completed navigation, the blank page included, because the check
            // below reads its Url.
            webBrowserDocument = WebBrowserAnalyserTaskPane.Document;
            // The about:blank page has an AbsolutePath of "blank"; skipping it means only the real
            // panel page is used.
            if (webBrowserDocument.Url.AbsolutePath != "blank")
            {
                webBrowserDocument.Click += WebBrowserAnalyserTaskPane_Click;
                // Taken before any literals or mail data are written, so writing it back gives a
                // pane with no rows and no result labels.
                emptyPageHtml = webBrowserDocument.Body.InnerHtml;
                UpdateHtmlTexts();
                // Subscribing only once the document exists means the search handlers never run
                // against a null webBrowserDocument.
                Globals.ThisAddIn.Application.AdvancedSearchComplete += Application_AdvancedSearchComplete;
                // Set last, after the texts are in place. Callers check this before clearing or
                // filling the pane.
                IsAnalyzerTaskPaneReady = true;
            }
        }

        /// <summary>
        /// Analyses the given mail, or the selected one, into this pane: links, domains, the
        /// delete-category check, then the sender search in the background.
        /// </summary>
        public void InitializeAddin(MailItem mailItem = null)
        {
            try
            {
                if (!Globals.ThisAddIn.AreSettingsLoaded)
                {
                    // ShowErrorOnTaskPane writes the message to the summary pane as well as to
                    // this page, and hides this page's body.
                    ShowErrorOnTaskPane(Literals.Literals.gettingSettingsErrorMessage);
                    return;
                }
                // Get properties from selected email
                _emailProperties = new EmailProperties(mailItem ?? GetCurrentItem());

                // The tables are drawn before the category check. That check reads
                // _emailProperties.domains and may delete the current item before the background
                // search is even started.
                ShowLinksOnTaskPane(_emailProperties.links);

                ShowDomainsOnTaskPane(_emailProperties.domains);

                // The combined result drives the top verdict, while the check sets the separate
                // harmful and notification flags itself. Next, the sender search runs on a new
                // thread, with first_time_seen as the window in days; its result comes back
                // through Application_AdvancedSearchComplete.
                _summary.IsAnyDomainInHarmfulOrNotificationCategory = CheckDomainsForHarmfulAndNotificationCatagories();

                // Set off a new thread to create query and perform search
                new System.Threading.Thread(() => CreateQueryStringAndPerformSearch(SearchMode.SearchBySender, _emailProperties.sender.email, AddInSettings.Settings.first_time_seen)).Start();   
            }
            catch (Exception ee)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.webBrowserTaskPane_DocumentCompleted Function - Exception: " + ee.Message + (ee.InnerException != null ? " - Inner Exception: " + ee.InnerException.Message : ""));
            }
            finally
            {
                // The else binds to the inner if. The pane is hidden only when it exists and
                // there is no sender address, as after the early return for unloaded settings,
                // which leaves no properties.
                if (Globals.ThisAddIn.SummaryTaskPane != null)
                    if (_emailProperties?.sender.email != null)
                    {
                        UpdateHtmlTexts();
                        Globals.ThisAddIn.SummaryTaskPane.Visible = true;
                    }   
                else
                        Globals.ThisAddIn.SummaryTaskPane.Visible = false;
            }
        }

        /// <summary>
        /// Sends the current mail's report through ReportEmail and shows the outcome in the report
        /// label. A response of exactly {"doc":0} shows reportingAgainMessage and sends no forward.
        /// Any other response forwards the mail when a forwarding address is set, then shows
        /// afterReportMessage. The first flag adds a message box for calls from the summary pane.
        /// On failure the error text is shown and the exception is rethrown, so callers must catch
        /// it.
        /// </summary>
        public void ReportEmailAndSendNotificationEmail(bool isFunctionCalledFromSummaryTaskPane = false, bool isReportedByUser = true, string reportReason = "")
        {
            try
            {
                if (ReportEmail(_emailProperties).Equals("{\"doc\":0}"))
                {
                    webBrowserDocument.GetElementById("report-request-label").InnerHtml = $@"<br><div class=""cc-result2-section cc-text2-section""> <p class=""cc-text-success"">{Literals.Literals.reportingAgainMessage}</p></div>";
                    if (isFunctionCalledFromSummaryTaskPane)
                        MessageBox.Show (Literals.Literals.reportingAgainMessage, _addInDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // An empty forwarEmail setting turns forwarding off; reportReason is used only
                    // by this forward.
                    if (AddInSettings.Settings.forwarEmail != "")
                        CreateAndSendEmailItem(AddInSettings.Settings.subjectPrefix, AddInSettings.Settings.forwarEmail, reportReason);
                    
                    webBrowserDocument.GetElementById("report-request-label").InnerHtml = $@"<br><div class=""cc-result2-section cc-text2-section""> <p class=""cc-text-success"">{AddInSettings.Settings.afterReportMessage}</p></div>";
                    if (isFunctionCalledFromSummaryTaskPane)
                        MessageBox.Show(AddInSettings.Settings.afterReportMessage, _addInDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // Hidden in both branches, so the button cannot be pressed a second time on this
                // page after a response.
                webBrowserDocument.GetElementById("report-request-btn-div").Style = "display: none";
            }
            catch (Exception e)
            {
                // The button is hidden on failure too, so a failed report cannot be retried from
                // this page until it is cleared.
                webBrowserDocument.GetElementById("report-request-label").InnerHtml = $@"<br><div class=""cc-result2-section cc-text2-section""> <p class=""cc-text-danger"">{ Literals.Literals.reportingErrorMessage}</p></div>";
                webBrowserDocument.GetElementById("report-request-btn-div").Style = "display: none";
                if (isFunctionCalledFromSummaryTaskPane)
                    MessageBox.Show(Literals.Literals.reportingErrorMessage, _addInDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.ReportEmailAndSendNotificationEmail Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
                throw;
            }
        }

        /// <summary>
        /// Same pattern as the report request, but without message boxes or forwarding. A response
        /// of exactly {"doc":0} selects addingAgainAsSafeSenderMessage, and any other response
        /// selects afterAddingAsSafeSenderMessage. On failure it shows the error label, hides the
        /// button and rethrows.
        /// </summary>
        public void ReportEmailToAddSenderToSafeSenderList()
        {
            try
            {
                if (SafeSenderRequest(_emailProperties).Equals("{\"doc\":0}"))
                    webBrowserDocument.GetElementById("safe-sender-request-label").InnerHtml = $@"<br><div class=""cc-result2-section cc-text2-section""> <p class=""cc-text-success"">{Literals.Literals.addingAgainAsSafeSenderMessage }</p></div>";
                else
                    webBrowserDocument.GetElementById("safe-sender-request-label").InnerHtml = $@"<br><div class=""cc-result2-section cc-text2-section""> <p class=""cc-text-success"">{Literals.Literals.afterAddingAsSafeSenderMessage}</p></div>";

                webBrowserDocument.GetElementById("safe-sender-request-btn-div").Style = "display: none";
            }
            catch (Exception e)
            {
                webBrowserDocument.GetElementById("safe-sender-request-label").InnerHtml = $@"<br><div class=""cc-result2-section cc-text2-section""> <p class=""cc-text-danger"">{Literals.Literals.addingAsSafeSenderErrorMessage }</p></div>";
                webBrowserDocument.GetElementById("safe-sender-request-btn-div").Style = "display: none";
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.ReportEmailToAddSenderToSafeSenderList Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
                throw;
            }
        }

        /// <summary>
        /// Puts the page back to its empty state and resets the per-mail flags, so the pane can
        /// show the next mail.
        /// </summary>
        public void ClearAnalyzerTaskPane()
        {
            try
            {
                // Replacing the body drops every row, label and display style set for the previous
                // mail in one step.
                webBrowserDocument.Body.InnerHtml = emptyPageHtml;
                // Needed because emptyPageHtml holds the page's own text, not the literals.
                UpdateHtmlTexts();
                _summary = new SummaryProperties();
                isReportedButtonClicked = false;
                isSafeSenderButtonCliked = false;
                // Resetting the search stage flags lets Application_AdvancedSearchComplete handle
                // the next mail's searches; without this, their results would be ignored.
                // _emailProperties is kept until InitializeAddin replaces it.
                isSenderSearchCompleted = false;
                isItemSearchCompleted = false;
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyzerTaskPane.ClearAnalyzerTaskPane Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Shows a notice in place of the analysis; with UpgradeToViewSettings the body with links
        /// and domains is hidden too.
        /// </summary>
        public void ShowInfoToUserOnTaskPane(string message, string header, bool canCloseHeaderInfo = true, bool UpgradeToViewSettings = false)
        {
            try
            {
                // InnerText is used, so the header and message show as plain text and any markup
                // in them is not rendered.
                webBrowserDocument.GetElementById("add-in-info-div-header").InnerText = header;
                webBrowserDocument.GetElementById("add-in-info-result-div").InnerText = message;
                // The close button is shown or hidden here; when shown, the click handler hides
                // the notice.
                webBrowserDocument.GetElementById("add-in-info-close-btn-div").Style = canCloseHeaderInfo ? "display: inline;" : "display: none;";
                webBrowserDocument.GetElementById("add-in-info-div").Style = "display: block;";
                webBrowserDocument.GetElementById("add-in-summary-div").Style = "display: none;";
                if (UpgradeToViewSettings)
                    webBrowserDocument.GetElementById("add-in-body").Style = "display: none;";
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyzerTaskPane.ShowInfoToUserOnTaskPane Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Shows the message on the summary pane first, then in this page's error block, and hides
        /// the summary. The links and domains body is hidden too unless hideTaskPaneBody is false;
        /// search errors pass false so tables already drawn stay visible. If the page has no error
        /// result element, only the summary pane gets the message.
        /// </summary>
        private void ShowErrorOnTaskPane(string message, bool hideTaskPaneBody = true)
        {
            try
            {
                // If this throws, the catch logs it and this page shows nothing.
                Globals.ThisAddIn.SummaryTaskPaneControl.ShowErrorOnSummaryTaskPane(message);

                HtmlElement _divErrorResult = webBrowserDocument.GetElementById("add-in-error-result-div");
                if (_divErrorResult != null)
                {
                    _divErrorResult.InnerText = message;
                    webBrowserDocument.GetElementById("add-in-summary-div").Style = "display: none;";
                    webBrowserDocument.GetElementById("add-in-error-div").Style = "display: inline;";
                    if (hideTaskPaneBody)
                        webBrowserDocument.GetElementById("add-in-body").Style = "display: none;";
                }
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.ShowErrorOnTaskPane Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Pushes _summary to the summary pane, then writes one verdict into this page, chosen by
        /// fixed priority. The order is: listed domain category, sender in exception list, metadata
        /// problems, hidden links, suspicious words, awareness, no links or attachments, sender
        /// seen before, and otherwise the default warning.
        /// </summary>
        private void ShowAddInSummaryOnTaskPane()
        {
            try
            {
                Globals.ThisAddIn.SummaryTaskPaneControl.UpdateSummaryForSelectedMessage(_summary);

                // Paired with flags by index, so both arrays must keep the same order and length.
                string[] fields = 
                { 
                    Literals.Literals.summaryReason_isSPFFail, 
                    Literals.Literals.summaryReason_areToAndFromSame,
                    Literals.Literals.summaryReason_isFromReplyToMismatchTagExist,
                    Literals.Literals.summaryReason_areToAndCcEmpty,
                    Literals.Literals.summaryReason_isSuspiciousCharacterInFromOrToFieldsExist,
                    Literals.Literals.summaryReason_isSuspiciousCharacterInDomainExist,
                    Literals.Literals.summaryReason_isSenderInfoMismatchTagExist,
                    Literals.Literals.summaryReason_isLinkSenderDomainMismatchTagExist
                };

                var flags = new[]
                {
                    _summary.IsSPFFail,
                    _summary.AreToAndFromSame,
                    _summary.IsFromReplyToMismatchTagExist,
                    _summary.AreToAndCcEmpty,
                    _summary.IsSuspiciousCharacterInFromOrToFieldsExist,
                    _summary.IsSuspiciousCharacterInDomainExist,
                    _summary.IsSenderInfoMismatchTagExist,
                    _summary.IsLinkSenderDomainMismatchTagExist
                };

                string result = "";

                // Joins the names of the set flags with ", " before the second and later ones.
                // With IsSPFFail and AreToAndCcEmpty set, result becomes fields[0], then ", " and
                // fields[3].
                for (int i = 0; i < flags.Length; i++)
                    result += flags[i] ? (result != "" ? ", " : "") + fields[i] : "";

                HtmlElement _divResult = webBrowserDocument.GetElementById("add-in-summary-result-div");
                if (_divResult != null){
                    // Domain categories outrank the exception list, so a known sender whose mail
                    // has a listed domain still gets the suspicious-links verdict.
                    if (_summary.IsAnyDomainInHarmfulOrNotificationCategory){
                        _divResult.InnerHtml = $@"<p class=""cc-text-danger"">{Literals.Literals.summarySuspiciousLinks}</p>";
                    }
                    else if (_summary.IsSenderInExceptionList)
                    {
                        _divResult.InnerHtml = $@"<p class=""cc-text-success"">{Literals.Literals.summaryKnownSender}</p>";
                    }                    
                    else if (_summary.IsSPFFail ||
                                _summary.AreMismatchTagsExist ||
                                _summary.AreToAndFromSame ||
                                _summary.IsFromReplyToMismatchTagExist ||
                                _summary.AreToAndCcEmpty ||
                                _summary.IsSuspiciousCharacterInFromOrToFieldsExist ||
                                _summary.IsSuspiciousCharacterInDomainExist)
                    {
                        // The branch needs both mismatch tags through AreMismatchTagsExist, but
                        // result names each tag that is set on its own. So with SPF failing and
                        // one tag set, both names appear in the reason.
                        _divResult.InnerHtml = $@"<p class=""cc-text-critical"">{Literals.Literals.summaryCriticalMetadata}</p><p class=""cc-text-critical"">{Literals.Literals.summaryReason}: {result}</p>";
                    }
                    else if (_summary.IsAnyLinksNameAndHrefDifferent){
                        _divResult.InnerHtml = $@"<p class=""cc-text-critical"">{Literals.Literals.summaryHiddenLink}</p>";
                    }
                    else if (_summary.IsSuspiciousWordExist){
                        _divResult.InnerHtml = $@"<p class=""cc-text-warning"">{Literals.Literals.summarySuspiciousWords}</p>";
                    }
                    else if (_summary.IsMailForAwareness){
                        _divResult.InnerHtml = $@"<p class=""cc-text-warning"">{Literals.Literals.summaryAwareness}</p>";
                    }
                    else if (_summary.AreAttachmentAndLinkNotExist){
                        _divResult.InnerHtml = $@"<p class=""cc-text-success"">{Literals.Literals.summaryNoLinkAndAttachment}</p>";
                    }
                    else if (_summary.IsAnyEmailReceivedFromThisSenderBefore){
                        _divResult.InnerHtml = $@"<p>{Literals.Literals.summaryEmailReceivedBefore}</p>";
                    }
                    else{
                        // Reached when no earlier flag is set, for example a mail with links from
                        // a sender found at most once in the search window.
                        _divResult.InnerHtml = $@"<p class=""cc-text-warning"">{Literals.Literals.summaryLastMessage}</p>";
                    }
                }
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.ShowAddInSummaryOnTaskPane Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Appends one row per link to the first tbody of links-table: the HTML-encoded name in a
        /// fixed 100px wrapping cell and the encoded href beside it. Rows are only added, never
        /// removed, so the table relies on ClearAnalyzerTaskPane between mails. An empty list hides
        /// the table and shows the no-link block; a null list throws and is logged.
        /// </summary>
        private void ShowLinksOnTaskPane(List<LinkType> links)
        {
            try
            {
                if (links.Count != 0)
                {
                    // Assumes the page's table has a tbody; indexing an empty collection throws
                    // and ends up in the catch.
                    HtmlElement _body = webBrowserDocument.GetElementById("links-table").GetElementsByTagName("tbody")[0];

                    foreach (LinkType link in links)
                    {
                        HtmlElement _tableTrElement = webBrowserDocument.CreateElement("TR");
                        _body.AppendChild(_tableTrElement);
                        HtmlElement _tableTdElement1 = webBrowserDocument.CreateElement("TD");
                        _tableTdElement1.InnerHtml = $@"<div style=""min-width: 100px; max-width:100px; width:100px"" class=""cc-break-word"">{System.Net.WebUtility.HtmlEncode(link.name)}</div>";
                        _tableTrElement.AppendChild(_tableTdElement1);

                        HtmlElement _tableTdElement2 = webBrowserDocument.CreateElement("TD");
                        _tableTdElement2.InnerHtml = System.Net.WebUtility.HtmlEncode(link.href);
                        _tableTrElement.AppendChild(_tableTdElement2);
                    }
                    webBrowserDocument.GetElementById("links-div-nolink").Style = "display: none;";
                    webBrowserDocument.GetElementById("links-div").Style = "display: inline;";
                }
                else
                {
                    webBrowserDocument.GetElementById("links-div").Style = "display: none;";
                    webBrowserDocument.GetElementById("links-div-nolink").Style = "display: inline;";
                }
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.ShowLinksOnTaskPane Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Builds the domain table the same way, with the domain in the narrow cell and its
        /// category in a wrapping cell, both HTML-encoded. With no domains nothing is changed, and
        /// the domain block keeps the display the page gives it.
        /// </summary>
        private void ShowDomainsOnTaskPane(List<DomainType> domains)
        {
            try
            {
                if (domains.Count != 0)
                {
                    HtmlElement _body = webBrowserDocument.GetElementById("domains-table").GetElementsByTagName("tbody")[0];

                    foreach (DomainType domain in domains)
                    {
                        HtmlElement _tableTrElement = webBrowserDocument.CreateElement("TR");
                        _body.AppendChild(_tableTrElement);
                        HtmlElement _tableTdElement1 = webBrowserDocument.CreateElement("TD");
                        _tableTdElement1.InnerHtml = $@"<div style=""min-width: 100px; max-width:100px; width:100px"" class=""cc-break-word"">{System.Net.WebUtility.HtmlEncode(domain.domain)}</div>";
                        _tableTrElement.AppendChild(_tableTdElement1);

                        HtmlElement _tableTdElement2 = webBrowserDocument.CreateElement("TD");
                        _tableTdElement2.InnerHtml = $@"<div class=""cc-break-word"">{System.Net.WebUtility.HtmlEncode(domain.category)}</div>";
                        _tableTrElement.AppendChild(_tableTdElement2);
                    }
                    // The divider line and the block are shown only when at least one row was
                    // added.
                    webBrowserDocument.GetElementById("domains-div-line").Style = "display: block;";
                    webBrowserDocument.GetElementById("domains-div").Style = "display: inline;";
                }
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.ShowDomainsOnTaskPane Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// Compares each domain's category with the deleteCategories and notifyCategories settings,
        /// ignoring case through ToLower, so a category "Phishing" matches a setting "phishing". A
        /// delete match with deleteEmailsBasedOnCategories on warns the user and deletes
        /// CurrentItem. It returns true if either list matched. If an exception occurs first, the
        /// method returns what was found so far and leaves both _summary flags unchanged.
        /// </summary>
        private bool CheckDomainsForHarmfulAndNotificationCatagories()
        {
            bool _isAnyDomainInDeleteCategories = false;
            bool _isAnyDomainInNotifyCategories = false;
            try
            {
                foreach (DomainType domain in _emailProperties.domains)
                {
                    // A null category on a domain makes ToLower throw, which ends the whole check
                    // in the catch.
                    foreach (string category in AddInSettings.Settings.deleteCategories)
                        if (domain.category.ToLower() == category.ToLower())
                            if (!_isAnyDomainInDeleteCategories)
                                _isAnyDomainInDeleteCategories = true;
                    
                    foreach (string category in AddInSettings.Settings.notifyCategories)
                        if (domain.category.ToLower() == category.ToLower())
                            if (!_isAnyDomainInNotifyCategories)
                                _isAnyDomainInNotifyCategories = true;
                }

                if (_isAnyDomainInDeleteCategories && AddInSettings.Settings.deleteEmailsBasedOnCategories)
                {
                    MessageBox.Show(Literals.Literals.deleteByCategoryMessage, _addInDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // The delete runs before the background search is started in InitializeAddin.
                    CurrentItem.Delete();
                }
                _summary.IsAnyDomainInHarmfulCategory = _isAnyDomainInDeleteCategories;
                _summary.IsAnyDomainInNotificationCategory = _isAnyDomainInNotifyCategories;
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.CheckDomainsForHarmfulAndNotificationCatagories Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
            }
            return _isAnyDomainInDeleteCategories || _isAnyDomainInNotifyCategories;
        }


        /// <summary>
        /// Builds a filter from the mode, the value to match and a day window, then starts an
        /// Outlook advanced search under this pane's prefix; its results arrive in
        /// Application_AdvancedSearchComplete. An empty filter starts nothing, so no completion
        /// event comes, and for the sender mode the seen count and summary are then never drawn.
        /// </summary>
        private void CreateQueryStringAndPerformSearch(SearchMode searchMode, string evaluationString = "", int daysNumberToSearch = 0)
        {
            try
            { 
                string _filterForSearch = CreateFilterStringForSearch(searchMode, evaluationString, daysNumberToSearch);

                if (_filterForSearch != "")
                    RunAdvancedSearch(_emailProperties._user, _filterForSearch, searchMode, searchTagPrefix);
            }
            catch (Exception ee)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.CreateQueryStringAndPerformSearch Function - Exception: " + ee.Message + (ee.InnerException != null ? " - Inner Exception: " + ee.InnerException.Message : ""));

                // Only a failed sender search is shown to the user, and the body stays visible; a
                // failed item search is only logged.
                if (searchMode == SearchMode.SearchBySender)
                    ShowErrorOnTaskPane("CreateQueryStringAndPerformSearch Function - Exception: " + ee.Message + (ee.InnerException != null ? " - Inner Exception: " + ee.InnerException.Message : ""), false);
            }
        }

        /// <summary>
        /// Fills the sender-check line from a template with {monthNumber}, {senderEmail} and
        /// {itemCount} placeholders. timeInterval is in days, and integer division turns it into
        /// whole months: 90 gives 3, 45 gives 1, under 30 gives 0. A count of 0 uses the
        /// not-received text; any other value, including the -1 passed after a failure, uses the
        /// received text.
        /// </summary>
        private void ShowSeenCountOnTaskPane(int itemCount = 0, string senderEmail = "" , int timeInterval = 0)
        {
            try
            {
                int _monthNumber = timeInterval / 30;
                HtmlElement _divResult = webBrowserDocument.GetElementById("sender-check");

                // Encoded because the address goes into InnerHtml.
                string _encodedSenderEmail = System.Net.WebUtility.HtmlEncode(senderEmail);
                if (itemCount == 0)
                    _divResult.InnerHtml = Literals.Literals.senderCheckNotReceivedMessage.Replace("{monthNumber}", _monthNumber.ToString()).Replace("{senderEmail}", _encodedSenderEmail);
                else
                    _divResult.InnerHtml = Literals.Literals.senderCheckReceivedMessage.Replace("{monthNumber}", _monthNumber.ToString()).Replace("{senderEmail}", _encodedSenderEmail).Replace("{itemCount}", itemCount.ToString());

                // When an inspector window is active and has a wrapper, that window's own analyser
                // pane is made visible, but only for a mail with an EntryID, which Outlook assigns
                // once an item is saved. A current item that is not a MailItem makes selectedItem
                // null, and the catch logs it.
                if (Globals.ThisAddIn.Application.ActiveInspector() != null && Globals.ThisAddIn.InspectorWrappers.Count != 0 &&
                Globals.ThisAddIn.InspectorWrappers.TryGetValue(Globals.ThisAddIn.Application.ActiveInspector(), out InspectorWrapper inspectorWrapper))
                {
                    var selectedItem = Globals.ThisAddIn.Application.ActiveInspector().CurrentItem as MailItem;
                    if (selectedItem.EntryID != null && selectedItem.EntryID != "")
                        inspectorWrapper.InspectorAnalyserTaskPane.Visible = true;
                }
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.ShowSeenCountOnTaskPane Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));

            }
        }

        /// <summary>
        /// Turns the email properties and tags into _summary flags, then draws the summary. It runs
        /// from the finally of GetMailCountFromSearchResultAndShowOnTaskPane, after the seen count
        /// and tags are refreshed, so the tag flags reflect the sender search. Any exception logs
        /// and shows an error, keeping the body visible.
        /// </summary>
        private void AnalyzeMailPropertiesForSummary()
        {
            try
            {
                _summary.IsSenderInExceptionList = _emailProperties.isSenderSafe;
                // The spf property is true on a pass, so its negation marks a failure.
                _summary.IsSPFFail = !_emailProperties.spf;
                // With no links and no attachments, the link checks are skipped, and
                // IsThereAnyLink and IsAnyLinksNameAndHrefDifferent keep their current values.
                if (_emailProperties.links.Count == 0 && _emailProperties.attachments.Count == 0)
                {
                    _summary.AreAttachmentAndLinkNotExist = true;
                }
                else
                {
                    _summary.AreAttachmentAndLinkNotExist = false;
                    _summary.IsThereAnyLink = _emailProperties.links.Count != 0;
                    // A link counts as hidden when its visible name contains a web, ftp or file
                    // address and neither the name nor the href contains the other. Text that is
                    // one address pointing at a different address counts, and plain text like
                    // "Click here" never does.
                    Regex regex = new Regex(@"\b(https?|ftp|file):\/\/[-A-Z0-9+&@#\/%?=~_|!:,.;]*[-A-Z0-9+&@#\/%=~_|]\b", RegexOptions.IgnoreCase);
                    foreach (var link in _emailProperties.links)
                    {
                        if (regex.Matches(link.name).Count != 0 && !link.name.Contains(link.href) && !link.href.Contains(link.name))
                            _summary.IsAnyLinksNameAndHrefDifferent = true;
                    }
                }

                // The guard skips the scan once a picture link has been found for this summary.
                // Each link's host is lowercased and looked up in exceptBodyDomains, and any host
                // outside the list sets the flag. new Uri throws on a relative or malformed link,
                // which ends the whole method in the catch.
                if (_emailProperties.pictures.Count != 0 && !_summary.IsAnyPictureWithLinkExist)
                {
                    foreach (var picture in _emailProperties.pictures)
                    {
                        foreach (var link in picture.links)
                        {
                            string host = new Uri(link).Host.ToLower();
                            if (!AddInSettings.Settings.exceptBodyDomains.Contains(host)){ 
                                _summary.IsAnyPictureWithLinkExist = true;
                            }
                        }
                    }
                }
                // A count of 1 is not treated as seen before; at least 2 hits in the search window
                // are needed.
                _summary.IsAnyEmailReceivedFromThisSenderBefore = _emailProperties.sender.seen_count_in_time_period > 1;
                _summary.IsSenderInfoMismatchTagExist = _emailProperties.tags.sender_info_mismatch;
                _summary.IsLinkSenderDomainMismatchTagExist = _emailProperties.tags.link_sender_domain_mismatch;
                _summary.IsSuspiciousAttachmentExisted = _emailProperties.tags.suspicious_attachments.Count != 0 || _emailProperties.tags.suspicious_attachments_by_commands.Count != 0;
                // True only when both mismatch tags are set; the verdict's metadata branch uses
                // this combined value.
                _summary.AreMismatchTagsExist = (_summary.IsSenderInfoMismatchTagExist && _summary.IsLinkSenderDomainMismatchTagExist);
                _summary.IsSuspiciousWordExist = _emailProperties.suspicious_words.Count != 0;
                _summary.AreToAndFromSame = _emailProperties.tags.to_and_from_same;
                _summary.IsFromReplyToMismatchTagExist = _emailProperties.tags.from_reply_to_mismatch;
                _summary.AreToAndCcEmpty = _emailProperties.tags.to_and_cc_empty;
                _summary.IsSuspiciousCharacterInDomainExist = _emailProperties.tags.suspicious_character_in_domain.Count != 0;
                _summary.IsSuspiciousCharacterInFromOrToFieldsExist = _emailProperties.tags.suspicious_character_in_from_to.Count != 0;

                ShowAddInSummaryOnTaskPane();
            }
            catch (Exception ee)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.AnalyzeMailPropertiesForSummary Function - Exception: " + ee.Message + (ee.InnerException != null ? " - Inner Exception: " + ee.InnerException.Message : ""));
                ShowErrorOnTaskPane("AnalyzeMailPropertiesForSummary Function - Exception: " + ee.Message + (ee.InnerException != null ? " - Inner Exception: " + ee.InnerException.Message : ""), false);
            }
        }

        /// <summary>
        /// Stores the sender-search hit count on the sender, rebuilds MailTags from the updated
        /// properties and shows the count. On failure it shows the line again with -1 and rethrows.
        /// The finally still draws the summary, and the rethrown exception reaches the completion
        /// handler's catch, so the item search is not started for that mail.
        /// </summary>
        private void GetMailCountFromSearchResultAndShowOnTaskPane(int itemCount = 0)
        {
            try
            {
                _emailProperties.sender.seen_count_in_time_period = itemCount;
                // Built after the count is stored, so MailTags receives the updated sender
                // properties.
                _emailProperties.tags = new MailTags(_emailProperties);

                ShowSeenCountOnTaskPane(itemCount, _emailProperties.sender.email, AddInSettings.Settings.first_time_seen);
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.GetMailCountFromSearchResultAndShowOnTaskPane Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
                ShowSeenCountOnTaskPane(-1, _emailProperties.sender.email, AddInSettings.Settings.first_time_seen);
                throw;
            }
            finally
            {
                AnalyzeMailPropertiesForSummary();
            }
        }

        /// <summary>
        /// Asks GetItemsToBeDeleted for the value to match and starts the item search over
        /// clientDeletePeriod months of 30 days each: a setting of 2 searches 60 days. It is called
        /// from the completion handler right after the sender stage; failures are only logged.
        /// </summary>
        private void CheckAPIForItemsToBeDeleted()
        {
            try
            {
                string _filterString = GetItemsToBeDeleted();
                CreateQueryStringAndPerformSearch(SearchMode.SearchByItem, _filterString , AddInSettings.Settings.clientDeletePeriod * 30);
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.CheckAPIForItemsToBeDeleted Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Stage flags for the two searches of the current mail. Application_AdvancedSearchComplete
        /// sets them, and ClearAnalyzerTaskPane resets them.
        /// </summary>
        bool isSenderSearchCompleted = false;
        bool isItemSearchCompleted = false;
        /// <summary>
        /// A new random GUID per pane, written as 32 hex digits without dashes by the "N" format.
        /// </summary>
        readonly string searchTagPrefix = Guid.NewGuid().ToString("N");


        /// <summary>
        /// Handles every finished search, but acts only on this pane's two searches and only in
        /// order. The sender search must finish first and then starts the item search. Both flags
        /// are set here and reset only by ClearAnalyzerTaskPane, so each stage runs at most once per
        /// mail. A search counts as one of these only when its Tag is this pane's prefix and the
        /// SearchMode name, as every pane and the tracking timer get every finished search.
        /// </summary>
        private void Application_AdvancedSearchComplete(Search SearchObject)
        {
            // Taken before the try so the finally can release the collection whatever happens.
            var items = SearchObject.Results;

            try
            {
                if (isSenderSearchCompleted == false) 
                {
                    
                    if (SearchObject.Tag == searchTagPrefix + SearchMode.SearchBySender)
                    {
                        // Set before the work below, so a second completion with the same tag is
                        // ignored even if this stage throws.
                        isSenderSearchCompleted = true;
                        GetMailCountFromSearchResultAndShowOnTaskPane(items.Count);
                        // The item search starts only here, after the sender stage has drawn the
                        // count and summary.
                        CheckAPIForItemsToBeDeleted();
                    }
                }
                else if (isSenderSearchCompleted == true && isItemSearchCompleted == false)
                {
                    if (SearchObject.Tag == searchTagPrefix + SearchMode.SearchByItem)
                    {
                        isItemSearchCompleted = true;

                        // One warning box covers all hits; each item is then logged by subject and
                        // deleted without asking again.
                        if (items.Count > 0)
                        {
                            MessageBox.Show(Literals.Literals.automaticDeletionMessage, _addInDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            foreach (MailItem item in items)
                                {
                                Globals.ThisAddIn.Logger.Debug("Item deleted. Subject: " + item.Subject);
                                    item.Delete();
                                }   
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.Logger.Error("AnalyserTaskPane.Application_AdvancedSearchComplete Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""));
                // Only sender-search failures reach the page, and the body stays visible.
                if (SearchObject.Tag == searchTagPrefix + SearchMode.SearchBySender)
                    ShowErrorOnTaskPane("Application_AdvancedSearchComplete Function - Exception: " + e.Message + (e.InnerException != null ? " - Inner Exception: " + e.InnerException.Message : ""), false);
                }
            finally
            {
                // Drops the runtime wrapper's reference to the Results collection at once instead
                // of waiting for garbage collection.
                if (items != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(items);
            }

        }

        #endregion
    }
}
