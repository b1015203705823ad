// Stand-in for the Dropbox service: POST /2/files/upload and /2/files/download of the HTTP API v2
// on a local port. Files live in one folder, addressed by the "path" of the Dropbox-API-Arg header;
// every call must carry the bearer token the stand-in was started with. A wrong token is answered
// 401 and a missing file 409 with a path/not_found error, as the service does.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DropBoxStub
{
    public class DropBoxServer
    {
        readonly HttpListener _listener = new HttpListener();

        public string Folder { get; private set; }
        public string Token { get; private set; }
        public string Url { get; private set; }

        /// <summary>
        /// Port 0 takes a free port.
        /// </summary>
        public DropBoxServer(string folder, string token, int port = 0)
        {
            Folder = Path.GetFullPath(folder);
            Token = token;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
        }

        public void Start()
        {
            Directory.CreateDirectory(Folder);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Serve(_listener.GetContext());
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

        void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            using (HttpListenerResponse response = context.Response)
            {
                string call = request.Url.AbsolutePath;
                Match path = Regex.Match(request.Headers["Dropbox-API-Arg"] ?? "", "\"path\"\\s*:\\s*\"/?([^\"]*)\"");
                if (request.Headers["Authorization"] != "Bearer " + Token)
                {
                    Reply(response, 401, "text/plain", "Error in call to API function \"" + call.Substring(3) + "\": Invalid authorization value in HTTP header \"Authorization\"");
                }
                else if (request.HttpMethod != "POST" || !path.Success || (call != "/2/files/upload" && call != "/2/files/download"))
                {
                    Reply(response, 400, "text/plain", "Error in call to API function \"" + call + "\": bad request");
                }
                else
                {
                    string file = Path.Combine(Folder, Path.GetFileName(path.Groups[1].Value));
                    if (call == "/2/files/upload")
                    {
                        using (Stream output = File.Create(file))
                        {
                            request.InputStream.CopyTo(output);
                        }
                        Reply(response, 200, "application/json", "{\"name\":\"" + Path.GetFileName(file) + "\",\"path_display\":\"/" + Path.GetFileName(file) + "\",\"size\":" + new FileInfo(file).Length + "}");
                    }
                    else if (!File.Exists(file))
                    {
                        Reply(response, 409, "application/json", "{\"error_summary\": \"path/not_found/..\", \"error\": {\".tag\": \"path\", \"path\": {\".tag\": \"not_found\"}}}");
                    }
                    else
                    {
                        byte[] content = File.ReadAllBytes(file);
                        response.StatusCode = 200;
                        response.ContentType = "application/octet-stream";
                        response.OutputStream.Write(content, 0, content.Length);
                    }
                }
            }
        }

        static void Reply(HttpListenerResponse response, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
