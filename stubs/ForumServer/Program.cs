// Stand-in for a FORUM archive server (the parts the DICOM gateway and its configuration tool talk to): it registers
// "_czmforum._tcp" through the DNS-SD stand-in (stubs/Apple.DNSSD) with the TXT record "url" of its autoconfiguration,
// serves that forumConfiguration XML over HTTP, and answers the temporary-AE request plugin/v1_1/dicomConfiguration
// with an AE title kept per requesting plugin host. HTTP on the --address (any 127.x address is this machine), which
// is registered as its host, so several stand-ins are told apart. It stops on a "quit" line or end of input.
// Usage: ForumServer.exe [--address 127.0.0.1] [--port 8080] [--name FORUM] [--aet FORUMARCHIVE] [--mwl-aet FORUMMWL]
//                        [--dicom-port 11112] [--plugin-port 11113]
namespace ForumServer
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text;
    using System.Threading;

    using Apple.DNSSD;

    public static class Program
    {
        private const string ConfigurationPath = "/rest/autoconfig/forumConfiguration";

        private const string TempAePath = "/plugin/v1_1/dicomConfiguration";

        private static readonly Dictionary<string, string> TempAes = new Dictionary<string, string>();

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>
            {
                { "--address", "127.0.0.1" }, { "--port", "8080" }, { "--name", "FORUM" }, { "--aet", "FORUMARCHIVE" },
                { "--mwl-aet", "FORUMMWL" }, { "--dicom-port", "11112" }, { "--plugin-port", "11113" },
            };
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (!options.ContainsKey(args[i]))
                {
                    Console.Error.WriteLine("unknown option " + args[i]);
                    return 2;
                }

                options[args[i]] = args[i + 1];
            }

            var port = int.Parse(options["--port"]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + options["--address"] + ":" + port + "/");
            listener.Start();
            new Thread(() => Serve(listener, options)) { IsBackground = true }.Start();

            var txt = new TextRecord();
            txt.SetValue("url", ConfigurationPath);
            string registeredName = null;
            using (DNSService.Register(0, 0, options["--name"], "_czmforum._tcp", null, options["--address"], port, txt.GetBytes(), (s, f, e, name, r, d) => registeredName = name))
            {
                Console.WriteLine("FORUM stand-in '{0}' on http://{1}:{2}/ (registered _czmforum._tcp)", registeredName, options["--address"], port);
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                }
            }

            listener.Close();
            return 0;
        }

        private static void Serve(HttpListener listener, Dictionary<string, string> options)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var path = context.Request.Url.AbsolutePath.TrimEnd('/');
                string body = null;
                if (path == ConfigurationPath)
                {
                    body = ForumConfiguration(options);
                }
                else if (path == TempAePath && !string.IsNullOrEmpty(context.Request.QueryString["pluginIPAdress"]))
                {
                    body = TempAe(context.Request.QueryString["pluginIPAdress"], options["--plugin-port"]);
                }

                context.Response.StatusCode = body == null ? 404 : 200;
                var bytes = Encoding.UTF8.GetBytes(body ?? "not found");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>The same plugin host always gets the same temporary AE title; a new host gets the next one.</summary>
        private static string TempAe(string pluginHost, string pluginPort)
        {
            string aet;
            lock (TempAes)
            {
                if (!TempAes.TryGetValue(pluginHost, out aet))
                {
                    aet = "TMPAE" + (TempAes.Count + 1).ToString("D4");
                    TempAes[pluginHost] = aet;
                }
            }

            return "{\"pluginAETitle\":\"" + aet + "\",\"pluginPort\":" + pluginPort + "}";
        }

        private static string ForumConfiguration(Dictionary<string, string> o)
        {
            Func<string, string, string> service = (element, aet) =>
                "<" + element + "><applicationEntityTitle>" + aet + "</applicationEntityTitle><autoconfigUID>" + o["--name"] + "-" + aet
                + "</autoconfigUID><port>" + o["--dicom-port"] + "</port></" + element + ">";
            return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><forumConfiguration><dicomConfiguration>"
                + service("dicomModalityWorklistConfiguration", o["--mwl-aet"]) + service("dicomQueryConfiguration", o["--aet"])
                + service("dicomRetrieveConfiguration", o["--aet"]) + service("dicomStorageConfiguration", o["--aet"])
                + "</dicomConfiguration><metaInformation/><systemConfiguration><forumHTTPPort>" + o["--port"]
                + "</forumHTTPPort><forumPluginInterfaceVersion>1.0,1.1</forumPluginInterfaceVersion></systemConfiguration>"
                + "<systemInformation><forumAutoconfigurationMode>AUTOMATIC</forumAutoconfigurationMode><forumServerStatus>OK"
                + "</forumServerStatus></systemInformation></forumConfiguration>";
        }
    }
}
