/*
 * Serves canned HTTP answers on a free loopback port and installs itself as the process-wide
 * default proxy. A background thread takes requests one at a time, records the method and target
 * address with the body, and replies with the caller's answer. Dispose restores the earlier proxy
 * and closes the listener, which ends the thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WPFExplorer.Tests
{
    /// <summary>
    /// A loopback HTTP listener that the code under test reaches as its proxy, through
    /// WebRequest.DefaultWebProxy, so the code's own addresses stay as they are. Each request is
    /// answered with answer(method, address), 404 for null, and kept with its body.
    /// </summary>
    class ProxyListener : IDisposable
    {
        HttpListener listener = new HttpListener();
        /// <summary>
        /// Captured when the object is built, so Dispose can put back whatever proxy was in place
        /// before.
        /// </summary>
        IWebProxy previous = WebRequest.DefaultWebProxy;
        Func<string, string, string> answer;
        public List<string> requests = new List<string>();
        public List<string> bodies = new List<string>();

        public ProxyListener(Func<string, string, string> answer)
        {
            this.answer = answer;
            // Binding to port 0 lets the OS pick a free port; the socket is stopped at once so
            // HttpListener can take that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The wildcard host accepts proxied requests whatever host their target address names.
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            // A background thread does not keep the test process alive if Dispose is never called.
            Thread t = new Thread(serve);
            t.IsBackground = true;
            t.Start();
        }

        void serve()
        {
            while (true)
            {
                HttpListenerContext c;
                try
                {
                    // Once Dispose closes the listener, GetContext throws, and returning here ends
                    // the loop.
                    c = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Host plus path and query drops the scheme and port, giving strings such as
                // "host/path?x=1" for tests to compare.
                string address = c.Request.Url.Host + c.Request.Url.PathAndQuery;
                lock (requests)
                {
                    requests.Add(c.Request.HttpMethod + " " + address);
                    // The body is read before answering and is stored under the same lock, so
                    // bodies[i] belongs to requests[i].
                    bodies.Add(new StreamReader(c.Request.InputStream).ReadToEnd());
                }
                string text = answer(c.Request.HttpMethod, address);
                if (text == null) c.Response.StatusCode = 404;
                else
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    c.Response.OutputStream.Write(data, 0, data.Length);
                }
                // Closing the response sends it; with a null answer the client sees a 404 with an
                // empty body.
                c.Response.Close();
            }
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = previous;
            listener.Close();
        }
    }
}
