/*
 * Each request is answered on a thread-pool thread while a background thread keeps accepting, so
 * Ranges is locked when written. Closing the listener in Dispose makes GetContext throw, which
 * ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Serves the files of a folder on 127.0.0.1, answering a "Range: bytes=N-" request with 206
    /// Partial Content unless made to ignore ranges; records the Range headers it was sent.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        public readonly string Url;
        public readonly List<string> Ranges = new List<string>();

        private readonly string _root;
        private readonly bool _honourRange;
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer(string root, bool honourRange = true)
        {
            _root = root;
            _honourRange = honourRange;
            // Binding a TcpListener to port 0 lets the system pick a free port, which is then
            // released and handed to HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                // The URL path is unescaped and joined under the root folder, so "/big.bin" maps
                // to root/big.bin.
                string path = Path.Combine(_root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                if (!File.Exists(path))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }

                using FileStream data = File.OpenRead(path);
                long from = 0;
                string range = context.Request.Headers["Range"];
                if (range != null)
                {
                    lock (Ranges) Ranges.Add(range);
                    if (_honourRange)
                    {
                        // Only the "bytes=N-" form is read: "bytes=200000-" gives from 200000, and
                        // for a 300000-byte file the reply carries "bytes 200000-299999/300000".
                        from = long.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                        context.Response.StatusCode = 206;
                        context.Response.AddHeader("Content-Range", "bytes " + from + "-" + (data.Length - 1) + "/" + data.Length);
                    }
                }
                // Without an honoured range, from stays 0 and the whole file is sent with the
                // default status; with from 200000 the body is 100000 bytes.
                context.Response.ContentLength64 = data.Length - from;
                data.Seek(from, SeekOrigin.Begin);
                data.CopyTo(context.Response.OutputStream);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The downloader closes its size request before reading the body; a range that
                // cannot be served ends the connection.
                context.Response.Abort();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
