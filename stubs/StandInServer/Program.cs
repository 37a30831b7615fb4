// Stand-in for the broker (WCF SOAP) and depot (HTTP) servers that 009 talks to, which can't be had.
// It listens on https://localhost:{port}/ only (loopback); the certificate is set up by start.sh.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace StandInServer
{
    internal static class Program
    {
        /// <summary>
        /// StandInServer [--port N] [--data DIR] [--user NAME:PASSWORD]...: serves until killed. The users are the
        /// broker's accounts; DIR keeps what the clients upload (default: ServerData beside the program).
        /// </summary>
        private static int Main(string[] args)
        {
            int port = 48481;
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerData");
            var store = new Store(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"));
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--data":
                        data = args[i + 1];
                        break;
                    case "--user":
                        string[] user = args[i + 1].Split(new[] { ':' }, 2);
                        store.Users[user[0]] = user.Length > 1 ? user[1] : string.Empty;
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 2;
                }
            }

            store.Folder = data;
            Directory.CreateDirectory(data);
            var broker = new Broker(store);
            var depot = new Depot(store);
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("https://localhost:{0}/", port));
            listener.Start();
            Console.WriteLine("Stand-in server on https://localhost:{0}/, data in {1}", port, data);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        string path = context.Request.Url.AbsolutePath;
                        if (path.StartsWith("/depot/", StringComparison.OrdinalIgnoreCase))
                        {
                            depot.Answer(context);
                        }
                        else
                        {
                            broker.Answer(context);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                        try
                        {
                            context.Response.StatusCode = 500;
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                    finally
                    {
                        context.Response.Close();
                    }
                });
            }
        }

        internal static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                return body.ToArray();
            }
        }

        internal static void Reply(HttpListenerResponse response, int status, string contentType, byte[] content)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
