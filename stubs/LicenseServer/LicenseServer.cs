// Stand-in for the licence server: it answers every request with 403 and a refusal, so no
// registration is ever accepted. Usage: LicenseServerStub.exe [port] (default 18090; the add-in's
// default LicenseServer setting is http://localhost:18090/register).
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenseServerStub
{
    public class LicenseServer
    {
        readonly HttpListener _listener = new HttpListener();

        public string Url { get; private set; }

        public LicenseServer(int port)
        {
            Url = "http://localhost:" + port + "/";
            _listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (HttpListenerResponse response = _listener.GetContext().Response)
                        {
                            byte[] body = Encoding.UTF8.GetBytes("Registration refused: this licence server is a stand-in and accepts no key.");
                            response.StatusCode = 403;
                            response.ContentType = "text/plain";
                            response.OutputStream.Write(body, 0, body.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // stopped
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        static void Main(string[] args)
        {
            var server = new LicenseServer(args.Length > 0 ? int.Parse(args[0]) : 18090);
            server.Start();
            Console.WriteLine("Licence server stand-in at {0} (refuses every registration)", server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
