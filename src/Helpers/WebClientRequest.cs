/*
 * Sends GET and POST requests through WebClient and returns the response body as a UTF-8 string.
 * Every request goes through WebClientWthTimeout, which applies the caller's timeout in
 * milliseconds and adds the api-key header from settings to each request it creates. Before each
 * request, CheckForSecurityProtocol sets process-wide ServicePointManager options, trying TLS
 * protocol sets from newest to oldest until one is accepted, and then
 * OutlookAPIFunctions.InitiateSSLTrust is called. Both public methods log their parameters, use
 * the system proxy with default Windows credentials, and log and rethrow any failure.
 */
using System;
using System.Net;
using System.Net.Security;

namespace OutlookAddIn_VSTO.Helpers
{

    /// <summary>
    /// WebClient subclass whose only job is to adjust every WebRequest the client builds before it
    /// is sent.
    /// </summary>
    internal class WebClientWthTimeout : WebClient
    {
        /// <summary>
        /// In milliseconds; callers here always set it when constructing the client.
        /// </summary>
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            // Called by WebClient for each download or upload, so the timeout and header apply to
            // every request, not only the first.
            var w = base.GetWebRequest(uri);
            w.Timeout = Timeout;
            // Set on the request rather than on WebClient.Headers, so it is added even though
            // WebClient clears some of its own headers between calls.
            w.Headers["api-key"] = Models.AddInSettings.DorvoVikAPIKey;
            return w;
        }
    }

    public static class WebClientRequest
    {
        /// <summary>
        /// Runs before every request; any exception it throws aborts the request and is logged by
        /// the caller.
        /// </summary>
        private static void CheckForSecurityProtocol()
        {
            #region Security Policy & SSL/TLS Check

            bool IsSecurityProtocolSet = false;

            try
            {
                // With Expect100Continue off, a POST sends its body straight away instead of first
                // waiting for a 100-Continue reply.
                ServicePointManager.Expect100Continue = false;
                // The handler passes a certificate only when no SSL policy errors are reported.
                ServicePointManager.ServerCertificateValidationCallback +=
                                (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            }
            catch (Exception ex)
            {
                // A failure here is only logged; protocol selection below still runs.
                Globals.ThisAddIn.Logger.Error($"ApiClient: ApiClient error while set certificate callback:");
                Globals.ThisAddIn.Logger.Error($"ApiClient: {ex.Message}");
                Globals.ThisAddIn.Logger.Error($"ApiClient: {ex.StackTrace}");
            }

            #region Set Security Protocol

            // ServicePointManager.SecurityProtocol is process-wide, so the value chosen below also
            // applies to HttpRequests and any other HTTP code in the add-in.
            IsSecurityProtocolSet = false;

            #region SecurityProtocolType -> Tls13 | Tls12

            ///** Future Proof :) */
            try
            {
                // Assigning a protocol value the runtime or OS does not support throws
                // NotSupportedException, which is swallowed so the next, older set can be tried.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;
                IsSecurityProtocolSet = true;
            }
            catch
            {

            }
            #endregion

            #region SecurityProtocolType -> Tls12
            // Each later block runs only if every earlier assignment threw, so the first set the
            // runtime accepts wins.
            if (!IsSecurityProtocolSet)
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    IsSecurityProtocolSet = true;
                }
                catch
                {

                }
            }
            #endregion

            #region SecurityProtocolType -> Tls11 | Tls | Ssl3
            if (!IsSecurityProtocolSet)
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls | SecurityProtocolType.Ssl3;
                    IsSecurityProtocolSet = true;
                }
                catch
                {

                }
            }
            #endregion

            #region SecurityProtocolType -> Tls | Ssl3
            if (!IsSecurityProtocolSet)
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Ssl3;
                    IsSecurityProtocolSet = true;
                }
                catch
                {

                }
            }
            #endregion

            #region SecurityProtocolType -> Ssl3
            if (!IsSecurityProtocolSet)
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3;
                    IsSecurityProtocolSet = true;
                }
                catch
                {

                }
            }
            #endregion

            #endregion

            #region SecurityProtocolType -> SystemDefault
            if (!IsSecurityProtocolSet)
            {
                try
                {
                    // SystemDefault lets the operating system choose the protocols and is the last
                    // option tried.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                    IsSecurityProtocolSet = true;
                }
                catch
                {

                }
            }
            #endregion

            #region Couldnt determine protocol to use -> Throw Exception
            // Reached only when every assignment threw, leaving SecurityProtocol unchanged from
            // before the call.
            if (!IsSecurityProtocolSet)
                throw new Exception($"WebClientRequest.CheckForSecurityProtocol -> Cannot find security protocol");

            #endregion

            #endregion
        }

        #region GET Request
        /// <summary>
        /// timeout is in seconds, with 0 meaning 5 seconds; for example timeout 30 becomes a
        /// Timeout of 30000 ms.
        /// </summary>
        public static string GetRequest(string url, int timeout = 0)
        {
            try
            {

                ///** Check for Security Protocol */
                OutlookHelperFunctions.CreateDetailLogs($"WebClientRequest.GetRequest -> Security protocol check is beginning...");
                // The protocol check must come before the WebClient is created so that the request
                // it sends uses the settings chosen here.
                CheckForSecurityProtocol();
                OutlookHelperFunctions.CreateDetailLogs($"WebClientRequest.GetRequest -> Security protocol check is completed.");

                ///** Checking this function is required since the is recalled again from method and previously initiated webclient is destroyed within method for performance purpose */
                OutlookAPIFunctions.InitiateSSLTrust();

                ///** Initiate and set timeout which is in config file. Default 5 secs */
                using (var request = new WebClientWthTimeout()
                { Timeout = ((timeout == 0) ? 5000 : timeout * 1000) })
                {
                    // The proxy is read from the system settings on every call, so changes there
                    // take effect without a restart.
                    request.Proxy = WebRequest.GetSystemWebProxy();
                    request.Encoding = System.Text.Encoding.UTF8;
                    // Sends the current Windows user's credentials to the server when it requests
                    // authentication.
                    request.UseDefaultCredentials = true;

                    #region Detail logging
                    OutlookHelperFunctions.CreateDetailLogs($"WebClientRequest.GetRequest -> Get request will be made with parameters:");
                    OutlookHelperFunctions.CreateDetailLogs($"\t\tUrl: {url}");
                    OutlookHelperFunctions.CreateDetailLogs($"\t\tTimeout: {timeout}");
                    OutlookHelperFunctions.CreateDetailLogs($"\t\tProxy Credentials: {Newtonsoft.Json.JsonConvert.SerializeObject(request.Proxy.Credentials)}");
                    // new Uri throws UriFormatException for a relative or malformed url, so a bad
                    // url fails here, is logged below and is rethrown before any request is made.
                    OutlookHelperFunctions.CreateDetailLogs($"\t\tProxy bypassed: {request.Proxy.IsBypassed(new Uri(url))}");
                    #endregion

                    // DownloadString decodes the body with the Encoding set above.
                    return request.DownloadString(url);
                }

            }
            catch (Exception ex)
            {
                // Only the outer and first inner exception messages are logged, followed by the
                // stack trace on a separate line.
                Globals.ThisAddIn.Logger.Error($"WebClientRequest.GetRequest Function - Exception: {ex.Message}{((ex.InnerException != null) ? " - Inner Exception: " + ex.InnerException.Message : "")}");
                Globals.ThisAddIn.Logger.Error($"WebClientRequest.GetRequest Function - Exception: {ex.StackTrace}");
                // Rethrows unchanged, so callers must handle WebException and timeout failures
                // themselves.
                throw;
            }
        }
        #endregion

        #region POST Request
        /// <summary>
        /// Unlike HttpRequests.Post, contentType comes before data here, so swapped arguments still
        /// compile but send the wrong header and body.
        /// </summary>
        public static string PostRequest(string url, string contentType, string data, int timeout = 0)
        {
            try
            {
                ///** Check for Security Protocol */
                OutlookHelperFunctions.CreateDetailLogs($"WebClientRequest.PostRequest -> Security protocol check is beginning...");
                CheckForSecurityProtocol();
                OutlookHelperFunctions.CreateDetailLogs($"WebClientRequest.PostRequest -> Security protocol check is completed.");

                ///** Checking this function is required since the is recalled again from method and previously initiated webclient is destroyed within method for performance purpose */
                OutlookAPIFunctions.InitiateSSLTrust();

                ///** Initiate and set timeout which is in config file. Default 5 secs */
                using (var request = new WebClientWthTimeout()
                { Timeout = ((timeout == 0) ? 5000 : timeout * 1000) })
                {
                    request.Proxy = WebRequest.GetSystemWebProxy();
                    request.Encoding = System.Text.Encoding.UTF8;
                    request.UseDefaultCredentials = true;

                    // With a blank contentType no Content-Type header is added, and the server
                    // receives the request without one.
                    if (!string.IsNullOrWhiteSpace(contentType))
                        request.Headers.Add("Content-Type", contentType);

                    ///** May be twice, but it solves error 415 during post request */
                    request.Headers.Add("accept", "*/*");

                    #region Detail logging
                    OutlookHelperFunctions.CreateDetailLogs($"WebClientRequest.GetRequest -> Get request will be made with parameters:");
                    OutlookHelperFunctions.CreateDetailLogs($"\t\tUrl: {url}");
                    OutlookHelperFunctions.CreateDetailLogs($"\t\tTimeout: {timeout}");
                    OutlookHelperFunctions.CreateDetailLogs($"\t\tProxy Credentials: {request.Proxy.Credentials}");
                    OutlookHelperFunctions.CreateDetailLogs($"\t\tProxy bypassed: {request.Proxy.IsBypassed(new Uri(url))}");
                    #endregion

                    // The verb is always POST here, and the string body is encoded with the UTF-8
                    // Encoding set above.
                    return request.UploadString(url, "POST", data);
                }

            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error($"WebClientRequest.PostRequest Function - Exception: {ex.Message}{((ex.InnerException != null) ? " - Inner Exception: " + ex.InnerException.Message : "")}");
                Globals.ThisAddIn.Logger.Error($"WebClientRequest.PostRequest Function - Exception: {ex.StackTrace}");
                // Rethrows after logging, so failures such as a timeout or an error status code
                // reach the caller as exceptions.
                throw;
            }
        }
        #endregion

    }
}
