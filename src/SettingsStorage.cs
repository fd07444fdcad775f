/*
 * Keeps application settings as string key/value pairs in a .conf text file next to the
 * executable, one key=value per line. Load must run before any other member, because only Load
 * creates the entries dictionary. After that, the getters read it and record defaults, other code
 * may write entries directly, and Save rewrites the whole file from the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace WPFExplorer
{
    public class SettingsStorage
    {
        string path;
        /// <summary>
        /// Public and changed directly by other code; null until Load runs.
        /// </summary>
        public Dictionary<String, String> entries;

        public SettingsStorage()
        {
            string folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            char separator = System.IO.Path.DirectorySeparatorChar;
            path = folder + separator + "ImmersiveExplorerSettings.conf";
        }

        /// <summary>
        /// A missing key is stored with the default, so the next Save writes it to disk.
        /// </summary>
        public string GetValueOrDefault(String key, String defaultValue)
        {
            if (entries.Keys.Contains(key))
            {
                return entries[key];
            }
            else
            {
                entries[key] = defaultValue;
                return defaultValue;
            }
        }

        /// <summary>
        /// Any stored text other than true in any casing reads as false, e.g. yes or 1. A missing
        /// key is stored as True or False.
        /// </summary>
        public bool GetValueOrDefaultAsBool(String key, bool defaultValue)
        {
            if (entries.Keys.Contains(key))
            {
                return entries[key].ToLower() == "true";
            }
            else
            {
                entries[key] = defaultValue ? "True" : "False";
                return defaultValue;
            }
        }

        public void Load()
        {
            // Set before the file is opened, so a file that can't be read leaves an empty list,
            // not null.
            entries = new Dictionary<string, string>();
            try
            {
                // OpenOrCreate makes a missing file read as empty; any error leaves entries empty
                // and is ignored.
                FileStream file = File.Open(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
                StreamReader reader = new StreamReader(file);
                while (true)
                {
                    string content = reader.ReadLine();
                    if (content == null) break;
                    // Only the first equals sign splits, so values may contain = but keys may not.
                    int index = content.IndexOf('=');
                    if (index == -1)
                    {
                        continue;
                    }
                    string attribute = content.Substring(0, index);
                    string value = content.Substring(index + 1);
                    // A repeated key keeps its last value.
                    entries[attribute] = value;
                }
                reader.Close();
                file.Close();
            }
            catch (Exception)
            {
            }
        }

        public void Save()
        {
            try
            {
                // FileMode.Create truncates the file, so keys removed from entries also vanish
                // from disk. A value containing a line break would come back as two lines on the
                // next Load.
                FileStream file = File.Open(path, FileMode.Create, FileAccess.Write);
                StreamWriter writer = new StreamWriter(file);

                foreach (KeyValuePair<string, string> entry in entries)
                {
                    writer.WriteLine(entry.Key + "=" + entry.Value);
                }
                writer.Close();
                file.Close();
            }
            catch (Exception)
            {
                // A failed save is reported to the user rather than thrown.
                MessageBox.Show("Immersive Explorer must be installed in a write-accessible location to be able to save settings.", "Settings can't be saved",MessageBoxButton.OK,MessageBoxImage.Warning); 
            }
        }
    }
}
