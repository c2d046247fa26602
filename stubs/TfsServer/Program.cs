// Stand-in for the TFS application tier: a small HTTP server on this machine only, started as
// `mono TfsServer.exe <prefix>` (e.g. http://127.0.0.1:8080/tfs/). It serves the warehouse control
// web service's GetProcessingStatus, ProcessWarehouse and ProcessAnalysisDatabase (SOAP 1.1) at
// <prefix>TeamFoundation/Administration/v3.0/WarehouseControlService.asmx, and answers a GET of
// any other path under the prefix with a small page. It prints each request it answers.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace TfsServer
{
    internal static class Program
    {
        private const string WarehouseServicePath = "TeamFoundation/Administration/v3.0/WarehouseControlService.asmx";

        private static int Main(string[] args)
        {
            Uri prefix;
            if (args.Length != 1 || !Uri.TryCreate(args[0].TrimEnd('/') + "/", UriKind.Absolute, out prefix)
                || !IPAddress.IsLoopback(Dns.GetHostAddresses(prefix.Host)[0]))
            {
                Console.Error.WriteLine("Usage: TfsServer.exe http://127.0.0.1:<port>/<path>/ (this machine only)");
                return 2;
            }

            var warehouse = new WarehouseControlService(Environment.GetEnvironmentVariable("TFS_STANDIN_DATA") ?? ".");
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix.ToString());
            listener.Start();
            Console.WriteLine("Listening on " + prefix);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string answer;
                string contentType = "text/html; charset=utf-8";
                string description = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery;
                if (context.Request.HttpMethod == "POST" && path.EndsWith("/" + WarehouseServicePath, StringComparison.OrdinalIgnoreCase))
                {
                    string operation;
                    answer = warehouse.Answer(XDocument.Parse(body), out operation);
                    contentType = "text/xml; charset=utf-8";
                    description += " " + operation + String.Concat(warehouse.Changes.Select(c => Environment.NewLine + c));
                }
                else
                {
                    answer = "<html><head><title>Team Foundation Server</title></head><body>" + WebUtility.HtmlEncode(path) + "</body></html>";
                }
                Console.WriteLine(description);

                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
