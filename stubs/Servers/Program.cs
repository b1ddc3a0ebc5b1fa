// Stand-in for the outside servers, on 127.0.0.1 only:
//   licence <port>         the licence server that Reg asks; it always refuses and decodes nothing.
//   app <port> <folder>    the app's web API and file server that the AR scene downloads from.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "licence")
                Licence(int.Parse(args[1]));
            else if (args.Length == 3 && args[0] == "app")
                App(int.Parse(args[1]), args[2]);
            else
            {
                Console.Error.WriteLine("usage: Servers licence <port> | Servers app <port> <folder>");
                Environment.Exit(2);
            }
            Console.WriteLine("listening on 127.0.0.1:" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Answers getBindInfo.action and bind.action with a refusal, whatever is posted.</summary>
        public static HttpListener Licence(int port)
        {
            return Serve(port, request =>
            {
                string path = request.Url.AbsolutePath;
                if (request.HttpMethod != "POST" || !(path.EndsWith("/getBindInfo.action") || path.EndsWith("/bind.action")))
                    return null;
                return Encoding.UTF8.GetBytes("{\"code\":\"005\",\"message\":\"refused by the stand-in licence server\"}");
            });
        }

        /// <summary>Answers the web API from folder/P.json and serves the folder's files.</summary>
        public static HttpListener App(int port, string folder)
        {
            return Serve(port, request =>
            {
                string path = request.Url.AbsolutePath;
                if (path == "/ar/checkAppByPackage" || path == "/ar/getApp")
                {
                    string file = Path.Combine(folder, request.QueryString["package"] + ".json");
                    string reply = File.Exists(file) ? "{\"success\":true,\"data\":" + File.ReadAllText(file) + "}" : "{\"success\":false}";
                    return Encoding.UTF8.GetBytes(reply);
                }
                string served = Path.Combine(folder, Uri.UnescapeDataString(path).TrimStart('/'));
                return File.Exists(served) ? File.ReadAllBytes(served) : null;
            });
        }

        /// <summary>Runs answer on each request in the background; null from it is a 404.</summary>
        static HttpListener Serve(int port, Func<HttpListenerRequest, byte[]> answer)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    byte[] body = answer(context.Request);
                    context.Response.StatusCode = body == null ? 404 : 200;
                    body = body ?? Encoding.UTF8.GetBytes("not found");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
