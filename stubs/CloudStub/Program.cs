// A stand-in for the cloud server that DataPostDll calls, not that server: it serves only the calls the library makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

namespace CloudStub
{
    public static class Program
    {
        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            Start(prefix);
            Console.WriteLine("CloudStub listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        // Starts the listener and serves it on a background thread until it is stopped.
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(HttpListener listener)
        {
            var posts = new List<KeyValuePair<string, byte[]>>();
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                var request = context.Request;
                string path = request.Url.AbsolutePath;
                string userID = request.QueryString["userID"] ?? "";
                if (!HasBasicAuth(request.Headers["Authorization"]))
                {
                    Reply(context, 401, new { error = "unauthorized" });
                }
                else if (request.HttpMethod == "POST")
                {
                    var body = new MemoryStream();
                    request.InputStream.CopyTo(body);
                    posts.Add(new KeyValuePair<string, byte[]>(path, body.ToArray()));
                    Reply(context, 200, new { path = path, received = body.Length });
                }
                else if (path == "/GetLicense")
                {
                    // A licence server: the stand-in always refuses.
                    Reply(context, 200, new { userID = userID, licensed = false });
                }
                else if (path == "/GetTimeZone")
                {
                    if (userID == "" || string.IsNullOrEmpty(request.QueryString["password"]))
                    {
                        Reply(context, 401, new { error = "unauthorized" });
                    }
                    else
                    {
                        Reply(context, 200, new { userID = userID, timeZone = TimeZoneInfo.Local.Id });
                    }
                }
                else
                {
                    Reply(context, 200, new { status = "up", posts = posts.Count });
                }
            }
        }

        static bool HasBasicAuth(string header)
        {
            if (header == null || !header.StartsWith("Basic "))
            {
                return false;
            }
            try
            {
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
                return pair.Length == 2 && pair[0] != "";
            }
            catch (FormatException)
            {
                return false;
            }
        }

        static void Reply(HttpListenerContext context, int status, object body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body, JsonOptions));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
