/*
 * Writes settings text into the file SettingsStorage reads, loads it, and checks the parsed
 * entries, behavior under file locks, and how defaults fill in missing keys. All tests share that
 * one file.
 */
using System.IO;
using System.Reflection;
using Xunit;

namespace WPFExplorer.Tests
{
    public class SettingsStorageTests
    {
        // SettingsStorage keeps its file beside the program's exe.
        static string path = Path.Combine(Path.GetDirectoryName(typeof(SettingsStorage).Assembly.Location), "ImmersiveExplorerSettings.conf");

        /// <summary>
        /// Overwrites the shared file before each load, so no test sees another test's content.
        /// </summary>
        static SettingsStorage load(string content)
        {
            File.WriteAllText(path, content);
            SettingsStorage s = new SettingsStorage();
            s.Load();
            return s;
        }

        [Fact]
        public void loadReadsKeyValueLines()
        {
            // The line without "=" is skipped and the later InstallMode wins, leaving 2 entries;
            // splitting at the first "=" keeps "en=WW" whole as a value.
            SettingsStorage s = load("InstallMode=AppData\r\nnot a setting\r\nInstallMode=RunDirectly\r\nBingPictureRegion=en=WW\r\n");
            Assert.Equal(2, s.entries.Count);
            Assert.Equal("RunDirectly", s.entries["InstallMode"]);
            Assert.Equal("en=WW", s.entries["BingPictureRegion"]);
        }

        [Fact]
        public void loadNeedsOnlyReadAccessAndStartsEmptyWhenTheFileCannotBeOpened()
        {
            File.WriteAllText(path, "InstallMode=AppData\r\n");
            SettingsStorage s = new SettingsStorage();
            // Another program reading the file lets others read it, not write it.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                s.Load();
            }
            Assert.Equal("AppData", s.entries["InstallMode"]);
            // An exclusive handle makes opening fail; Load must then swallow the error and clear
            // the entry loaded just before.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                s.Load();
            }
            Assert.Empty(s.entries);
        }

        [Fact]
        public void defaultsAreStoredForMissingKeys()
        {
            SettingsStorage s = load("DisplayWallpaper=TRUE\r\n");
            // "TRUE" in upper case reads as true.
            Assert.True(s.GetValueOrDefaultAsBool("DisplayWallpaper", false));
            Assert.False(s.GetValueOrDefaultAsBool("AnimateWallpaper", false));
            // A missing key gets its default stored as text, so the bool false is kept as "False".
            Assert.Equal("False", s.entries["AnimateWallpaper"]);
            Assert.Equal("Custom", s.GetValueOrDefault("WallpaperType", "Custom"));
            Assert.Equal("Custom", s.entries["WallpaperType"]);
            // An existing key returns its stored text unchanged, and the default is ignored.
            Assert.Equal("TRUE", s.GetValueOrDefault("DisplayWallpaper", "false"));
        }
    }
}
