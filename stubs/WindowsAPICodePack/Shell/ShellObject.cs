// Stand-in for the Windows API Code Pack shell library (Microsoft.WindowsAPICodePack.Shell.dll):
// only the members the program calls, with values read from the file itself. It has no thumbnail
// source, so Thumbnail is null and the callers fall back. See README, "Stand-ins".
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public enum DisplayNameType
    {
        FileSystemPath
    }

    public enum ShellThumbnailFormatOption
    {
        ThumbnailOnly
    }

    public class ShellThumbnail
    {
        public bool AllowBiggerSize { get; set; }
        public ShellThumbnailFormatOption FormatOption { get; set; }
        public BitmapSource BitmapSource { get; set; }
    }

    public class ShellObject : IDisposable
    {
        readonly string path;

        ShellObject(string path)
        {
            this.path = path;
            Properties = new ShellProperties(path);
        }

        /// <summary>
        /// Throws for a path that names no file or folder, as the shell does.
        /// </summary>
        public static ShellObject FromParsingName(string parsingName)
        {
            string full = Path.GetFullPath(parsingName);
            if (!File.Exists(full) && !Directory.Exists(full))
                throw new ArgumentException("No file or folder at " + parsingName, "parsingName");
            return new ShellObject(full);
        }

        public ShellProperties Properties { get; private set; }

        public ShellThumbnail Thumbnail
        {
            get { return null; }
        }

        public string GetDisplayName(DisplayNameType type)
        {
            return path;
        }

        // Holds no native handle, so there is nothing to release.
        public void Dispose()
        {
        }
    }
}
