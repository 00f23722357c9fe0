/*
 * Turns the items of an Outlook Search into small records of current account, UTC receive time,
 * sender address and subject, and posts them as JSON through OutlookAPIFunctions. SearchResults
 * only collects the records and sends them with SetSearchItem. DeletionResults collects the same
 * fields, but for each item it also shows a blocking warning box and deletes the message, then
 * reports the list with LogDeletedItem. Both wrap the list as {"data": [...]} and log progress and
 * errors to the OtherModels source.
 */
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using OutlookAddIn_VSTO.Helpers;
using System;
using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;
using System.Windows.Forms;
using OutlookAddIn_VSTO.Literals;
using System.Runtime.Remoting;
using System.Net.Http;

namespace OutlookAddIn_VSTO.Models
{
    public class SearchResults
    {
        private List<SearchResult> _searchItems = new List<SearchResult>();

        public SearchResults() { }

        public SearchResults(Search searchResult)
        {
            // Each item is handled on its own: one for which GetMailItemAsRDO returns null is
            // skipped, and one whose property access throws, such as a null Sender, is skipped
            // without any log entry.
            _searchItems = new List<SearchResult>();
            try
            {
                // The two-argument Log keeps this line only while debug logging is on.
                AVLog.Log(LogSource.OtherModels, "SearchResults -> Extracting found email results...");

                foreach (object item in searchResult.Results)
                {
                    try
                    {
                        // Access the MailItem properties of the current item
                        Redemption.RDOMail mailItem = OutlookHelperFunctions.GetMailItemAsRDO(item);

                        if (mailItem != null)
                        {
                            // Records are built from the same fields as DeletionResult; the date
                            // is converted to UTC and T and Z are literal, so a mail received at
                            // 14:05:09 at UTC+2 gives ...T12:05:09Z.
                            var emailObj = new SearchResult
                            {
                                _user = Globals.ThisAddIn.CurrentEmailAccount,
                                date = mailItem.ReceivedTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                                sender = mailItem.Sender.SMTPAddress,
                                subject = mailItem.Subject
                            };

                            SearchItems.Add(emailObj);
                        }
                    }
                    catch(System.Exception)
                    {
                    }
                }

                AVLog.Log(LogSource.OtherModels, "SearchResults -> Extracting found email results is done.");
            }
            catch(System.Exception ex)
            {
                // Reached when enumerating Results itself throws; the list keeps the items
                // gathered so far, and the message is logged only in debug mode.
                AVLog.Log(LogSource.OtherModels, "SearchResults function error - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }

        public List<SearchResult> SearchItems
        {
            get { return _searchItems; }
            // Replacing the list changes what SendSearchResults serializes.
            set { _searchItems = value; }
        }

        public string SendSearchResults()
        {
            string returnMessage = "";
            try
            {
                // An ExpandoObject with one member named data serializes as {"data":[...]}, each
                // element keyed by the property names _user, date, sender and subject.
                dynamic data = new System.Dynamic.ExpandoObject();
                data.data = this.SearchItems;
                string jsonString = JsonConvert.SerializeObject(data);

                // Send the JSON data
                returnMessage = OutlookAPIFunctions.SetSearchItem(jsonString);
            }
            catch (System.Exception ex)
            {
                AVLog.Log(LogSource.OtherModels, "SendSearchResults function error - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }

            // Holds the reply text from SetSearchItem, or an empty string if serializing or
            // sending threw.
            return returnMessage;
        }
    }

    /// <summary>
    /// Plain record whose public property names are the JSON keys; each field starts as an empty
    /// string, so unset values serialize as "" rather than null.
    /// </summary>
    public class SearchResult
    {
        private string _userName = "";
        private string _date = "";
        private string _sender = "";
        private string _subject = "";

        public SearchResult() { }

        public string _user
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string date
        {
            get { return _date; }
            set { _date = value; }
        }

        public string sender
        {
            get { return _sender; }
            set { _sender = value; }
        }

        public string subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
    }

    // Default deletion models

    public class DeletionResults
    {
        private List<DeletionResult> _itemsToBeDeleted = new List<DeletionResult>();

        public DeletionResults() { }

        public DeletionResults(Search searchResult)
        {
            // Unlike SearchResults, this constructor changes the mailbox: every item that converts
            // to an RDOMail is shown to the user and then deleted.
            _itemsToBeDeleted = new List<DeletionResult>();
            try
            {
                AVLog.Log(LogSource.OtherModels, "DeletionResults -> Extracting found email results...", true);

                foreach (object item in searchResult.Results)
                {
                    try
                    {
                        // Access the MailItem properties of the current item
                        Redemption.RDOMail mailItem = OutlookHelperFunctions.GetMailItemAsRDO(item);

                        if (mailItem != null)
                        {
                            var emailObj = new DeletionResult
                            {
                                _user = Globals.ThisAddIn.CurrentEmailAccount,
                                date = mailItem.ReceivedTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                                sender = mailItem.Sender.SMTPAddress,
                                subject = mailItem.Subject
                            };

                            // The record is added before the message box and Delete, so it stays
                            // in the list even if the delete throws.
                            ItemsToBeDeleted.Add(emailObj);

                            // Show message about email deleted
                            System.Windows.Forms.MessageBox.Show(Literals.Literals.automaticDeletionMessage + "\n\n" + Literals.Literals.sender + ": " + mailItem.Sender.SMTPAddress + "\n" + Literals.Literals.subject + ": " + mailItem.Subject, Globals.ThisAddIn.TaskPanesDisplayName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            mailItem.Delete();
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }

                AVLog.Log(LogSource.OtherModels, "DeletionResults -> Extracting found email results is done.");
            }
            catch (System.Exception ex)
            {
                // An exception while enumerating Results ends the loop, leaving already deleted
                // messages in the list and the rest untouched.
                AVLog.Log(LogSource.OtherModels, "DeletionResults function error - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }

        public List<DeletionResult> ItemsToBeDeleted
        {
            get { return _itemsToBeDeleted; }
            set { _itemsToBeDeleted = value; }
        }

        public string SendDeletionResults()
        {
            string returnMessage = "";
            try
            {
                dynamic data = new System.Dynamic.ExpandoObject();
                data.data = this.ItemsToBeDeleted;
                string jsonString = JsonConvert.SerializeObject(data);

                // Send the JSON data
                returnMessage = OutlookAPIFunctions.LogDeletedItem(jsonString);
            }
            catch (System.Exception ex)
            {
                AVLog.Log(LogSource.OtherModels, "SendDeletionResults function error - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }

            // Returns the reply text from LogDeletedItem, or an empty string if serializing or
            // sending threw.
            return returnMessage;
        }
    }

    /// <summary>
    /// Same fields, defaults and JSON keys as SearchResult, used for the deletion report.
    /// </summary>
    public class DeletionResult
    {
        private string _userName = "";
        private string _date = "";
        private string _sender = "";
        private string _subject = "";

        public DeletionResult() { }

        public string _user
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string date
        {
            get { return _date; }
            set { _date = value; }
        }

        public string sender
        {
            get { return _sender; }
            set { _sender = value; }
        }

        public string subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
    }
}
