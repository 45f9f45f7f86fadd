/*
 * Hosts the auto-configuration REST endpoint. Create tries each port in a range until an
 * HttpListener starts, then hands that listener to an instance whose background thread answers
 * requests until Dispose closes it. Each GET path is passed to RestService.Get. A null body
 * becomes a 404 with an empty body; anything else becomes a 200 carrying the body as UTF-8 XML.
 */
namespace Sylelin.GenericDevice.AutoConfiguration
{
    using System;
    using System.Net;
    using System.Text;
    using System.Threading;

    /// <summary>Serves RestService over HTTP on one port (all interfaces), on an HttpListener.</summary>
    public class RestServiceHost : IRestServiceHost
    {
        private readonly HttpListener listener;

        /// <summary>
        /// The constructor is private, so a host only ever exists around a listener that has
        /// already started. The serving thread starts at once.
        /// </summary>
        private RestServiceHost(HttpListener listener, int port)
        {
            this.listener = listener;
            this.Port = port;
            // A background thread does not keep the process alive after the foreground threads
            // end.
            var thread = new Thread(this.Serve) { IsBackground = true, Name = "RestServiceHost:" + port };
            thread.Start();
        }

        public int Port { get; private set; }

        /// <summary>Starts a host on the first port of fromPort..untilPort that is free; throws when none is.</summary>
        public static IRestServiceHost Create(int fromPort, int untilPort)
        {
            Exception lastError = null;
            // Both ends of the range are included: Create(8080, 8082) tries 8080, 8081 and 8082.
            // When fromPort is greater than untilPort, no port is tried and the inner exception is
            // null.
            for (var port = fromPort; port <= untilPort; port++)
            {
                var listener = new HttpListener();
                listener.Prefixes.Add("http://*:" + port + "/");
                try
                {
                    listener.Start();
                    return new RestServiceHost(listener, port);
                }
                catch (Exception ex)
                {
                    lastError = ex;
                    // A listener that failed to start is closed before the next port is tried.
                    // Only the last failure is kept, as the inner exception.
                    listener.Close();
                }
            }

            throw new AnnouncerException(string.Format("No free port for the REST service in {0}..{1}", fromPort, untilPort), lastError);
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives. Once Dispose closes the listener
                    // it throws, and the thread ends.
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }

                try
                {
                    // Methods other than GET get a null body and therefore a 404.
                    var body = context.Request.HttpMethod == "GET" ? RestService.Get(context.Request.Url.AbsolutePath) : null;
                    context.Response.StatusCode = body == null ? 404 : 200;
                    context.Response.ContentType = "application/xml; charset=utf-8";
                    var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // A failure while answering aborts this one connection; the loop goes on with
                    // the next request.
                    context.Response.Abort();
                }
            }
        }
    }
}
