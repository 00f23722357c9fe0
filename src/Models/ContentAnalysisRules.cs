/*
 * Loads content analysis rules by fetching a JSON text, turning each element of its doc array into
 * a ContentAnalysisRule appended to Rules, and logging each rule and any exception instead of
 * throwing.
 */
namespace OutlookAddIn_VSTO.Models
{
    using Newtonsoft.Json.Linq;
    using OutlookAddIn_VSTO.Helpers;
    using System;
    using System.Collections.Generic;

    public class ContentAnalysisRules
    {
        public List<ContentAnalysisRule> Rules { get; set; } = new List<ContentAnalysisRule>();

        public ContentAnalysisRules()
        {
          
        }

        /// <summary>
        /// Rules is not cleared first, so each call appends the fetched rules after any it already
        /// holds.
        /// </summary>
        public void GetAndCreateRulesFromJson()
        {
            try
            {
                AVLog.Log(LogSource.OtherModels, "GetAndCreateRulesFromJson -> In depth rules are creating...", true);

                var content_Analysis_RulesJson = OutlookAPIFunctions.GetContentAnalysisRules();

                // A null, empty or whitespace reply skips parsing, leaves Rules unchanged, and
                // still logs completion.
                if (!string.IsNullOrWhiteSpace(content_Analysis_RulesJson))
                {
                    dynamic jsonObj = JToken.Parse(content_Analysis_RulesJson);
                    // Parsed dynamically, so a reply without a doc member adds nothing.
                    if (jsonObj != null && jsonObj.doc != null)
                    {
                        for (int i = 0; i < jsonObj.doc.Count; i++)
                        {
                            var contentAnalysisRule = new ContentAnalysisRule(jsonObj.doc[i]);
                            Rules.Add(contentAnalysisRule);

                            OutlookHelperFunctions.CreateDetailLogs("ContentAnalysisRules.GetAndCreateRulesFromJson -> Rule created. Name: " + contentAnalysisRule.name + " - Filter string: " + contentAnalysisRule.filterString + ".");
                        }
                    }
                }

                AVLog.Log(LogSource.OtherModels, "GetAndCreateRulesFromJson -> In depth rules are created.");
            }
            catch (Exception ex)
            {
                // A failure part way through keeps the rules added before it.
                AVLog.Log(LogSource.OtherModels, "GetAndCreateRulesFromJson Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }
    }
}
