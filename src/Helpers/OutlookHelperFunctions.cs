/*
 * Builds Outlook DASL filter strings from a sender address or from the service's JSON lists of
 * mails, runs them with Application.AdvancedSearch over one store, and sends each finished search,
 * matched by its tag, to the deletion or investigation report. It also tracks the explorer's
 * selected mail into add-in state, forwards that mail as an attachment, prunes old files, and
 * loads settings. CurrentItem is shared state: GetCurrentItem sets it, and CreateSearchScopes and
 * CreateAndSendEmailItem read it. Searches started by the CheckAPI methods are tagged "Tracking"
 * plus the mode name, and Application_AdvancedSearchComplete handles only those tags.
 */
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using OutlookAddIn_VSTO.Models;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Exception = System.Exception;

namespace OutlookAddIn_VSTO.Helpers
{
    public static partial class OutlookHelperFunctions
    {
        /// <summary>
        /// Returns "" when the selection changed during analysis, when evaluationString is null or
        /// empty, or on any exception. Otherwise it returns a DASL query. For the two item modes,
        /// evaluationString must be JSON with a "doc" array, and each entry becomes one
        /// parenthesised clause joined by OR. For example, two entries give "(A) OR (B)". The date
        /// window runs from daysNumberToSearch days ago to now, formatted to the minute.
        /// </summary>
        public static string CreateFilterStringForSearch(SearchMode searchMode, string evaluationString, int daysNumberToSearch = 0)
        {
            string filterString = "";

            try
            {
                // The check runs once, before any building, so a selection change later during the
                // loop does not stop it.
                if (!Globals.ThisAddIn.IsSelectedItemChanged())
                {
                    CreateDetailLogs(string.Format("OutlookHelperFunctions.CreateFilterStringForSearch -> Filter string is creating for {0}...", searchMode));
                    //Generic Selector

                    if ((evaluationString != null) && (evaluationString != ""))
                    {
                        switch (searchMode)
                        {
                            case SearchMode.SearchBySender:
                                {
                                    //Sender Selector
                                    string senderAddress = evaluationString.Replace("'", "''");
                                    // Doubling single quotes escapes them inside the DASL string
                                    // literal, so a'b becomes a''b. The address must match either
                                    // the fromemail field or a second sender property given by its
                                    // MAPI tag.
                                    filterString = "(urn:schemas:httpmail:fromemail = '" + senderAddress + "' OR \"http://schemas.microsoft.com/mapi/proptag/0x5D01001F\" = '" + senderAddress + "') AND (urn:schemas:httpmail:datereceived > '" + FormatDateTimeForSearh(DateTime.Now.AddDays(-1 * daysNumberToSearch)) + "' AND urn:schemas:httpmail:datereceived < '" + FormatDateTimeForSearh(DateTime.Now) + "')";
                                    break;
                                }
                            case SearchMode.SearchByItem:
                                {
                                    //Item Selector
                                    dynamic jsonObject = JToken.Parse(evaluationString);
                                    // Each entry needs "subject" and "sender.email". If sender is
                                    // missing, the dynamic access throws and the catch below
                                    // returns "".
                                    var i = 0;
                                    while (i < jsonObject.doc.Count)
                                    {
                                        // A missing or empty subject becomes "", so the clause
                                        // then matches only mails with an empty subject.
                                        string subject = (jsonObject.doc[i].subject != null && jsonObject.doc[i].subject != "") ? jsonObject.doc[i].subject : "";
                                        filterString += "(";
                                        filterString += "(urn:schemas:httpmail:subject = '" + subject.Replace("'", "''") + "')";
                                        // filterString already holds at least "(", so " AND " is
                                        // always appended here. The same holds for the sender
                                        // clause on the next lines.
                                        filterString += (filterString != "") ? " AND " : "";

                                        // A null email concatenates as an empty string, so the
                                        // clause compares the sender against ''.
                                        string senderEmail = ((string)jsonObject.doc[i].sender.email)?.Replace("'", "''");
                                        filterString += (filterString != "") ? "(urn:schemas:httpmail:fromemail = '" + senderEmail + "' OR \"http://schemas.microsoft.com/mapi/proptag/0x5D01001F\" = '" + senderEmail + "')" : "";
                                        filterString += " AND ";

                                        filterString = filterString + "(urn:schemas:httpmail:datereceived > '" + FormatDateTimeForSearh(DateTime.Now.AddDays(-1 * daysNumberToSearch)) + "' AND urn:schemas:httpmail:datereceived < '" + FormatDateTimeForSearh(DateTime.Now) + "')";
                                        filterString += ")";
                                        // " OR " goes between clauses only, so no operator trails
                                        // after the last entry.
                                        filterString += (i != jsonObject.doc.Count - 1) ? " OR " : "";
                                        i++;
                                    }

                                    break;
                                }
                            case SearchMode.SearchByItemForInvestigation:
                                {
                                    // Same shape as the item mode, but it reads "from.email"
                                    // instead of "sender.email" and adds no date range, so
                                    // daysNumberToSearch is ignored here.
                                    dynamic jsonObject = JToken.Parse(evaluationString);
                                    var i = 0;
                                    while (i < jsonObject.doc.Count)
                                    {
                                        string subject = (jsonObject.doc[i].subject != null && jsonObject.doc[i].subject != "") ? jsonObject.doc[i].subject : "";
                                        filterString += "(";
                                        filterString += "(urn:schemas:httpmail:subject = '" + subject.Replace("'", "''") + "')";
                                        filterString += (filterString != "") ? " AND " : "";

                                        string fromEmail = ((string)jsonObject.doc[i].from.email)?.Replace("'", "''");
                                        filterString += (filterString != "") ? "(urn:schemas:httpmail:fromemail = '" + fromEmail + "' OR \"http://schemas.microsoft.com/mapi/proptag/0x5D01001F\" = '" + fromEmail + "')" : "";
                                        filterString += ")";
                                        filterString += (i != jsonObject.doc.Count - 1) ? " OR " : "";
                                        i++;
                                    }

                                    break;
                                }
                        }
                    }
                }
                else
                {
                    CreateDetailLogs("OutlookHelperFunctions.CreateFilterStringForSearch -> Selected item changed while analysis.");
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error("OutlookHelperFunctions.CreateFilterStringForSearch Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
                // An empty result tells the callers not to start a search.
                filterString = "";
            }

            // Logged on every path, including the empty result.
            CreateDetailLogs(string.Format("OutlookHelperFunctions.CreateFilterStringForSearch -> Filter string is created for {0}: {1}", searchMode, filterString));
            return filterString;
        }

        /// <summary>
        /// Prefix of the search tag. Together with the mode name it forms, for example,
        /// "TrackingSearchByItem", which the completion handler compares against.
        /// </summary>
        private const string TrackingSearchTag = "Tracking";
        /// <summary>
        /// Created on first use by GetMailItemAsRDO and reused for every later conversion.
        /// </summary>
        private static Redemption.RDOSession rdoSession;

        /// <summary>
        /// The mail the explorer shows, as GetCurrentItem found it last.
        /// </summary>
        public static MailItem CurrentItem { get; set; }

        /// <summary>
        /// Writes the message to the log only while settings.ini has [General] DetailLogging=True.
        /// </summary>
        public static void CreateDetailLogs(string message)
        {
            // The ini file is read again on every call, so a change to DetailLogging applies
            // without a restart. A missing key counts as "False", and "true" in any letter case
            // enables logging.
            var settingsFile = new INI.INIFile(Path.Combine(Globals.ThisAddIn.LocalAppDataSettingsPath, "settings.ini"));
            if (settingsFile.INIReadValue("General", "DetailLogging", "False").Equals("True", StringComparison.OrdinalIgnoreCase))
                Globals.ThisAddIn.Logger.Debug(message);
        }

        public static MailItem GetCurrentItem()
        {
            Selection selection = Globals.ThisAddIn.Application.ActiveExplorer().Selection;
            // Outlook's Selection is 1-based. Only the first selected item is used, and an item
            // that is not a MailItem gives null. CurrentItem is overwritten even with null.
            CurrentItem = selection.Count > 0 ? selection[1] as MailItem : null;
            return CurrentItem;
        }

        /// <summary>
        /// Records the selected mail's entry id and the account whose delivery store holds it ("" for
        /// a mail of no account, or when nothing is selected).
        /// </summary>
        public static void GetSelectedItemAccountAndEntryID()
        {
            ThisAddIn addIn = Globals.ThisAddIn;
            MailItem mailItem = GetCurrentItem();
            addIn.CurrentEmailEntryId = mailItem != null ? mailItem.EntryID : "";
            addIn.CurrentEmailAccount = "";
            addIn.CurrentEmailAccountUserName = "";
            if (mailItem == null)
            {
                addIn.CurrentItemAsLegacy = null;
                addIn.CurrentItemAsRDO = null;
                return;
            }
            // The id of the store holding the mail's folder, compared against each account's
            // delivery store below.
            string storeId = ((Folder)mailItem.Parent).StoreID;
            // There is no break, so when several accounts share the store, the last one in the
            // Accounts order wins.
            foreach (Account account in addIn.Application.Session.Accounts)
            {
                if (account.DeliveryStore != null && account.DeliveryStore.StoreID == storeId)
                {
                    addIn.CurrentEmailAccount = account.SmtpAddress;
                    addIn.CurrentEmailAccountUserName = account.UserName;
                }
            }
        }

        public static void GetCurrentItemAsLegacy()
        {
            Globals.ThisAddIn.CurrentItemAsLegacy = GetCurrentItem();
        }

        public static void GetCurrentItemAsRDO()
        {
            Globals.ThisAddIn.CurrentItemAsRDO = GetMailItemAsRDO(GetCurrentItem());
        }

        public static Redemption.RDOMail GetMailItemAsRDO(object item)
        {
            // Anything that is not an Outlook MailItem, including null, gives null instead of a
            // Redemption object.
            if (!(item is MailItem))
                return null;
            if (rdoSession == null)
                rdoSession = new Redemption.RDOSession { MAPIOBJECT = Globals.ThisAddIn.Application.Session.MAPIOBJECT };
            return rdoSession.GetRDOObjectFromOutlookObject(item);
        }

        /// <summary>
        /// Sets AdvancedSearchScope to the top folders of the account's store, or of the current
        /// mail's store for a mail of no account, as Outlook's quoted and comma-separated paths.
        /// </summary>
        public static string CreateSearchScopes(string account)
        {
            Store store = null;
            // The account match is an exact, case-sensitive string comparison with no break, so
            // the last matching account's store is used.
            foreach (Account item in Globals.ThisAddIn.Application.Session.Accounts)
                if (item.SmtpAddress == account)
                    store = item.DeliveryStore;
            // This fallback relies on CurrentItem set by an earlier GetCurrentItem.
            if (store == null && CurrentItem != null)
                store = ((Folder)CurrentItem.Parent).Store;
            // Only the direct children of the store's root are listed. A root with Inbox and Sent
            // Items gives "'\\Mailbox\\Inbox','\\Mailbox\\Sent Items'". With no store, the scope
            // is "".
            Globals.ThisAddIn.AdvancedSearchScope = store == null ? "" : string.Join(",", store.GetRootFolder().Folders.Cast<Folder>().Select(f => "'" + f.FolderPath + "'"));
            return Globals.ThisAddIn.AdvancedSearchScope;
        }

        public static Search RunAdvancedSearch(string account, string filter, SearchMode searchMode, string tagPrefix = "")
        {
            CreateDetailLogs("OutlookHelperFunctions.RunAdvancedSearch -> " + searchMode + " for " + account + ".");
            // Passing true also searches subfolders below the scope folders. Results do not come
            // back here: Outlook raises AdvancedSearchComplete with the Search whose Tag is
            // tagPrefix plus the mode name.
            return Globals.ThisAddIn.Application.AdvancedSearch(CreateSearchScopes(account), filter, true, tagPrefix + searchMode);
        }

        public static string FormatDateTimeForSearh(DateTime dateTime)
        {
            // The invariant culture keeps the digits and separators fixed whatever the user's
            // locale. Seconds are dropped, so the comparisons in the filter work to the minute.
            return dateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sends a new mail to the given address with the current mail attached.
        /// </summary>
        public static void CreateAndSendEmailItem(string subjectPrefix, string to, string body)
        {
            // The cached item is preferred, and the selection is read only when nothing is cached.
            // Some mail must be available, because its Subject is read next.
            MailItem currentItem = CurrentItem ?? GetCurrentItem();
            MailItem mailItem = (MailItem)Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem);
            // Trim removes the leading space when subjectPrefix is empty.
            mailItem.Subject = (subjectPrefix + " " + currentItem.Subject).Trim();
            mailItem.To = to;
            mailItem.Body = body;
            // The current mail is attached as an embedded Outlook item rather than as a file.
            mailItem.Attachments.Add(currentItem, OlAttachmentType.olEmbeddeditem);
            mailItem.Send();
        }

        /// <summary>
        /// This and the next two wrappers apply the same age rule to different folders.
        /// </summary>
        public static void DeleteLogsCreatedBeforeDefinedWeekNumbers(string path, int weekNumber)
        {
            DeleteFilesCreatedBeforeDefinedWeekNumbers(path, weekNumber);
        }

        public static void DeleteSavedAnalyzedItemsCreatedBeforeDefinedWeekNumbers(string path, int weekNumber)
        {
            DeleteFilesCreatedBeforeDefinedWeekNumbers(path, weekNumber);
        }

        public static void DeleteSavedSenderCountsCreatedBeforeDefinedWeekNumbers(string path, int weekNumber)
        {
            DeleteFilesCreatedBeforeDefinedWeekNumbers(path, weekNumber);
        }

        private static void DeleteFilesCreatedBeforeDefinedWeekNumbers(string path, int weekNumber)
        {
            if (!Directory.Exists(path))
                return;
            // Files in all subfolders are checked against their last write time, not their
            // creation time. With weekNumber 2, anything last written more than 14 days ago is
            // deleted. The folders themselves stay.
            foreach (FileInfo file in new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories))
                if (file.LastWriteTime < DateTime.Now.AddDays(-7 * weekNumber))
                    file.Delete();
        }

        /// <summary>
        /// Keeps the two folders in step: a saved analysis without its sender count, or a count
        /// without its analysis, is deleted.
        /// </summary>
        public static void DeleteSavedAnalyzedItemsAndSenderCounts(string analyzedEmailsPath, string senderCountsPath)
        {
            if (!Directory.Exists(analyzedEmailsPath) || !Directory.Exists(senderCountsPath))
                return;
            // Only top-level files are compared, and only by file name. For example, analyzed {a,
            // b} and counted {b} delete a from the analyzed folder.
            var analyzed = Directory.GetFiles(analyzedEmailsPath).Select(Path.GetFileName).ToList();
            var counted = Directory.GetFiles(senderCountsPath).Select(Path.GetFileName).ToList();
            foreach (string name in analyzed.Except(counted))
                File.Delete(Path.Combine(analyzedEmailsPath, name));
            foreach (string name in counted.Except(analyzed))
                File.Delete(Path.Combine(senderCountsPath, name));
        }

        /// <summary>
        /// Searches the account for the mails the service wants deleted; the answer arrives in
        /// Application_AdvancedSearchComplete.
        /// </summary>
        public static void CheckAPIForItemsToBeDeleted()
        {
            // The search window is clientDeletePeriod times 30 days, so a value of 3 searches the
            // last 90 days. An empty filter, from an error, no items, or a changed selection,
            // starts no search.
            string filter = CreateFilterStringForSearch(SearchMode.SearchByItem, OutlookAPIFunctions.GetItemsToBeDeleted(), AddInSettings.Settings.clientDeletePeriod * 30);
            if (filter != "")
                RunAdvancedSearch(Globals.ThisAddIn.CurrentEmailAccount, filter, SearchMode.SearchByItem, TrackingSearchTag);
        }

        public static void CheckAPIForItemsToBeInvestigated()
        {
            // No day count is passed, since the investigation filter has no date range.
            string filter = CreateFilterStringForSearch(SearchMode.SearchByItemForInvestigation, OutlookAPIFunctions.GetItemsToBeInvestigated());
            if (filter != "")
                RunAdvancedSearch(Globals.ThisAddIn.CurrentEmailAccount, filter, SearchMode.SearchByItemForInvestigation, TrackingSearchTag);
        }

        /// <summary>
        /// Answers the tracking timer's searches: found mails to delete are deleted and reported,
        /// found mails to investigate are reported.
        /// </summary>
        public static void Application_AdvancedSearchComplete(Search SearchObject)
        {
            try
            {
                // Searches with any other tag are ignored here. Exceptions are logged rather than
                // rethrown because this runs as an Outlook event handler.
                if (SearchObject.Tag == TrackingSearchTag + SearchMode.SearchByItem)
                    new DeletionResults(SearchObject).SendDeletionResults();
                else if (SearchObject.Tag == TrackingSearchTag + SearchMode.SearchByItemForInvestigation)
                    new SearchResults(SearchObject).SendSearchResults();
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error("OutlookHelperFunctions.Application_AdvancedSearchComplete Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }

        public static void CheckAndShowReportMessages()
        {
            // The service reply must be JSON with a "doc" array of objects holding "message" and
            // "subject". Each one is shown in its own modal box, one after another. Nothing here
            // catches errors, so a bad reply throws to the caller.
            dynamic messages = JToken.Parse(OutlookAPIFunctions.GetReportMessages());
            foreach (dynamic message in messages.doc)
                MessageBox.Show((string)message.message, (string)message.subject, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void LoadAddInSettings()
        {
            try
            {
                OutlookAPIFunctions.GetAddInSettings();
                // An empty displayName falls back to the built-in task pane name.
                Globals.ThisAddIn.TaskPanesDisplayName = AddInSettings.Settings.displayName != "" ? AddInSettings.Settings.displayName : Literals.Literals.taskPaneDisplayName;
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error("OutlookHelperFunctions.LoadAddInSettings Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }

        public static void LoadAddInSettingsFromJsonFile()
        {
            // Replaces the whole settings object with what GetSettingsFromJsonFile returns.
            AddInSettings.Settings = AddInSettings.Settings.GetSettingsFromJsonFile();
        }

        public static bool CheckAddinStatus()
        {
            // Returns true when the add-in is disabled.
            return AddInSettings.Settings.isAddinDisabled;
        }
    }

    /// <summary>
    /// The member names become part of search tags and log lines through string concatenation, so
    /// renaming one changes both.
    /// </summary>
    public enum SearchMode
    {
        SearchBySender,
        SearchByItem,
        SearchByItemForInvestigation
    }
}
