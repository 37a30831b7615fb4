// Stand-in server: the depot's plain HTTPS exchanges https://host:port/depot/{type}, as HttpTransfer sends them.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace StandInServer
{
    internal sealed class Depot
    {
        private readonly Store store;

        public Depot(Store store)
        {
            this.store = store;
        }

        public void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string toolId = request.Headers["toolid"];
            if (string.IsNullOrEmpty(toolId))
            {
                Text(context.Response, 401, "ACF01004: the tool did not identify itself.");
                return;
            }

            byte[] body = Program.ReadBody(request);
            switch (request.Url.AbsolutePath.Substring("/depot/".Length).ToLowerInvariant())
            {
                case "request":
                    Text(context.Response, 200, "OK");
                    break;
                case "response":
                    store.KeepEvents(toolId, body);
                    Text(context.Response, 200, "OK");
                    break;
                case "serverrequests":
                    Program.Reply(context.Response, 200, "text/xml", store.GetRequests());
                    break;
                case "update":
                    store.KeepFiles(toolId, Multipart(request.ContentType, body));
                    Text(context.Response, 200, "OK");
                    break;
                case "finaltransfer":
                    Program.Reply(context.Response, 200, "application/zip", store.Package(toolId, request.Headers["application"], body, null, false));
                    break;
                default:
                    Text(context.Response, 404, "Not found");
                    break;
            }
        }

        private static void Text(HttpListenerResponse response, int status, string text)
        {
            Program.Reply(response, status, "text/plain", Encoding.UTF8.GetBytes(text));
        }

        /// <summary>The files of a multipart/form-data body by their file names.</summary>
        private static Dictionary<string, byte[]> Multipart(string contentType, byte[] body)
        {
            var files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            byte[] boundary = Encoding.ASCII.GetBytes("--" + Regex.Match(contentType ?? string.Empty, "boundary=(.+)").Groups[1].Value.Trim('"'));
            int start = IndexOf(body, boundary, 0);
            while (start >= 0)
            {
                int headerStart = start + boundary.Length + 2;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                int next = IndexOf(body, boundary, headerStart);
                if (headerEnd < 0 || next < 0)
                {
                    break;
                }

                string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                string name = Regex.Match(headers, "filename=\"([^\"]*)\"").Groups[1].Value;
                int contentStart = headerEnd + 4;
                int length = next - 2 - contentStart;
                var content = new byte[Math.Max(0, length)];
                Buffer.BlockCopy(body, contentStart, content, 0, content.Length);
                files[name] = content;
                start = next;
            }

            return files;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
