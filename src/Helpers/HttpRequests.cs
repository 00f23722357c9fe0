/*
 * Fetches or sends text over HTTP with HttpWebRequest and returns the response body as a string.
 * Each method makes one attempt and, if anything in it throws, builds the whole request again from
 * the same arguments and tries exactly once more. A failure on that second attempt reaches the
 * caller, and the first exception is dropped. Nothing is shared between calls, and responses are
 * transparently decompressed when the server sends gzip or deflate.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace OutlookAddIn_VSTO.Helpers
{
    public static class HttpRequests
    {
        public static string Get(string uri)
        {
            try
            {
                // First attempt; the request object is local and is never reused by the retry
                // below.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.AutomaticDecompression = DecompressionMethods.GZip |
                    DecompressionMethods.Deflate;

                // GetResponse throws a WebException for error status codes such as 404 or 500, so
                // those also lead to the retry rather than returning a body.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    // The reader uses UTF-8 unless the body starts with a byte order mark, and the
                    // charset in the response headers is not consulted.
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // Retry with a freshly created request, since the first one has already been sent
                // or has failed.
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                    request.AutomaticDecompression = DecompressionMethods.GZip |
                        DecompressionMethods.Deflate;

                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (Stream stream = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    // Rethrows the second attempt's exception with its stack trace intact, so
                    // callers never see why the first attempt failed.
                    throw;
                }

            }
        }

        /// <summary>
        /// method defaults to "POST" but any verb that carries a body, such as "PUT", can be
        /// passed; data is sent as UTF-8.
        /// </summary>
        public static string Post(string uri, string data, string contentType, string method = "POST")
        {
            try
            {
                byte[] dataBytes = Encoding.UTF8.GetBytes(data);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.AutomaticDecompression = DecompressionMethods.GZip |
                   DecompressionMethods.Deflate;

                // ContentLength must be the byte count, not the character count: "é" is 1
                // character but 2 UTF-8 bytes, so "café" gives Length 5.
                request.ContentLength = dataBytes.Length;
                request.ContentType = contentType;
                request.Method = method;

                // Headers and ContentLength must all be set before the request stream is opened;
                // writing fewer bytes than ContentLength leaves the request incomplete.
                using (Stream requestBody = request.GetRequestStream())
                {
                    requestBody.Write(dataBytes, 0, dataBytes.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // The retry encodes the data again and sends the full body a second time, so the
                // server may receive the same POST twice if the first attempt failed after it
                // arrived.
                try
                {
                    byte[] dataBytes = Encoding.UTF8.GetBytes(data);

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

                    request.AutomaticDecompression = DecompressionMethods.GZip |
                        DecompressionMethods.Deflate;
                    request.ContentLength = dataBytes.Length;
                    request.ContentType = contentType;
                    request.Method = method;

                    using (Stream requestBody = request.GetRequestStream())
                    {
                        requestBody.Write(dataBytes, 0, dataBytes.Length);
                    }

                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (Stream stream = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

    }
}
