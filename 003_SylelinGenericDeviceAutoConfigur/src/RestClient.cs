/*
 * Fetches an auto-configuration document over HTTP and returns its body as text, or null when the
 * request fails with a WebException.
 */
namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;
    using System.IO;
    using System.Net;

    public class RestClient : IRestClient
    {
        private const int TimeoutMilliseconds = 5000;

        public string TryDownloadAutoConfiguration(Uri uri)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                // With no proxy, the request goes straight to the host in the URI.
                request.Proxy = null;
                // Both the wait for the response and each stream read are capped at 5 seconds. A
                // timeout surfaces as a WebException and so yields null.
                request.Timeout = TimeoutMilliseconds;
                request.ReadWriteTimeout = TimeoutMilliseconds;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException)
            {
                // GetResponse also throws WebException for error status codes, so those return
                // null too.
                return null;
            }
        }
    }
}
