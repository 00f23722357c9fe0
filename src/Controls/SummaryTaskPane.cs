/*
 * Shows a one-line verdict for the selected Outlook message inside an HTML page hosted in a
 * WebBrowser, and turns clicks on that page's buttons into actions on the add-in's other panes.
 * The constructor starts loading the page named in settings. Once DocumentCompleted fires, the
 * loaded document is cached in webBrowserDocument, the click handler is attached and the button
 * labels are filled in, so the update and show methods rely on the page having loaded. The summary
 * overload picks the first matching finding in a fixed priority order, writes its text and sets a
 * "cc-bg-" class taken from a configured severity or a default. The string overload shows a
 * neutral message or a separator line, and ShowErrorOnSummaryTaskPane swaps the summary block for
 * an error block. Exceptions in the click handler and the update methods are logged rather than
 * rethrown.
 */
using System;
using System.Windows.Forms;
using OutlookAddIn_VSTO.Literals;
using OutlookAddIn_VSTO.Models;

namespace OutlookAddIn_VSTO.Controls
{
    public partial class SummaryTaskPane : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Page document that every method reads elements from; it is replaced each time
        /// DocumentCompleted runs.
        /// </summary>
        public HtmlDocument webBrowserDocument;

        #region Constructor and Private and Public Methods

        public SummaryTaskPane()
        {
            InitializeComponent();

            // Navigate returns before the page has loaded, so the Document read next may not hold
            // the page's elements yet; DocumentCompleted reads it again later.
            WebBrowserSummaryTaskPane.Navigate(OutlookAddIn_VSTO.Models.AddInSettings.Settings.SummaryTaskPaneHtmlUri);

            webBrowserDocument = WebBrowserSummaryTaskPane.Document;
        }
       
        /// <summary>
        /// Overwrites both button labels with strings from Literals. GetElementById returns null
        /// for an unknown id, so if either id is missing from the page this throws, and nothing
        /// here catches it.
        /// </summary>
        private void UpdateHtmlTexts()
        {
            //update texts
            webBrowserDocument.GetElementById("details-btn").InnerText = Literals.Literals.detailsBtnLabel;
            webBrowserDocument.GetElementById("report-request-btn").InnerText = Literals.Literals.reportBtnLabel;
        }

