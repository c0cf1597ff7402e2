// The stand-in for the product's update server: serves over HTTP the files of a folder, the
// update.xml that the program's "Check for updates" reads and the placeholder download it names.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace WindowsFirewallControl.ServiceStub
{
    /// <summary>
    /// Answers a request for a file name under the prefix with that file of the folder, anything
    /// else with 404, until disposed.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        public const string DefaultPrefix = "http://localhost:8734/";

        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_Folder;

        public UpdateServer(string prefix, string folder)
        {
            m_Folder = folder;
            m_Listener.Prefixes.Add(prefix);
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return; // stopped
                }

                HttpListenerResponse response = context.Response;
                try
                {
                    string file = Path.Combine(m_Folder, Path.GetFileName(context.Request.Url.LocalPath));
                    if (File.Exists(file))
                    {
                        byte[] body = File.ReadAllBytes(file);
                        response.ContentLength64 = body.Length;
                        response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                    response.Close();
                }
                catch (Exception e) when (e is HttpListenerException || e is IOException || e is ArgumentException)
                {
                    // The client went away, or the name is no file name.
                    response.Abort();
                }
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}
