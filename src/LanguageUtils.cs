/*
 * Gets language data from a remote server: the list of available packs, an offer of a pack for the
 * current culture, and the pack file itself. checkLanguage asks whether a pack exists for the
 * current culture and the loaded translation revision. If one does, it shows a message box on the
 * window's thread, and the box's OK action calls downloadLanguage. downloadLanguage saves the pack
 * beside the executable, which is where UI.init looks for .lang files. getLanguageList fills the
 * shared static languageList from an XML list and reports success only through its return value.
 */
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace WPFExplorer
{
    class LanguageUtils
    {
        /// <summary>
        /// Filled by getLanguageList; stays null until that method gets far enough to create it.
        /// </summary>
        public static List<LanguageListBoxItem> languageList = null;

        /// <summary>
        /// Returns false on any failure instead of throwing. A failure after the list is created
        /// leaves it holding the items read before the error.
        /// </summary>
        public static bool getLanguageList()
        {
            try
            {
                string url = "http://www.app-vendor.example/immersive_explorer/languages/List.xml";
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                System.Net.WebResponse resp = req.GetResponse();
                System.IO.StreamReader stream = new System.IO.StreamReader(resp.GetResponseStream());


                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream);

                languageList = new List<LanguageListBoxItem>();

                while (reader.Read())
                {
                    if (reader.LocalName == "languages")
                    {
                        // Once a languages element is seen, this inner loop reads to the end of
                        // the document, so every later node named language is taken.
                        while (reader.Read())
                        {
                            if (reader.LocalName == "language")
                            {
                                // GetAttribute returns null when an attribute is absent, so an
                                // item can carry a null name or code.
                                string fullName = reader.GetAttribute("displayname");
                                string code = reader.GetAttribute("name");

                                LanguageListBoxItem item = new LanguageListBoxItem();
                                item.Installed = false;
                                item.FullName = fullName;
                                item.Code = code;

                                languageList.Add(item);
                            }
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception)
            {
                return false;
            }

            


            return true;
        }

        /// <summary>
        /// Does nothing once the user has chosen a language in the settings. Any network, parsing
        /// or missing-key failure is swallowed, so the user simply gets no offer.
        /// </summary>
        public static void checkLanguage(Window window)
        {
            if (MainWindow.settingsStorage.entries.Keys.Contains("Language"))
                return;

            try
            {
                // Sends the current culture name and the revision of the loaded translation;
                // UI.init sets that revision to 0 when no translation file was found.
                string url = "http://www.app-vendor.example/immersive_explorer/languages/?lang=" + System.Threading.Thread.CurrentThread.CurrentCulture.Name + "&revision=" + UI.getText("TRANSLATIONREVISION");
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                System.Net.WebResponse resp = req.GetResponse();
                System.IO.StreamReader stream = new System.IO.StreamReader(resp.GetResponseStream());

                Dictionary<string, string> d = new Dictionary<string, string>();
                while (true)
                {
                    string info = stream.ReadLine();
                    if (info == null) break;
                    info = info.Trim();
                    // The server signals that no pack exists with this exact line.
                    if (info == "NOT FOUND")
                    {
                        stream.Close();
                        resp.Close();
                        return;
                    }
                    // Splits on the first equals sign, so text=a=b gives key text and value a=b.
                    // Lines without one are skipped, and a repeated key makes Add throw, which
                    // ends the check.
                    int index = info.IndexOf("=");
                    if (index == -1)
                    {
                        continue;
                    }
                    string k = info.Substring(0, index);
                    string v = info.Substring(index + 1);

                    d.Add(k, v);
                }


                stream.Close();
                resp.Close();

                // Both keys are required; if either is missing, the indexer throws and the catch
                // below drops the offer.
                string filename = d["filename"];
                string text = d["text"];



                 // Invoke runs the message box on the window's dispatcher thread, so this method
                 // can be called from a background thread.
                 window.Dispatcher.Invoke(
                new Action(
                delegate()
                {
                    MetroMessageBox mmb = new MetroMessageBox((MainWindow)window);

                    Action onOkAction = new Action(
                        delegate(){
                            downloadLanguage(filename, window);
                        }
                        );

                    mmb.show("Language pack available : " + filename, text, onOkAction);
                }
                )
                );
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// lang is used both as the query value and as the file name written next to the
        /// executable; UI only picks the file up if that name ends in .lang.
        /// </summary>
        public static void downloadLanguage(string lang, Window window)
        {
            System.Net.WebResponse resp = null;
            System.IO.FileStream fs = null;
            try
            {
                string url = "http://www.app-vendor.example/download/immersive_explorer/?lang=" + lang;
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                resp = req.GetResponse();
                System.IO.Stream stream = resp.GetResponseStream();

                string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(path, lang));
                // Rejects names that resolve outside the application folder: fr.lang stays in the
                // folder and passes, while ..\fr.lang or sub\fr.lang lands in another directory
                // and throws.
                if (!string.Equals(System.IO.Path.GetDirectoryName(filePath), System.IO.Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("Invalid language pack file name.", "lang");

                fs = System.IO.File.Create(filePath);


                int totalBytes = 0;

                while (true)
                {
                    // Copies in 128-byte chunks until the stream ends or the announced length is
                    // reached.
                    byte[] buff = new byte[128];
                    int size = stream.Read(buff, 0, buff.Length);

                    if (size == 0)
                        break;

                    totalBytes += size;

                    fs.Write(buff, 0, size);

                    // ContentLength is -1 when the server sends no length. The count never equals
                    // that, so the loop then ends only at end of stream, and the
                    // incomplete-download check below cannot fire.
                    if (totalBytes == resp.ContentLength)
                    {
                        break;
                    }
                }
                // A connection closed early is an error, not a finished download.
                if (totalBytes < resp.ContentLength) throw new System.IO.IOException("Incomplete language pack.");

                fs.Close();
                stream.Close();
                resp.Close();


                // The new pack only takes effect after a restart, since UI.init is what reads the
                // language files.
                MetroMessageBox mmb = new MetroMessageBox((MainWindow)window);
                mmb.show("Download completed", "The language pack has been downloaded successfully.\r\nPlease restart ImmersiveExplorer.", null);
            }
            catch (Exception)
            {
                // Closes whatever was opened before the failure; the error box names the requested
                // pack.
                if (fs != null) fs.Close();
                if (resp != null) resp.Close();
                MetroMessageBox mmb = new MetroMessageBox((MainWindow)window);
                mmb.show("Download error", "Unable to download " + lang, null);
            }

        }
    }
}
