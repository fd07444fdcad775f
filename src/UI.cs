/*
 * Loads UI text as key/value pairs from .lang files next to the executable and looks it up by key.
 * init first loads a translation for the chosen or current culture, then en.lang. loadLanguage
 * keeps the first value of each key, so the translation wins and English fills any gaps. getText
 * falls back to the key itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WPFExplorer
{
    class UI
    {
        private static Dictionary<string, string> currentLanguage = new Dictionary<string, string>();
        private static String culture = null;

        public static String path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Name without extension of the translation init loaded; stays en when none was found.
        /// </summary>
        public static String loadedLanguageFile = "en";

        /// <summary>
        /// FullName gets the file name with its extension, e.g. fr.lang, and Code gets the name
        /// without it, fr.
        /// </summary>
        public static List<LanguageListBoxItem> listInstalledLanguages()
        {
            List<LanguageListBoxItem> result = new List<LanguageListBoxItem>();
            var files = System.IO.Directory.EnumerateFiles(path, "*.lang");
            foreach (string path in files)
            {
                LanguageListBoxItem item = new LanguageListBoxItem();
                string name = System.IO.Path.GetFileName(path);
                item.FullName = (name);
                item.Code = System.IO.Path.GetFileNameWithoutExtension(path);
                item.Installed = true;
                result.Add(item);
            }

            return result;
        }

        public static void init()
        {


            try
            {

                culture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                // A language saved in settings overrides the system culture.
                if (MainWindow.settingsStorage.entries.Keys.Contains("Language"))
                    culture = MainWindow.settingsStorage.entries["Language"];

                string info = null;
                string enPath = path + "\\en.lang";
                string lpath = path + "\\" + culture + ".lang";
                // The two-letter fallback comes from the system culture, not the saved setting:
                // with culture fr-FR and no fr-FR.lang, fr.lang is tried.
                string lpath2 = path + "\\" + System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName + ".lang";
                if (System.IO.File.Exists(lpath) == true)
                {
                    info = lpath;
                }
                else if (System.IO.File.Exists(lpath2) == true)
                {
                    info = lpath2;
                }

                if (info != null)
                {
                    loadLanguage(info);
                    loadedLanguageFile = System.IO.Path.GetFileNameWithoutExtension(info);
                }

              

                // Added before en.lang loads, so English's own revision never applies; with no
                // translation file, the revision is 0.
                if (!currentLanguage.ContainsKey("TRANSLATIONREVISION"))
                    currentLanguage.Add("TRANSLATIONREVISION", "0");

                loadLanguage(enPath);
            }
            catch (Exception )
            {
                // Any failure, such as a missing en.lang, ends the application.
                MessageBox.Show("Unable to load the language file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
        }

        private static void loadLanguage(string filePath)
        {
            System.IO.StreamReader file = System.IO.File.OpenText(filePath);
            while (true)
            {
                string line = file.ReadLine();
                if (line == null) break;
                int index = line.IndexOf("=");
                if (index == -1)
                {
                    continue;
                }
                string k = line.Substring(0, index);
                string v = line.Substring(index + 1);
                // First value wins, both across files and for a key repeated within one file.
                if (currentLanguage.ContainsKey(k) == false)
                    currentLanguage.Add(k, v);
            }
            file.Close();
        }

        public static string getText(string text)
        {
            // A missing key comes back unchanged, e.g. getText("OK") gives OK when no entry
            // exists.
            string result = text;
            if (currentLanguage.ContainsKey(text)) result = currentLanguage[text];

            return result;
        }
    }
}
