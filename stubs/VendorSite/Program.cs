// Stands in for the vendor web site www.device-vendor.example, reached as the program's http_proxy: serves site/<path>; a folder named *.zip is sent zipped.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace VendorSite
{
    /// <summary>
    /// A plain HTTP/1.1 server on 127.0.0.1 (TcpListener: HttpListener refuses proxy requests whose host isn't its own prefix).
    /// </summary>
    internal static class Program
    {
        private const string SiteHost = "www.device-vendor.example";

        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site");
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"Vendor site {SiteHost} on 127.0.0.1:{port} (http_proxy=http://127.0.0.1:{port}/), files from {root}");
            while (true)
                using (var client = listener.AcceptTcpClient())
                    try
                    {
                        Serve(client.GetStream(), root);
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine(e.Message);
                    }
        }

        private static void Serve(Stream stream, string root)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            var request = reader.ReadLine()?.Split(' ');          // "GET http://host/path HTTP/1.1" (proxy form) or "GET /path HTTP/1.1"
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }  // headers
            if (request == null || request.Length != 3) return;

            var url = new Uri(new Uri("http://" + SiteHost), request[1]);
            var path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/')));
            byte[] body = null;
            if (request[0] == "GET" && url.Host == SiteHost && path.StartsWith(root + Path.DirectorySeparatorChar))
            {
                if (File.Exists(path))
                    body = File.ReadAllBytes(path);
                else if (Directory.Exists(path) && path.EndsWith(".zip"))
                    body = Zip(path);
            }

            var status = body == null ? "404 Not Found" : "200 OK";
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request[0]} {url} -> {status}, {body?.Length ?? 0} bytes");
            body = body ?? Encoding.ASCII.GetBytes(status);
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        /// <summary>Zip the files of a folder (firmware image, Info.xml, web_data.bin) as one archive.</summary>
        private static byte[] Zip(string folder)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
                    foreach (var file in Directory.GetFiles(folder))
                        using (var entry = zip.CreateEntry(Path.GetFileName(file)).Open())
                        {
                            var data = File.ReadAllBytes(file);
                            entry.Write(data, 0, data.Length);
                        }
                return ms.ToArray();
            }
        }
    }
}
