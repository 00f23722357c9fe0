/*
 * Wraps each call of the add-in's web service in one method. The call name is resolved against
 * AddInSettings.DorvoVikQueryURL and sent through WebClientRequest, and the answer is parsed as
 * JSON and written back compactly. Because of that parse, an answer that is not JSON raises an
 * exception to the caller instead of being returned. Most GET calls add the current account as an
 * 'account' query parameter, and the POST calls send JSON given by the caller or serialized from
 * EmailProperties. GetSafeSenders keeps its result in SafeSenders and GetAddInSettings stores its
 * result in AddInSettings.Settings; the other calls return the text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OutlookAddIn_VSTO.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;

namespace OutlookAddIn_VSTO.Helpers
{
    /// <summary>
    /// The calls to the add-in's web service, all through WebClientRequest. Answers are returned
    /// as compact JSON text.
    /// </summary>
    public static class OutlookAPIFunctions
    {
        /// <summary>
        /// The safe senders the service gave last, in lower case.
        /// </summary>
        public static List<string> SafeSenders { get; private set; } = new List<string>();

        private static string Url(string call)
        {
            return new Uri(new Uri(AddInSettings.DorvoVikQueryURL), call).AbsoluteUri;
        }

        private static string AccountQuery(string account)
        {
            // A null account is sent as an empty value, '?account='. Escaping keeps '@' and '+' in
            // an address from breaking the query.
            return "?account=" + Uri.EscapeDataString(account ?? "");
        }

        private static string Get(string call)
        {
            return JToken.Parse(WebClientRequest.GetRequest(Url(call))).ToString(Formatting.None);
        }

        private static string Post(string call, string json)
        {
            return JToken.Parse(WebClientRequest.PostRequest(Url(call), "application/json", json)).ToString(Formatting.None);
        }

        /// <summary>
        /// Replaces the validation callbacks that every request adds with one that accepts only
        /// certificates without errors, so they do not pile up.
        /// </summary>
        public static void InitiateSSLTrust()
        {
            // The callback is assigned, not added with +=, so repeated calls leave exactly one. It
            // returns true only when sslPolicyErrors is None, and it applies process-wide to
            // ServicePointManager connections.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }

        public static void GetAddInSettings()
        {
            // Asks for the settings of the current account of Globals.ThisAddIn; the other three
            // constructor arguments are fixed here.
            AddInSettings.Settings = new AddInSettingsProperties(Get("settings" + AccountQuery(Globals.ThisAddIn.CurrentEmailAccount)), "", "", true);
        }

        public static void GetSafeSenders(string account = "")
        {
            // Expects an object whose 'doc' member is an array of strings. Each entry is
            // lower-cased to match EmailProperties, which looks up the lower-cased sender address.
            // The whole list is replaced, not merged, and the default account of '' sends
            // '?account='.
            dynamic answer = JToken.Parse(Get("safe-senders" + AccountQuery(account)));
            SafeSenders = ((JArray)answer.doc).Select(s => ((string)s).ToLower()).ToList();
        }

        public static string ReportEmail(EmailProperties emailProperties)
        {
            // Both reporting calls serialize with the same settings and contract resolver, so they
            // send EmailProperties in the same shape.
            return Post("report", JsonConvert.SerializeObject(emailProperties, new JsonSerializerSettings { ContractResolver = ShouldSerializeContractResolver.Instance }));
        }

        public static string SafeSenderRequest(EmailProperties emailProperties)
        {
            return Post("safe-sender-request", JsonConvert.SerializeObject(emailProperties, new JsonSerializerSettings { ContractResolver = ShouldSerializeContractResolver.Instance }));
        }

        public static string GetItemsToBeDeleted()
        {
            return Get("items-to-delete" + AccountQuery(Globals.ThisAddIn.CurrentEmailAccount));
        }

        public static string GetItemsToBeInvestigated()
        {
            return Get("items-to-investigate" + AccountQuery(Globals.ThisAddIn.CurrentEmailAccount));
        }

        public static string SetSearchItem(string json)
        {
            return Post("search-results", json);
        }

        public static string LogDeletedItem(string json)
        {
            return Post("deleted-items", json);
        }

        public static string GetContentAnalysisRules()
        {
            return Get("content-analysis-rules");
        }

        public static string SendAddinTrackingInfo(string json)
        {
            return Post("tracking", json);
        }

        public static string GetReportMessages()
        {
            return Get("report-messages" + AccountQuery(Globals.ThisAddIn.CurrentEmailAccount));
        }

        public static string GetDomainCategory(string domain)
        {
            // This is the only GET that sends no account. The domain is escaped into the query,
            // and an answer without a 'category' member gives null.
            return (string)JToken.Parse(Get("category?domain=" + Uri.EscapeDataString(domain)))["category"];
        }
    }
}
