using System.IO;
using System.Reflection;
using Xunit;

namespace WPFExplorer.Tests
{
    public class SettingsStorageTests
    {
        // SettingsStorage keeps its file beside the program's exe.
        static SettingsStorage load(string content)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(SettingsStorage).Assembly.Location), "ImmersiveExplorerSettings.conf");
            File.WriteAllText(path, content);
            SettingsStorage s = new SettingsStorage();
            s.Load();
            return s;
        }

        [Fact]
        public void loadReadsKeyValueLines()
        {
            SettingsStorage s = load("InstallMode=AppData\r\nnot a setting\r\nBingPictureRegion=en=WW\r\n");
            Assert.Equal(2, s.entries.Count);
            Assert.Equal("AppData", s.entries["InstallMode"]);
            Assert.Equal("en=WW", s.entries["BingPictureRegion"]);
        }

        [Fact]
        public void defaultsAreStoredForMissingKeys()
        {
            SettingsStorage s = load("DisplayWallpaper=TRUE\r\n");
            Assert.True(s.GetValueOrDefaultAsBool("DisplayWallpaper", false));
            Assert.False(s.GetValueOrDefaultAsBool("AnimateWallpaper", false));
            Assert.Equal("False", s.entries["AnimateWallpaper"]);
            Assert.Equal("Custom", s.GetValueOrDefault("WallpaperType", "Custom"));
            Assert.Equal("Custom", s.entries["WallpaperType"]);
            Assert.Equal("TRUE", s.GetValueOrDefault("DisplayWallpaper", "false"));
        }
    }
}
