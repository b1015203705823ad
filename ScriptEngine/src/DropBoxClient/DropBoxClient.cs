using System;
using System.Configuration;
using System.IO;
using System.Net;

namespace DropBoxClient
{
    /// <summary>
    /// The program's client of the Dropbox HTTP API v2: uploads and downloads a file by its name in
    /// the app folder. The access token and the content address come from the application's
    /// settings (DropBoxAccessToken, DropBoxContentUrl).
    /// </summary>
    public class DropBoxClient
    {
        private static readonly Lazy<DropBoxClient> _instance = new Lazy<DropBoxClient>(() => new DropBoxClient());

        public static DropBoxClient Instance
        {
            get { return _instance.Value; }
        }

        public string AccessToken { get; set; }
        public string ContentUrl { get; set; }

        private DropBoxClient()
        {
            AccessToken = ConfigurationManager.AppSettings["DropBoxAccessToken"];
            ContentUrl = ConfigurationManager.AppSettings["DropBoxContentUrl"] ?? "https://content.dropboxapi.com";
        }

        public void UploadStream(string fileName, Stream stream)
        {
            using (Send("upload", "{\"path\":" + JsonPath(fileName) + ",\"mode\":\"overwrite\"}", stream))
            {
            }
        }

        /// <summary>
        /// Returns the whole file in a seekable stream.
        /// </summary>
        public Stream DownloadStream(string path)
        {
            using (HttpWebResponse response = Send("download", "{\"path\":" + JsonPath(path) + "}", null))
            using (Stream body = response.GetResponseStream())
            {
                MemoryStream result = new MemoryStream();
                body.CopyTo(result);
                result.Seek(0, SeekOrigin.Begin);
                return result;
            }
        }

        private HttpWebResponse Send(string call, string apiArg, Stream content)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ContentUrl.TrimEnd('/') + "/2/files/" + call);
            request.Method = "POST";
            request.Headers.Add("Authorization", "Bearer " + AccessToken);
            request.Headers.Add("Dropbox-API-Arg", apiArg);
            request.ContentType = "application/octet-stream";
            try
            {
                if (content != null)
                {
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        content.CopyTo(requestStream);
                    }
                }
                else
                {
                    request.ContentLength = 0;
                }
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    throw;
                }
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    throw new Exception("Dropbox " + call + " failed: " + reader.ReadToEnd(), ex);
                }
            }
        }

        /// <summary>
        /// A file is addressed by its name in the app folder: "a.zip" becomes "/a.zip".
        /// </summary>
        private static string JsonPath(string fileName)
        {
            return "\"/" + Path.GetFileName(fileName).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
