/*
 * Serves a fixed map of relative paths to byte arrays over HTTP on 127.0.0.1. The constructor
 * finds a free port, starts the listener and runs Serve on a background task. Serve handles one
 * request at a time until Dispose closes the listener. The pending GetContextAsync then throws,
 * which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Alrano.AutoUpdater.Tests
{
    /// <summary>
    /// 测试用的本机HTTP服务器 只监听127.0.0.1 提供给定的文件
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> files;

        public LocalServer(Dictionary<string, byte[]> files)
        {
            this.files = files;
            // Binding to port 0 lets the OS pick a free port. The probe is stopped right away so
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // The leading slash is trimmed, so "/Setup/Alrano.zip" matches the key
                // "Setup/Alrano.zip". The lookup is case-sensitive.
                if (files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out byte[] data))
                {
                    // The length is set before writing, so clients can read the size from the
                    // headers.
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    // An unknown path gets a 404 with an empty body.
                    context.Response.StatusCode = 404;
                }
                // Closing sends the response and frees the connection. The next request is only
                // accepted after this.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
