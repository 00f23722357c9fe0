using Newtonsoft.Json.Linq;
using System;

namespace OutlookAddIn_VSTO.Helpers
{
    public static partial class OutlookHelperFunctions
    {
        /// <summary>
        /// Builds a DASL filter for the chosen mode; returns "" when the selected item changed,
        /// when evaluationString is null or empty, when the mode has no case, or when any step
        /// throws, since errors are logged and swallowed.
        /// </summary>
        public static string CreateFilterStringForSearch(SearchMode searchMode, string evaluationString, int daysNumberToSearch = 0)
        {
            string filterString = "";

            try
            {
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
                                    // Matches the sender by SMTP address or by the MAPI sender
                                    // property, so both address forms can hit. With
                                    // daysNumberToSearch = 7 the window runs from now minus 7 days
                                    // to now; with the default 0 both bounds are now, so nothing
                                    // can match.
                                    filterString = "(urn:schemas:httpmail:fromemail = '" + senderAddress + "' OR \"http://schemas.microsoft.com/mapi/proptag/0x5D01001F\" = '" + senderAddress + "') AND (urn:schemas:httpmail:datereceived > '" + FormatDateTimeForSearh(DateTime.Now.AddDays(-1 * daysNumberToSearch)) + "' AND urn:schemas:httpmail:datereceived < '" + FormatDateTimeForSearh(DateTime.Now) + "')";
                                    break;
                                }
                            case SearchMode.SearchByItem:
                                {
                                    //Item Selector
                                    dynamic jsonObject = JToken.Parse(evaluationString);
                                    var i = 0;
                                    // Each doc entry becomes one parenthesised group, and groups
                                    // are joined with OR. A missing doc array throws here and is
                                    // caught below, leaving "".
                                    while (i < jsonObject.doc.Count)
                                    {
                                        string subject = (jsonObject.doc[i].subject != null && jsonObject.doc[i].subject != "") ? jsonObject.doc[i].subject : "";
                                        filterString += "(";
                                        filterString += "(urn:schemas:httpmail:subject = '" + subject.Replace("'", "''") + "')";
                                        // filterString is never empty by this point, so AND is
                                        // always appended. The same holds for the sender test
                                        // below.
                                        filterString += (filterString != "") ? " AND " : "";

                                        // A missing sender throws at .email; a null email gives an
                                        // empty value in the filter.
                                        string senderEmail = ((string)jsonObject.doc[i].sender.email)?.Replace("'", "''");
                                        filterString += (filterString != "") ? "(urn:schemas:httpmail:fromemail = '" + senderEmail + "' OR \"http://schemas.microsoft.com/mapi/proptag/0x5D01001F\" = '" + senderEmail + "')" : "";
                                        filterString += " AND ";

                                        // Each group reuses the same date window as sender mode,
                                        // so a zero day count leaves every group without a match.
                                        filterString = filterString + "(urn:schemas:httpmail:datereceived > '" + FormatDateTimeForSearh(DateTime.Now.AddDays(-1 * daysNumberToSearch)) + "' AND urn:schemas:httpmail:datereceived < '" + FormatDateTimeForSearh(DateTime.Now) + "')";
                                        filterString += ")";
                                        // Adds OR except after the last entry, so the result never
                                        // ends in a dangling operator.
                                        filterString += (i != jsonObject.doc.Count - 1) ? " OR " : "";
                                        i++;
                                    }

                                    break;
                                }
                            // Same as item mode, but it reads the from object instead of sender
                            // and has no date window.
                            case SearchMode.SearchByItemForInvestigation:
                                {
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
            }

            // Logs the result even after a failure, so the log shows exactly what the caller
            // receives.
            CreateDetailLogs(string.Format("OutlookHelperFunctions.CreateFilterStringForSearch -> Filter string is created for {0}: {1}", searchMode, filterString));
            return filterString;
        }
    }
}
