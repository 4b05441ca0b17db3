// Stand-in for the CDN: a static file server on 127.0.0.1 at a free port, serving one folder
// (query strings ignored). The example and the tests use it; its address reaches the code as a
// setting (AppSetting.SetCDN or the `cdn` text resource).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Stubs
{
    public sealed class CdnServer : IDisposable
    {
        private readonly string mRoot;
        private HttpListener mListener;

        public CdnServer(string root)
        {
            mRoot = Path.GetFullPath(root);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Start();
        }

        private readonly int port;

        /// <summary>The base address, ending in '/'.</summary>
        public string url => "http://127.0.0.1:" + port + "/";

        public void Start()
        {
            mListener = new HttpListener();
            mListener.Prefixes.Add(url);
            mListener.Start();
            var listener = mListener;
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        public void Stop()
        {
            mListener?.Close();
            mListener = null;
        }

        public void Dispose() => Stop();

        private void Serve(HttpListenerContext context)
        {
            try
            {
                string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                string path = Path.GetFullPath(Path.Combine(mRoot, relative));
                if (!path.StartsWith(mRoot) || !File.Exists(path))
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    byte[] bytes = File.ReadAllBytes(path);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }
    }
}
