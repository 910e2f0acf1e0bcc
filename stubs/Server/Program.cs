// Stand-in for the outside web services the project calls: one HttpListener on 127.0.0.1, at the port given
// on the command line (or to Start), answering from the data files in its Data folder. Each service is a
// static method of Services marked [Route("/path-prefix")], in a file of its own.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Server
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RouteAttribute : Attribute
    {
        public RouteAttribute(string prefix) { Prefix = prefix; }
        public string Prefix { get; }
    }

    public static partial class Services
    {
        /// <summary>The folder of the data files the services answer from.</summary>
        public static string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static void Reply(HttpListenerContext context, int status, string contentType, string body)
            => Reply(context, status, contentType, Encoding.UTF8.GetBytes(body));

        /// <summary>Answers with a data file, or 404 when there is none.</summary>
        static void ReplyFile(HttpListenerContext context, string relativePath, string contentType)
        {
            string path = Path.Combine(DataFolder, relativePath);
            if (File.Exists(path)) Reply(context, 200, contentType, File.ReadAllBytes(path));
            else Reply(context, 404, "text/plain", "not found");
        }
    }

    public sealed class HttpServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly (string prefix, MethodInfo handler)[] routes;

        public HttpServer(int port)
        {
            routes = typeof(Services).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => (route: m.GetCustomAttribute<RouteAttribute>(), m))
                .Where(r => r.route != null)
                .OrderByDescending(r => r.route.Prefix.Length)
                .Select(r => (r.route.Prefix, r.m)).ToArray();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            var route = routes.FirstOrDefault(r => path.StartsWith(r.prefix, StringComparison.OrdinalIgnoreCase));
            try
            {
                if (route.handler == null) { context.Response.StatusCode = 404; context.Response.Close(); return; }
                route.handler.Invoke(null, new object[] { context });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
            }
        }

        public void Dispose() => listener.Close();
    }

    public static class Program
    {
        /// <summary>Server.exe PORT: serves until standard input closes.</summary>
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            using (new HttpServer(port))
            {
                Console.WriteLine("Serving on http://127.0.0.1:" + port + "/");
                while (Console.In.ReadLine() != null) { }
            }
        }
    }
}