        /// <summary>
        /// Runs for a click anywhere in the document and acts only when the active element is one
        /// of the two button wrapper divs (ids ending in "-div"), not the inner buttons whose
        /// labels UpdateHtmlTexts sets. Clicks anywhere else do nothing. A null ActiveElement ends
        /// up in the catch and is logged.
        /// </summary>
        private void WebBrowserSummaryTaskPane_Click(object sender, HtmlElementEventArgs e)
        {
            try
            {
                if (WebBrowserSummaryTaskPane.Document.ActiveElement.Id == "report-request-btn-div")
                {
                    // Calls the analyzer pane's report-and-notify method with (true, true, ""),
                    // then hides both panes.
                    Globals.ThisAddIn.AnalyzerTaskPaneControl.ReportEmailAndSendNotificationEmail(true, true, "");
                    Globals.ThisAddIn.SummaryTaskPane.Visible = false;
                    Globals.ThisAddIn.AnalyzerTaskPane.Visible = false;
                }

                // The two ids differ, so at most one of these branches runs per click; Details
                // swaps the summary pane for the analyzer pane.
                if (WebBrowserSummaryTaskPane.Document.ActiveElement.Id == "details-btn-div")
                {
                    Globals.ThisAddIn.SummaryTaskPane.Visible = false;
                    Globals.ThisAddIn.AnalyzerTaskPane.Visible = true;
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error("SummaryTaskPane.WebBrowserSummaryTaskPane_Click Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// The document, its label elements and its Click event only exist once the page has
        /// loaded, so all are taken and wired here rather than in the constructor.
        /// </summary>
        private void WebBrowserSummaryTaskPane_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webBrowserDocument = WebBrowserSummaryTaskPane.Document;
            WebBrowserSummaryTaskPane.Document.Click += this.WebBrowserSummaryTaskPane_Click;

            UpdateHtmlTexts();
        }

        /// <summary>
        /// Changes nothing unless both the result div and the pane div exist. With a summary, it
        /// hides the error block, shows the summary block and offers the Details button, then tests
        /// flags in order: attachments (suspicious or macro), harmful-category links, known sender,
        /// notification domain, attachment-analysis error, first-seen sender, form or shortener
        /// URL, any link, and otherwise the last message. For example, a known sender whose mail
        /// carries a macro attachment gets the suspicious-attachments text, because that branch is
        /// tested first. A null summary hides both buttons and leaves only a horizontal rule.
        /// </summary>
        public void UpdateSummaryForSelectedMessage(SummaryProperties summary, bool showAttachmentAnalysisInProgressMessage = false)
        {
            try
            {
                HtmlElement analyzerResultDiv = webBrowserDocument.GetElementById("add-in-summary-result-div");
                HtmlElement analyzerTaskPaneDiv = webBrowserDocument.GetElementById("add-in-summary-taskpane-div");

                if (analyzerResultDiv != null && analyzerTaskPaneDiv != null)
                {
                    if (summary != null)
                    {
                        webBrowserDocument.GetElementById("add-in-error-div").Style = "display: none;";
                        webBrowserDocument.GetElementById("add-in-summary-taskpane-div").Style = "display: block;";

                        ShowDetailsButton(true);

                        // suspicious attachment
                        if (summary.IsSuspiciousAttachmentExisted || summary.IsAnyAttachmentContainsMacro)
                        {
                            analyzerResultDiv.InnerText = (AddInSettings.Settings.summarySuspiciousAttachments);
                            // An empty severity setting gives "cc-result-section-summary-summary
                            // cc-bg-danger"; a setting of "warning" gives
                            // "cc-result-section-summary-summary cc-bg-warning". The same pattern,
                            // with its own default, repeats in each branch below.
                            analyzerTaskPaneDiv.SetAttribute("ClassName", AddInSettings.Settings.summarySuspiciousAttachmentsSeverity == "" ? "cc-result-section-summary-summary cc-bg-danger" : ("cc-result-section-summary-summary cc-bg-" + AddInSettings.Settings.summarySuspiciousAttachmentsSeverity));
                        }
                        // suspicious links
                        else if (summary.IsAnyDomainInHarmfulCategory)
                        {
                            analyzerResultDiv.InnerText = (AddInSettings.Settings.summarySuspiciousLinks);
                            analyzerTaskPaneDiv.SetAttribute("ClassName", AddInSettings.Settings.summarySuspiciousLinksSeverity == "" ? "cc-result-section-summary-summary cc-bg-danger" : ("cc-result-section-summary-summary cc-bg-" + AddInSettings.Settings.summarySuspiciousLinksSeverity));
                        }
                        // known sender
                        else if (summary.IsSenderInExceptionList)
                        {
                            analyzerResultDiv.InnerText = (AddInSettings.Settings.summaryKnownSender);
                            analyzerTaskPaneDiv.SetAttribute("ClassName", AddInSettings.Settings.summaryKnownSenderSeverity == "" ? "cc-result-section-summary-summary cc-bg-success" : ("cc-result-section-summary-summary cc-bg-" + AddInSettings.Settings.summaryKnownSenderSeverity));
                        }
                        // notification mail domain
                        else if (summary.IsAnyDomainInNotificationCategory)
                        {
                            analyzerResultDiv.InnerText = (AddInSettings.Settings.summarySuspiciousLinks);
                            // Unlike the other branches, this one reads no severity setting and
                            // always uses the warning class.
                            analyzerTaskPaneDiv.SetAttribute("ClassName", "cc-result-section-summary-summary cc-bg-warning");
                        }
                        // thereIsAnErrorOnReportFilesAnalysis
                        else if (summary.IsThereAnyErrorOnAttachmentAnalysis)
                        {
                            analyzerResultDiv.InnerText = (AddInSettings.Settings.summaryAttachmentAnalysisError);
                            analyzerTaskPaneDiv.SetAttribute("ClassName", AddInSettings.Settings.summaryAttachmentAnalysisErrorSeverity == "" ? "cc-result-section-summary-summary cc-bg-warning" : ("cc-result-section-summary-summary cc-bg-" + AddInSettings.Settings.summaryAttachmentAnalysisErrorSeverity));
                        }
                        // first mail received with links or attachments
                        else if (summary.IsThisFirstEmailReceivedFromThisSender)
                        {
                            // Inside the first-seen branch, the text and colour depend on content.
                            // A first mail with any link, attachment, form or shortener URL gets
                            // the link-or-attachment text with a warning default. A first mail
                            // with none of these gets the no-link text with a success default.
                            if (summary.IsAnyLinkOrAttachmentExisted || summary.IsThereAnyFormOrShortenerURLInFirstEmail)
                            {
                                analyzerResultDiv.InnerText = (AddInSettings.Settings.summaryFirstSeenWithLinkOrAttachment);
                                analyzerTaskPaneDiv.SetAttribute("ClassName", AddInSettings.Settings.summaryFirstSeenWithLinkOrAttachmentSeverity == "" ? "cc-result-section-summary-summary cc-bg-warning" : ("cc-result-section-summary-summary cc-bg-" + AddInSettings.Settings.summaryFirstSeenWithLinkOrAttachmentSeverity));
                            }
                            else
                            {
                                analyzerResultDiv.InnerText = (AddInSettings.Settings.summaryFirstSeenNoLinkOrAttachment);
                                analyzerTaskPaneDiv.SetAttribute("ClassName", AddInSettings.Settings.summaryFirstSeenNoLinkOrAttachmentSeverity == "" ? "cc-result-section-summary-summary cc-bg-success" : ("cc-result-section-summary-summary cc-bg-" + AddInSettings.Settings.summaryFirstSeenNoLinkOrAttachmentSeverity));
                            }
                        }
                        // form or shortener URL
                        else if (summary.IsThereAnyFormOrShortenerURL)
                        {
                            // The form-or-shortener and any-link branches set the same text and
                            // class, and both are reached only when no earlier finding matched.
                            analyzerResultDiv.InnerText = (AddInSettings.Settings.summaryEmailWithURL);
                            analyzerTaskPaneDiv.SetAttribute("ClassName", AddInSettings.Settings.summaryEmailWithURLSeverity == "" ? "cc-result-section-summary-summary cc-bg-warning" : ("cc-result-section-summary-summary cc-bg-" + AddInSettings.Settings.summaryEmailWithURLSeverity));
                        }
                        // any link
                        else if (summary.IsThereAnyLink)
                        {
                            analyzerResultDiv.InnerText = (AddInSettings.Settings.summaryEmailWithURL);
                            analyzerTaskPaneDiv.SetAttribute("ClassName", AddInSettings.Settings.summaryEmailWithURLSeverity == "" ? "cc-result-section-summary-summary cc-bg-warning" : ("cc-result-section-summary-summary cc-bg-" + AddInSettings.Settings.summaryEmailWithURLSeverity));
                        }
                        // nothing found
                        else
                        {
                            analyzerResultDiv.InnerText = (AddInSettings.Settings.summaryLastMessage);
                            analyzerTaskPaneDiv.SetAttribute("ClassName", AddInSettings.Settings.summaryLastMessageSeverity == "" ? "cc-result-section-summary-summary cc-bg-success" : ("cc-result-section-summary-summary cc-bg-" + AddInSettings.Settings.summaryLastMessageSeverity));
                        }

                        // update header with the attachment analysis in progress message
                        if (showAttachmentAnalysisInProgressMessage)
                        {
                            // Appends two spaces and the in-progress literal to whichever verdict
                            // text was chosen above, so the verdict stays visible while the
                            // attachment analysis runs.
                            analyzerResultDiv.InnerText = analyzerResultDiv.InnerText + "  " + Literals.Literals.analysisInProgress;
                        }

                    }
                    else
                    {
                        ShowDetailsButton(false);
                        ShowReportButton(false);
                        analyzerResultDiv.InnerHtml = "<hr class=\"line\" />";
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error("SummaryTaskPane.UpdateSummaryForSelectedMessage Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }

        }

        /// <summary>
        /// Used when there is no per-message summary. Both buttons are always hidden. A null or
        /// empty message leaves a separator line; any other message is shown as text with the
        /// neutral class. If the pane div is missing, SetAttribute throws and the catch logs it.
        /// </summary>
        public void UpdateSummaryForSelectedMessage(string messageToShow = "")
        {
            try
            {
                HtmlElement analyzerResultDiv = webBrowserDocument.GetElementById("add-in-summary-result-div");
                HtmlElement analyzerTaskPaneDiv = webBrowserDocument.GetElementById("add-in-summary-taskpane-div");

                if (analyzerResultDiv != null)
                {
                    webBrowserDocument.GetElementById("add-in-error-div").Style = "display: none;";
                    webBrowserDocument.GetElementById("add-in-summary-taskpane-div").Style = "display: block;";
                    ShowDetailsButton(false);
                    ShowReportButton(false);
                    if (messageToShow != null && messageToShow != "")
                    {
                        analyzerResultDiv.InnerText = messageToShow;
                        analyzerTaskPaneDiv.SetAttribute("ClassName", "cc-result-section-summary-summary cc-bg-neutral");
                    }
                    else
                    {
                        analyzerResultDiv.InnerHtml = "<hr class=\"line\" />";
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error("SummaryTaskPane.UpdateSummaryForSelectedMessage Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }

        /// <summary>
        /// The argument is honoured only when the static ShowDetailedAnalysisPane flag is set or
        /// the setting does not hide the detailed pane; otherwise the div is hidden whatever is
        /// passed. There is no try here, so a missing div throws to the caller.
        /// </summary>
        public void ShowDetailsButton(bool showDetailsButton = true)
        {
            if (AddInSettings.ShowDetailedAnalysisPane || !AddInSettings.Settings.hideDetailedAnalysisPane)
            {
                webBrowserDocument.GetElementById("details-btn-div").Style = showDetailsButton ? "display: inline;" : "display: none;";
            }
            else
            {
                webBrowserDocument.GetElementById("details-btn-div").Style = "display: none;";
            }
        }

        /// <summary>
        /// Reporting switched off in settings keeps the report div hidden even when true is passed.
        /// </summary>
        public void ShowReportButton(bool showReportButton = true)
        {
            if (OutlookAddIn_VSTO.Models.AddInSettings.Settings.reporting)
            {
                webBrowserDocument.GetElementById("report-request-btn-div").Style = showReportButton ? "display: inline;" : "display: none;";
            }
            else
            {
                webBrowserDocument.GetElementById("report-request-btn-div").Style = "display: none;";
            }
        }

        /// <summary>
        /// The message is inserted as HTML, so markup in it is rendered rather than shown as text.
        /// If the error result div is missing, nothing changes.
        /// </summary>
        public void ShowErrorOnSummaryTaskPane(string message)
        {
            try
            {
                HtmlElement errorResultDiv = webBrowserDocument.GetElementById("add-in-error-result-div");
                if (errorResultDiv != null)
                {
                    errorResultDiv.InnerHtml = message;
                    webBrowserDocument.GetElementById("add-in-error-div").Style = "display: block;";
                    webBrowserDocument.GetElementById("add-in-summary-taskpane-div").Style = "display: none;";
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error("SummaryTaskPane.ShowErrorOnSummaryTaskPane Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }
        #endregion
    }
}
