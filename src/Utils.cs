/*
 * Small shared helpers for the window. They read the current desktop wallpaper path through
 * SystemParametersInfo, open a URL or the Open With dialog, copy text to the clipboard, and keep a
 * daily Bing picture as the app's wallpaper. setBingWallpaper shows any cached picture at once. It
 * downloads a new one on a background thread only when the cache is missing or a day old, and
 * hands it back to MainWindow through the Dispatcher.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;

namespace WPFExplorer
{
    class Utils
    {
        public static String errorMsg = "Sorry, there was a problem and Immersive Explorer needs to close.\r\n\r\nPlease report this bug by email or by posting a comment on http://www.app-vendor.example";

        static readonly UInt32 SPI_GETDESKWALLPAPER = 0x0073;

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto)]
        static extern int SystemParametersInfo(UInt32 action, UInt32 uParam, String vParam, UInt32 winIni);

        /// <summary>
        /// The 260-character buffer (MAX_PATH) starts as all nulls and the call writes the path
        /// into it. The text up to the first null is returned, so a buffer left unwritten gives an
        /// empty string.
        /// </summary>
        public static String GetWindowsWallpaper()
        {
            String result = new string('\0', 260);
            SystemParametersInfo(SPI_GETDESKWALLPAPER, 260, result, 0);
            result = result.Substring(0, result.IndexOf('\0'));
            return result;
        }

        /// <summary>
        /// Tries the shell's handler for the URL first, then Internet Explorer from Program Files
        /// with the URL quoted; the error is shown only if both fail.
        /// </summary>
        public static void OpenWebBrowser(String url)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo(url);
                ps.UseShellExecute = true;
                System.Diagnostics.Process.Start(ps);
            }
            catch (Exception)
            {
                try
                {
                    String ieP = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Internet Explorer\iexplore.exe";
                    System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo(ieP, "\"" + url + "\"");
                    ps.UseShellExecute = true;
                    System.Diagnostics.Process.Start(ps);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Unable to start the web browser:\r\n" + e.Message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }


        /// <summary>
        /// Prefers OpenWith.exe with /override and a quoted path. Without it, falls back to
        /// rundll32 calling shell32's OpenAs_RunDLL with the path unquoted. Process.Start errors
        /// reach the caller.
        /// </summary>
        public static void OpenWith(FSFile file)
        {
            System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo();
            String dll = System.Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\OpenWith.exe");
            if(System.IO.File.Exists(dll))
            {
                ps.FileName = dll;
                ps.Arguments = "/override \"" + file.fullname + "\"";
            }
            else
            {
                ps.FileName = "rundll32.exe";
                ps.Arguments = "shell32.dll,OpenAs_RunDLL " + file.fullname;
            }
            ps.UseShellExecute = true;
            System.Diagnostics.Process.Start(ps);
        }

        /// <summary>
        /// The cached picture lives in a wallpaper folder beside the executable. If it exists it is
        /// applied at once, and when its last write is under 24 hours old the method returns false
        /// without downloading. If it does not exist, the wallpaper is cleared. In every case that
        /// reaches the download, a background thread starts and true is returned. The settings
        /// choose how many days back the picture is and which market it comes from.
        /// </summary>
        public static bool setBingWallpaper()
        {
            String PreviousDay = MainWindow.settingsStorage.GetValueOrDefault("BingPictureFromPreviousDay", "0");
            String PictureRegion = MainWindow.settingsStorage.GetValueOrDefault("BingPictureRegion", "en-WW");
            String url = "https://www.bing.com/HPImageArchive.aspx?format=xml&idx=" + PreviousDay + "&n=1&mkt=" + PictureRegion;
            String wallPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\wallpaper\";
            if (!Directory.Exists(wallPath)) Directory.CreateDirectory(wallPath);
            String wallFile = wallPath + "bingwallpaper.jpg";
            if (File.Exists(wallFile))
            {
                MainWindow.instance.TopBottomOpacity = 130;
                MainWindow.instance.MiddleOpacity = 90;
                MainWindow.instance.SetWallpaper(wallFile);
                DateTime lastUpdate = File.GetLastWriteTimeUtc(wallFile);
                if (DateTime.UtcNow - lastUpdate < TimeSpan.FromHours(24))// 24h
                {
                    return false;
                }
            }
            else
            {
                MainWindow.instance.SetWallpaper("");
            }
            ThreadStart starter = delegate
            {
                // Any failure, whether network, XML or file, is swallowed, and the wallpaper
                // already set stays.
                try
                {
                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                    req.Timeout = 8000;
                    WebResponse r = req.GetResponse();
                    System.IO.StreamReader s = new System.IO.StreamReader(r.GetResponseStream());
                    String response = s.ReadToEnd().Trim();
                    s.Close();
                    s.Dispose();

                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(response);
                    XmlNodeList l = xml.SelectNodes("images/image/urlBase");
                    if (l.Count > 0)
                    {
                        XmlNode data = l[0];
                        // Leading slashes are trimmed so that one slash joins host and path, and
                        // the _1920x1080.jpg suffix requests that size.
                        String iurl = "https://www.bing.com/" + data.FirstChild.Value.TrimStart(new char[] { '/' }) + "_1920x1080.jpg";
                        // ok so do it now !
                        HttpWebRequest req2 = (HttpWebRequest)HttpWebRequest.Create(iurl);
                        req2.Timeout = 8000;
                        WebResponse r2 = req2.GetResponse();
                        System.IO.Stream r2stream = r2.GetResponseStream();
                        // The picture is gathered in memory, starting at 256 KB and growing as
                        // needed, so wallFile is replaced only after the whole download.
                        System.IO.MemoryStream tmpStream = new System.IO.MemoryStream(262144);
                        int written = 0, fromTempStream = 0;
                        byte[] rawdata = new byte[4096];
                        // Without a content length the picture is read to the end of the stream.
                        while (written < r2.ContentLength || r2.ContentLength < 0)
                        {
                            fromTempStream = r2stream.Read(rawdata, 0, rawdata.Length);
                            if (fromTempStream == 0) break;
                            tmpStream.Write(rawdata, 0, fromTempStream);
                            written += fromTempStream;
                        }
                        r2stream.Close();
                        r2stream.Dispose();
                        // An empty or cut-off picture is not saved, so the old one stays and the
                        // next call tries again.
                        if (written == 0 || written < r2.ContentLength) throw new IOException("Incomplete picture.");
                        FileStream outp = File.Create(wallFile);
                        rawdata = tmpStream.ToArray();
                        outp.Write(rawdata, 0, rawdata.Length);
                        outp.Close();
                        outp.Dispose();
                        tmpStream.Close();
                        tmpStream.Dispose();
                        {
                            // SetWallpaper and the opacities belong to the window, so they are set
                            // on its UI thread.
                            MainWindow.instance.Dispatcher.Invoke(new Action(delegate
                            {
                                MainWindow.instance.TopBottomOpacity = 130;
                                MainWindow.instance.MiddleOpacity = 90;
                                MainWindow.instance.SetWallpaper(wallFile);
                            }));
                        }
                    }
                }
                catch (Exception) { }
            };
            Thread thread = new Thread(starter);
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        /// <summary>
        /// copy = true keeps the text after the app exits. The call is tried up to 3 times, 1000 ms
        /// apart, and false is returned if it still throws.
        /// </summary>
        public static bool copyToClipboard(String text)
        {
            try
            {
                System.Windows.Forms.Clipboard.SetDataObject(text, true, 3, 1000);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static void PerfDiag()
        {
        }
    }
}
