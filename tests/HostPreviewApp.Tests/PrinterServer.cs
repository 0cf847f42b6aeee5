/*
 * Serves fixed text over HTTP on a loopback port, so helpers that query a printer can be tested
 * without one. The constructor starts the listener and a thread that answers one request at a
 * time. When Dispose closes the listener, the blocked GetContext throws and the empty catch ends
 * the thread.
 */
namespace HostPreviewApp.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// A printer on 127.0.0.1 that answers each protocol's path with its text, and 404 elsewhere.
    /// </summary>
    public sealed class PrinterServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly Dictionary<string, string> m_answers;

        public PrinterServer(Dictionary<string, string> answers)
        {
            m_answers = answers;
            Address = "127.0.0.1:" + FreePort();
            m_listener.Prefixes.Add("http://" + Address + "/");
            m_listener.Start();
            // A background thread does not keep the test process alive while it is still waiting
            // for a request.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address { get; }

        public static int FreePort()
        {
            // Port 0 asks the system for any unused port. The probe is stopped at once so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = m_listener.GetContext();
                    string answer;
                    // AbsolutePath leaves out the query, and trimming slashes turns
                    // /LEDMCapPrinter into the key LEDMCapPrinter.
                    if (m_answers.TryGetValue(context.Request.Url.AbsolutePath.Trim('/'), out answer))
                    {
                        byte[] body = Encoding.ASCII.GetBytes(answer);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }

                    // Close sends the response; without it the client would keep waiting for the
                    // body.
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
