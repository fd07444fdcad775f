// Stand-in for the Windows API Code Pack property system (see README, "Stand-ins"): the type text
// comes from the extension, image dimensions from the image header, the title from the file's tags
// (TagLibSharp), and every other property reads as null.
using System;
using System.IO;
using DrawingImage = System.Drawing.Image;

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public interface IShellProperty
    {
        object ValueAsObject { get; }
    }

    public class ShellProperty<T> : IShellProperty
    {
        readonly object value;

        internal ShellProperty(object value)
        {
            this.value = value;
        }

        public T Value
        {
            get { return (T)value; }
        }

        public object ValueAsObject
        {
            get { return value; }
        }
    }

    /// <summary>
    /// Describes one property; the program only reads its key.
    /// </summary>
    public class PropertyDescription
    {
        public PropertyDescription(string canonicalName)
        {
            PropertyKey = new PropertyKey(canonicalName);
        }

        public PropertyKey PropertyKey { get; private set; }
    }

    public class SystemProperties
    {
        public readonly PropertyDescription ItemTypeText = new PropertyDescription("System.ItemTypeText");
        public readonly PropertyDescription Title = new PropertyDescription("System.Title");
        public readonly ImageProperties Image = new ImageProperties();
        public readonly VideoProperties Video = new VideoProperties();
    }

    public class ImageProperties
    {
        public readonly PropertyDescription Dimensions = new PropertyDescription("System.Image.Dimensions");
    }

    public class VideoProperties
    {
        public readonly PropertyDescription FrameWidth = new PropertyDescription("System.Video.FrameWidth");
        public readonly PropertyDescription FrameHeight = new PropertyDescription("System.Video.FrameHeight");
    }

    public class ShellProperties
    {
        readonly string path;

        public ShellProperties(string path)
        {
            this.path = path;
            System = new SystemProperties();
        }

        public SystemProperties System { get; private set; }

        public IShellProperty GetProperty(PropertyKey key)
        {
            return GetProperty<object>(key);
        }

        public ShellProperty<T> GetProperty<T>(PropertyKey key)
        {
            return new ShellProperty<T>(read(key.CanonicalName));
        }

        object read(string name)
        {
            if (name == System.ItemTypeText.PropertyKey.CanonicalName)
            {
                if (Directory.Exists(path)) return "File folder";
                string ext = Path.GetExtension(path).TrimStart('.');
                return ext == "" ? "File" : ext.ToUpperInvariant() + " File";
            }
            if (name == System.Image.Dimensions.PropertyKey.CanonicalName)
            {
                // Without validation only the header is read; the shell's form is "W x H".
                try
                {
                    using (FileStream stream = File.OpenRead(path))
                    using (DrawingImage image = DrawingImage.FromStream(stream, false, false))
                    {
                        return image.Width + " x " + image.Height;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            if (name == System.Title.PropertyKey.CanonicalName)
            {
                // Null where the file has no title or TagLib can't read it.
                try
                {
                    using (TagLib.File file = TagLib.File.Create(path))
                    {
                        return file.Tag.Title;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }
    }
}
