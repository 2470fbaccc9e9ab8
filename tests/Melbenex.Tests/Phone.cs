using Android;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Melbenex.Tests
{
    /// <summary> WikiJump installed and started on the Android stand-in as the example starts it, once for all tests </summary>
    static class Phone
    {
        static WebForm page;
        static readonly object starting = new object();

        /// <summary> A server on this machine that answers each request with what it received; /missing is not found </summary>
        public static readonly string Server = Serve();

        public static WebForm Page
        {
            get
            {
                lock (starting)
                    if (page == null)
                    {
                        Host.Install(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"), typeof(WikiJump.Droid.MainActivity).Assembly);
                        Host.Launch();
                        Host.Idle(30000);
                        // The start page can't be reached from here: its connection error is shown.
                        Host.Tap("Exit");
                        page = (WebForm)Xamarin.Forms.Application.Current.MainPage;
                    }
                return page;
            }
        }

        public static WebView WebView => Page.GetWebView();

        static System.Collections.Generic.List<string> Output => Host.Output;

        public static int Mark()
        {
            lock (Output)
                return Output.Count;
        }

        /// <summary> Whether a line printed since the mark holds the text, waiting a while for it </summary>
        public static bool Printed(int mark, string text, int milliseconds = 5000)
        {
            for (var waited = 0; waited <= milliseconds; waited += 20, Thread.Sleep(20))
                lock (Output)
                    for (var i = mark; i < Output.Count; i++)
                        if (Output[i].Contains(text))
                            return true;
            return false;
        }

        static string Serve()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    var context = server.GetContext();
                    var request = context.Request;
                    var reply = request.HttpMethod + " " + request.Url.AbsolutePath + " " + request.Headers["X-Test"] + " " + request.Headers["Cookie"] + " " + new StreamReader(request.InputStream).ReadToEnd();
                    if (request.Url.AbsolutePath == "/cookie")
                    {
                        context.Response.AppendHeader("Set-Cookie", "served=yes; Path=/");
                        context.Response.AppendHeader("Set-Cookie", "deep=1; Path=/echo");
                    }
                    if (request.Url.AbsolutePath == "/missing")
                        context.Response.StatusCode = 404;
                    using (var writer = new StreamWriter(context.Response.OutputStream))
                        writer.Write(reply);
                }
            });
            return url;
        }
    }
}
