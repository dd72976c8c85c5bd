// Replacement for the web server that serves the app (/gallatia/sample.jpg, /gallatia/redir.aspx); also answers as an HTTP proxy for Flickr's hosts.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GallatiaSite
{
    public static class LocalSite
    {
        internal static readonly string Root = Path.GetDirectoryName(typeof(LocalSite).Assembly.Location);
        private static readonly HttpClient _client = new HttpClient(new HttpClientHandler { UseProxy = false });

        /// <summary>
        /// Starts serving on localhost (port 0 picks a free port) on a background thread and returns the base
        /// address, e.g. http://localhost:5123. The same address works as an HTTP proxy for Flickr's hosts.
        /// </summary>
        public static string Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                int status = 200;
                string type = "image/jpeg";
                byte[] body;
                try
                {
                    // Request line and headers; the requests served here carry no body.
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = reader.ReadLine().Split(' ');
                    string host = null, line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                        if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                            host = line.Substring(5).Trim().Split(':')[0];
                    }
                    // A proxy request names the absolute address; a direct one only the path.
                    string target = request[1];
                    if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    {
                        Uri uri = new Uri(target);
                        host = uri.Host;
                        target = uri.PathAndQuery;
                    }
                    int q = target.IndexOf('?');
                    string path = q < 0 ? target : target.Substring(0, q);
                    string query = q < 0 ? "" : target.Substring(q + 1);

                    if (host.Equals(Flickr.ApiHost, StringComparison.OrdinalIgnoreCase))
                    {
                        type = "text/xml; charset=utf-8";
                        body = path == "/services/rest/" ? Encoding.UTF8.GetBytes(Flickr.Rest(query)) : null;
                    }
                    else if (Flickr.IsPhotoHost(host))
                        body = Flickr.Image(path);
                    else if (path == "/gallatia/sample.jpg")
                        body = File.ReadAllBytes(Path.Combine(Root, "sample.jpg"));
                    else if (path == "/gallatia/redir.aspx" && query.Contains("i="))
                        body = Redirect(Uri.UnescapeDataString(query.Substring(query.IndexOf("i=") + 2)));
                    else
                        body = null;
                    if (body == null)
                    {
                        status = 404;
                        type = "text/plain";
                        body = Encoding.ASCII.GetBytes("Not found");
                    }
                }
                catch (Exception e)
                {
                    status = 500;
                    type = "text/plain";
                    body = Encoding.UTF8.GetBytes(e.Message);
                }
                string head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                    status, status == 200 ? "OK" : status == 404 ? "Not Found" : "Internal Server Error", type, body.Length);
                stream.Write(Encoding.ASCII.GetBytes(head));
                stream.Write(body);
            }
        }

        /// <summary>
        /// Gives the bytes of the image at url from this site's origin, so the program may read its pixels:
        /// Flickr photos come from the local store, anything else is fetched.
        /// </summary>
        static byte[] Redirect(string url)
        {
            Uri uri = new Uri(url);
            if (Flickr.IsPhotoHost(uri.Host))
                return Flickr.Image(uri.AbsolutePath);
            return _client.GetByteArrayAsync(uri).Result;
        }
    }
}
