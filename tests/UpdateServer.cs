/*
 * Serves test responses over HTTP. A background thread answers each request with the text stored
 * in Files under its URL path, or with 404 and "not found". The constructor installs it as the
 * default WebRequest proxy, so requests for any host reach it. Dispose restores the earlier proxy
 * and closes the listener, which ends the serving thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Launcher.Tests
{
    /// <summary>
    /// Serves files by URL path on this machine and is set as the process-wide proxy, so that
    /// every request the code makes to the update server's fixed URLs arrives here.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        /// <summary>
        /// Captured when the field is initialised, before the constructor replaces the default
        /// proxy.
        /// </summary>
        private readonly IWebProxy m_PreviousProxy = WebRequest.DefaultWebProxy;

        /// <summary>
        /// Keyed by absolute path, such as /list.xml. Serve reads it under a lock on the dictionary
        /// itself, so changes made while serving should take that lock too.
        /// </summary>
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();

        public UpdateServer()
        {
            // Binding port 0 lets the system pick a free port. The probe is stopped so
            // HttpListener can bind that port next.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The wildcard host accepts any Host header, which proxied requests for other hosts
            // carry.
            m_Listener.Prefixes.Add(string.Format("http://*:{0}/", port));
            m_Listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy(string.Format("http://127.0.0.1:{0}/", port));
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and returning here ends the
                // thread.
                try { context = m_Listener.GetContext(); }
                catch { return; }

                string content;
                lock (Files)
                    Files.TryGetValue(context.Request.Url.AbsolutePath, out content);
                var body = Encoding.UTF8.GetBytes(content ?? "not found");
                // A missing path still sends the "not found" body along with the 404 status.
                context.Response.StatusCode = content == null ? 404 : 200;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = m_PreviousProxy;
            m_Listener.Close();
        }
    }
}
