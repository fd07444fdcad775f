// Stand-in for the program maker's web service (see README, "Stand-ins"). It listens on a loopback
// port and answers the requests of LanguageUtils, VersionCheck and Setup as an HTTP proxy receives
// them, so pointing the program's proxy setting at it serves the language list,
// language check and pack download from a folder of .lang files, the update check, and error
// reports, each kept in a file. HTTPS (the picture of the day, maps) is not served.
// Start: VendorService.exe [port=8080] [langs=<folder of .lang files>] [latest=<version>] [reports=<folder>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;

namespace VendorService
{
    class Program
    {
        static int port = 8080;
        static string langs = "languages";
        static string reports = "reports";
        // A version newer than the one a client asks about makes the update check answer UPDATE.
        static Version latest = null;

        static void Main(string[] args)
        {
            foreach (string a in args)
            {
                int i = a.IndexOf('=');
                if (i == -1) continue;
                string k = a.Substring(0, i), v = a.Substring(i + 1);
                if (k == "port") port = int.Parse(v);
                else if (k == "langs") langs = v;
                else if (k == "latest") latest = new Version(v);
                else if (k == "reports") reports = v;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + port + ", languages from " + Path.GetFullPath(langs));
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        serve(client.GetStream());
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        static void serve(NetworkStream stream)
        {
            string[] request = readLine(stream).Split(' ');
            int length = 0;
            string host = "localhost";
            while (true)
            {
                string header = readLine(stream);
                if (header == "") break;
                int i = header.IndexOf(':');
                if (i == -1) continue;
                string name = header.Substring(0, i).Trim().ToLowerInvariant(), value = header.Substring(i + 1).Trim();
                if (name == "content-length") length = int.Parse(value);
                else if (name == "host") host = value;
                else if (name == "expect") send(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            byte[] body = new byte[length];
            for (int n = 0; n < length; )
            {
                int read = stream.Read(body, n, length - n);
                if (read <= 0) break;
                n += read;
            }
            // A proxy receives the whole address; a direct request only its path.
            Uri url = request[1].StartsWith("http") ? new Uri(request[1]) : new Uri("http://" + host + request[1]);
            Console.WriteLine(request[0] + " " + url);
            byte[] answer = getAnswer(request[0], url, body);
            send(stream, (answer == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\nContent-Length: " + (answer == null ? 0 : answer.Length) + "\r\nConnection: close\r\n\r\n");
            if (answer != null) stream.Write(answer, 0, answer.Length);
        }

        static byte[] getAnswer(string method, Uri url, byte[] body)
        {
            string path = url.AbsolutePath.ToLowerInvariant();
            Dictionary<string, string> query = new Dictionary<string, string>();
            foreach (string pair in url.Query.TrimStart('?').Split('&'))
            {
                int i = pair.IndexOf('=');
                if (i != -1) query[pair.Substring(0, i)] = Uri.UnescapeDataString(pair.Substring(i + 1));
            }
            if (path.EndsWith("/languages/list.xml")) return text(languageList());
            if (path.EndsWith("/languages/")) return text(languageCheck(query["lang"], int.Parse(query["revision"])));
            if (path.StartsWith("/download/"))
            {
                string file = Path.Combine(langs, Path.GetFileName(query["lang"]));
                return File.Exists(file) ? File.ReadAllBytes(file) : null;
            }
            if (path.EndsWith("/updates/"))
                return text(latest != null && latest > new Version(query["version"]) ? "UPDATE" : "OK");
            if (path.EndsWith("/errorreporting/"))
            {
                if (method != "POST") return text("SEND");
                Directory.CreateDirectory(reports);
                File.WriteAllBytes(Path.Combine(reports, "report-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt"), body);
                return text("OK");
            }
            return null;
        }

        static string languageList()
        {
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<languages>\r\n");
            foreach (string file in Directory.GetFiles(langs, "*.lang"))
            {
                string code = Path.GetFileNameWithoutExtension(file);
                sb.Append("  <language name=\"" + SecurityElement.Escape(code) + "\" displayname=\"" + SecurityElement.Escape(displayName(code)) + "\" />\r\n");
            }
            return sb.Append("</languages>\r\n").ToString();
        }

        /// <summary>
        /// Offers the pack for the culture, or else for its language, when its TRANSLATIONREVISION
        /// is newer than the client's.
        /// </summary>
        static string languageCheck(string culture, int revision)
        {
            foreach (string code in new string[] { culture, culture.Split('-')[0] })
            {
                string file = Path.Combine(langs, code + ".lang");
                if (!File.Exists(file)) continue;
                foreach (string line in File.ReadAllLines(file))
                {
                    int rev;
                    if (line.StartsWith("TRANSLATIONREVISION=") && int.TryParse(line.Substring(20), out rev) && rev > revision)
                        return "filename=" + code + ".lang\r\ntext=A language pack for " + displayName(code) + " is available. Do you want to download it?";
                }
            }
            return "NOT FOUND";
        }

        static string displayName(string code)
        {
            try
            {
                return CultureInfo.GetCultureInfo(code).NativeName;
            }
            catch (Exception)
            {
                return code;
            }
        }

        static byte[] text(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        static void send(NetworkStream stream, string s)
        {
            byte[] data = Encoding.ASCII.GetBytes(s);
            stream.Write(data, 0, data.Length);
        }

        static string readLine(NetworkStream stream)
        {
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b == -1 || b == '\n') break;
                if (b != '\r') sb.Append((char)b);
            }
            return sb.ToString();
        }
    }
}
