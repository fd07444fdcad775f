/*
 * Talks to the vendor's servers for error reports and update checks, and gates start-up on the
 * Windows version. check runs on a background thread. It keeps start counters and the last check
 * date in the settings and asks the server at most once per calendar day. It then either offers a
 * download through a MetroMessageBox on the window's dispatcher or goes on to the language check.
 * SendReport posts a report only when the server first answers SEND.
 */
using System;
using System.Threading;
using System.IO;
using System.Net;
using System.Windows;
using System.Reflection;
using System.Linq;

namespace WPFExplorer
{
    class VersionCheck
    {
        /// <summary>
        /// Version of the executing assembly, sent with update checks and in the download link.
        /// </summary>
        public static readonly Version v = Assembly.GetExecutingAssembly().GetName().Version;
        public static readonly DateTime expiresOn = new DateTime(2020, 4, 10);
        public static readonly String updateText = "This beta version has expired. \r\nDo you want to download the latest version from http://www.app-vendor.example ?";

        /// <summary>
        /// Prefixes the report with the OS and entry-assembly versions and queries the reporting
        /// URL first. It posts the UTF-8 report to that same URL only if the trimmed reply is
        /// exactly SEND. Timeouts are 8 s for the query and 5 s for the post; every error is
        /// ignored.
        /// </summary>
        public static void SendReport(String report)
        {
            String s = "";
            Version appVersion = Assembly.GetEntryAssembly().GetName().Version;
            Version OSVersion = Environment.OSVersion.Version;
            report = "Win" + OSVersion.Major + "." + OSVersion.Minor + ", App" + appVersion.Major + "." + appVersion.Minor + "." + appVersion.Build + " \r\n" + report;
            try
            {
                String uiCulture = Thread.CurrentThread.CurrentUICulture.Name;
                String versionUrl = "http://www.vendor-updates.example/immersive_explorer/ErrorReporting/?uiculture="+uiCulture+"&version=" + appVersion.Major + "." + appVersion.Minor + "." + appVersion.Build;
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(versionUrl);
                req.Timeout = 8000;
                WebResponse r = req.GetResponse();
                System.IO.StreamReader sr = new System.IO.StreamReader(r.GetResponseStream());
                s = sr.ReadToEnd().Trim();
                sr.Close();
                if (s == "SEND")
                {
                    req = (HttpWebRequest)HttpWebRequest.Create(versionUrl);
                    req.Timeout = 5000;
                    req.Method = "POST";
                    byte[] rdata = System.Text.Encoding.UTF8.GetBytes(report);
                    req.ContentLength = rdata.Length;
                    req.ContentType = "text/xml";
                    Stream rostream = req.GetRequestStream();
                    rostream.Write(rdata, 0, rdata.Length);
                    rostream.Close();
                    r = req.GetResponse();
                    sr = new System.IO.StreamReader(r.GetResponseStream());
                    s = sr.ReadToEnd().Trim();
                    sr.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Accepts only Windows major version 6; anything else gets a message and the application
        /// shuts down.
        /// </summary>
        public static bool OSCheck()
        {
            if (Environment.OSVersion.Version.Major != 6 || Environment.OSVersion.Version.Minor < 0)
            {
                System.Windows.MessageBox.Show("This app will work only on Windows Vista, 7, 8, or 8.1");
                Application.Current.Shutdown();
                return false;
            }
            return true;
        }

        public static void check(Window w)
        {
            ThreadStart ts = delegate
            {
                String s = null;
                int nbStart = 0;
                int nbStartSinceLastCheck = 0;
                try
                {
                    bool doCheck = true;
                    if (MainWindow.settingsStorage.entries.Keys.Contains("NbStart")) nbStart = int.Parse(MainWindow.settingsStorage.entries["NbStart"]);
                    if (MainWindow.settingsStorage.entries.Keys.Contains("NbStartSinceLastCheck")) nbStartSinceLastCheck = int.Parse(MainWindow.settingsStorage.entries["NbStartSinceLastCheck"]);
                    // Dates are stored as yyyy/MM/dd with no time part. A check made on a given
                    // day therefore suppresses further checks only until that day ends, not for a
                    // full 24 hours.
                    if (MainWindow.settingsStorage.entries.Keys.Contains("LastUpdateCheck"))
                    {
                        String[] dt = MainWindow.settingsStorage.entries["LastUpdateCheck"].Split(new Char[] { '/' });
                        int y = int.Parse(dt[0]);
                        int m = int.Parse(dt[1]);
                        int d = int.Parse(dt[2]);
                        DateTime previous = new DateTime(y, m, d);
                        if (DateTime.Now < previous.AddDays(1))
                        {
                            doCheck = false;
                            s = "OK";
                        }
                    }
                    // Both counters grow on every start. The since-last-check counter is sent and
                    // reset to 0 whenever the server is asked.
                    nbStart++;
                    nbStartSinceLastCheck++;
                    if (doCheck)
                    {
                        String versionUrl = "http://www.vendor-updates.example/updates/?product=immersive_explorer&version=" + v.Major + "." + v.Minor + "." + v.Build + "&osversion=" + Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor + "&nbStart=" + nbStart + "&nbStart2=" + nbStartSinceLastCheck;
                        HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(versionUrl);
                        WebResponse r = req.GetResponse();
                        System.IO.StreamReader sr = new System.IO.StreamReader(r.GetResponseStream());
                        s = sr.ReadToEnd().Trim();
                        sr.Close();
                        r.Close();

                        String dt = DateTime.Now.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                        MainWindow.settingsStorage.entries["LastUpdateCheck"] = dt;
                        nbStartSinceLastCheck = 0;
                    }
                }
                catch (Exception) { s = "OK"; }
                // A parse or network error counts as OK. Any other reply clears the date just
                // stored, so the next start asks again; the counters are saved either way.
                if (s != "OK") MainWindow.settingsStorage.entries.Remove("LastUpdateCheck");
                MainWindow.settingsStorage.entries["NbStart"] = nbStart.ToString();
                MainWindow.settingsStorage.entries["NbStartSinceLastCheck"] = nbStartSinceLastCheck.ToString();
                MainWindow.settingsStorage.Save();
                if (s != "OK")
                {
                    w.Dispatcher.Invoke(new Action(delegate ()
                    {
                        Action okAction = delegate
                        {
                            String updateUrl = "http://www.app-vendor.example/?src=v" + v.Major + "." + v.Minor + "." + v.Build;
                            Utils.OpenWebBrowser(updateUrl);
                            w.Close();
                        };
                        Action closeAction = delegate
                        {
                            // Dismissing the box closes the window only when the server answered
                            // BLOCK.
                            if (s == "BLOCK") w.Close();
                        };
                        // The cast requires w to be a MainWindow.
                        MetroMessageBox mm = new MetroMessageBox((MainWindow)w);
                        mm.show("Update available", updateText, okAction, closeAction);
                    }));

                }
                else
                {
                    // Runs on this background thread, not through the dispatcher.
                    LanguageUtils.checkLanguage(w);
                }
            };
            Thread t = new Thread(ts);
            t.IsBackground = true;
            t.Start();
        }
    }
}
