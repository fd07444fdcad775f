/*
 * Keeps a process-wide cache of decoded images keyed by file path, each entry holding up to three
 * bitmaps of one file (thumbnail, screen-size, full-size) plus its pixel resolution.
 * GetImageFromPath is the entry point: it reuses or creates the entry, discards it when the file's
 * last write time has changed, trims the cache through purgeCache, then fills the requested size
 * on demand. The bitmaps come from embedded thumbnail data, the Windows shell, or loadImage
 * decoding from disk. All state is static, so every caller shares one cache, and refresh makes the
 * next request for each entry recheck its file. Failed loads yield the shared broken-image
 * resource, or null for video files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using WPFExplorer.CustomPanels;
using System.Windows;
using Microsoft.WindowsAPICodePack.Shell;
using System.IO;
using System.Windows.Media;

namespace WPFExplorer
{
    //object to load and store an image
    class ImageObject
    {
        /// <summary>
        /// UTC last write time of the file when the entry was created; a different value on a later
        /// check makes GetImageFromPath discard the entry.
        /// </summary>
        public DateTime lastModified;
        /// <summary>
        /// DateTime.MinValue, as set by refresh, forces a check on the next request.
        /// </summary>
        public DateTime lastVerifModified; //time of the last change check
        public BitmapSource thumbnail;
        /// <summary>
        /// Decoded at a width of 1024 pixels for the Screen size.
        /// </summary>
        public BitmapSource mediumsize;
        /// <summary>
        /// Decoded at most 4096 pixels wide for the Full size; purgeCache may set this and
        /// mediumsize back to null while keeping the thumbnail.
        /// </summary>
        public BitmapSource fullsize;
        /// <summary>
        /// Read by purgeCache to pick the least recently used entry to evict or unload.
        /// </summary>
        public DateTime lastAccess;
        /// <summary>
        /// True pixel size of the file; a Width of 0 means not known yet, which makes the Screen
        /// and Full paths ask the shell for it.
        /// </summary>
        public Size resolution;

        public ImageObject() {
            lastAccess = DateTime.Now;
        }
    }

    //cache to speed up image access
    class ImageCacheManager
    {

        /// <summary>
        /// Selects which bitmap of an entry is returned and how it is produced.
        /// </summary>
        public enum ImageSize
        {
            Thumbnail,
            Screen,
            Full
        }

        /// <summary>
        /// Keys use the default case-sensitive string comparer, so two spellings of the same path
        /// make two separate entries.
        /// </summary>
        public static Dictionary<String, ImageObject> cache = new Dictionary<string, ImageObject>();

        /// <summary>
        /// Filled on first use by getBrokenImage and reused afterwards.
        /// </summary>
        private static BitmapImage _brokenImage = null;

        //method to check if an image is already loaded
        public static bool isCached(String path)
        {
            return cache.ContainsKey(path);
        }

        //method to refresh all the images
        public static void refresh()
        {
            // Only the check time is reset; the bitmaps stay and are dropped later only if the
            // file's write time turns out to differ.
            foreach (ImageObject a in cache.Values)
            {
                a.lastVerifModified = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Decodes a file into a frozen bitmap, optionally downscaled during decoding, and returns
        /// null if any step throws. A size of 0 or less leaves that dimension unset.
        /// </summary>
        public static BitmapSource loadImage(String path, int decodePixelWidth, int decodePixelHeight)
        {
            BitmapImage thumbnail = null;
            FileStream stream = null;

            try
            {
                // The stream is kept in a variable declared outside the try so the catch block can
                // close it if decoding throws.
                stream = File.OpenRead(path);

                // Prepare the image for loading
                thumbnail = new BitmapImage();
                thumbnail.BeginInit();
                // OnLoad makes EndInit copy all pixels into memory during loading.
                thumbnail.CacheOption = BitmapCacheOption.OnLoad;
                thumbnail.StreamSource = stream;

                // Decode
                if (decodePixelWidth > 0) thumbnail.DecodePixelWidth = decodePixelWidth;
                // When only one of the two sizes is set, WPF scales the other to keep the aspect
                // ratio; for example a 4000x3000 file loaded with width 300 decodes to 300x225.
                if (decodePixelHeight > 0) thumbnail.DecodePixelHeight = decodePixelHeight;

                // Finish loading
                thumbnail.EndInit();

                // Update
                thumbnail.Freeze();
                // Closing here works because the pixels are already in memory; nulling it next
                // keeps the catch block from closing it a second time.
                stream.Close();
                stream = null;

                //fix for images without DPI information
                if ((int)thumbnail.DpiX == 0 || (int)thumbnail.DpiY==0)
                {
                    //source
                    RenderTargetBitmap rt = new RenderTargetBitmap(thumbnail.PixelWidth, thumbnail.PixelHeight, 96, 96, PixelFormats.Default);
                    // The bitmap is redrawn into a 96 DPI render target of the same pixel size,
                    // and that frozen copy is returned instead of the original.
                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();
                    // At 96 DPI the target's Width and Height in device-independent units equal
                    // its pixel counts, so the image fills it one to one.
                    drawingContext.DrawImage(thumbnail, new Rect(0, 0, rt.Width, rt.Height));
                    drawingContext.Close();
                    rt.Render(drawingVisual);
                    rt.Freeze();

                    //return fixed
                    return rt;
                }
            }
            catch (Exception)
            {
                //error whilst loading
                thumbnail = null;
                // A stream is still non-null here only if the failure happened before the normal
                // close.
                if (stream != null) stream.Close();
            }

            //returned
            return thumbnail;
        }

        /// <summary>
        /// Called on every GetImageFromPath access. First evicts the least recently accessed
        /// entries until at most 300 remain, then unloads the medium and full bitmaps of the least
        /// recently accessed entries until at most 4 entries still hold either; thumbnails and
        /// resolutions are kept.
        /// </summary>
        private static void purgeCache()
        {
            //if we have more than 300 images, we reduce to 300.
            while (cache.Count > 300)
            {
                //find oldest:
                String delKey = null;
                // Starting at the current time means only entries accessed strictly earlier can be
                // picked.
                DateTime oldest = DateTime.Now;
                foreach (KeyValuePair<String, ImageObject> pair in cache)
                {
                    if (pair.Value.lastAccess < oldest)
                    {
                        oldest = pair.Value.lastAccess;
                        delKey = pair.Key;
                    }
                }

                //delete
                cache.Remove(delKey);
            }

            //next try on load data to reduce bloat in memory
            int loadedObjects = 0;
            // An entry holding both sizes counts once, because both are cleared together below.
            foreach (KeyValuePair<String, ImageObject> pair in cache)
            {
                if (pair.Value.fullsize != null || pair.Value.mediumsize != null)
                {
                    loadedObjects++;
                }
            }

            //load to low treshold?
            while (loadedObjects > 4)
            {
                //find oldest:
                ImageObject rem = null;
                DateTime oldest = DateTime.Now;
                foreach (KeyValuePair<String, ImageObject> pair in cache)
                {
                    if (pair.Value.fullsize != null || pair.Value.mediumsize != null)
                    {
                        if (pair.Value.lastAccess < oldest)
                        {
                            oldest = pair.Value.lastAccess;
                            rem = pair.Value;
                        }
                    }
                }

                //delete them both
                rem.fullsize = null;
                rem.mediumsize = null;

                //count down
                loadedObjects--;
            }
        }

        //method to get image source directly from a path.
        public static BitmapSource GetImageFromPath(String path, ImageSize desiredSize, out Size resolution)
        {
            //more specific keys
            bool video = FSFile.extIsVideo(Path.GetExtension(path));

            // Any exception below, from file access to shell property reads, ends in the failure
            // result at the bottom: resolution 0x0 and the broken image, or null for videos.
            try
            {
                //find previous object, if already created
                ImageObject retr = null;
                if (cache.ContainsKey(path))
                {
                    retr = cache[path];
                    // Change checks are throttled per entry; for example a thumbnail requested 10
                    // seconds after the last check is served without touching the file, while a
                    // Screen or Full request after 4 seconds compares the write time again.
                    int onceevery = 3;
                    if (desiredSize == ImageSize.Thumbnail) onceevery = 30;

                    //every 3 secs (30 for thumbnails) we look for changes
                    if (DateTime.Now-retr.lastVerifModified > TimeSpan.FromSeconds(onceevery)) { 
                    // A changed write time drops all three bitmaps and the entry itself, so a
                    // fresh entry is created just below.
                    if (File.GetLastWriteTimeUtc(path) != retr.lastModified)
                    {
                        retr.mediumsize = null;
                        retr.thumbnail = null;
                        retr.fullsize = null;
                        cache.Remove(path);
                        retr = null;
                    }
                    else
                    {
                        // Only a matching write time moves the check time forward.
                        retr.lastVerifModified = DateTime.Now;
                    }
                    }
                }

                if (retr == null)
                {
                    retr = new ImageObject();
                    // UTC is used both here and in the comparison above, so stored and current
                    // values are compared in the same form.
                    retr.lastModified = File.GetLastWriteTimeUtc(path);
                    retr.lastVerifModified = DateTime.Now;
                    // The entry is added before purging and its lastAccess is then set to now, so
                    // the purge that follows does not choose it as the oldest.
                    cache.Add(path, retr);
                }

                //update lastAccess
                retr.lastAccess = DateTime.Now;

                //purge
                purgeCache();

                BitmapSource returnValue = null;

                //check thumbnail
                if (desiredSize == ImageSize.Thumbnail)
                {
                    // A cached thumbnail is returned as is; otherwise the sources below are tried
                    // in order and the result, even null, is stored, so a null result is tried
                    // again on the next call.
                    if (retr.thumbnail != null) returnValue = retr.thumbnail;
                    else
                    {
                        ShellObject ss = null;

                        // Video files skip the System.Drawing step and go straight to the shell.
                        if (!video)
                        {
                            //try an alternate way first, very slow :/
                            FileStream stream = null;
                            System.Drawing.Image image = null;
                            try
                            {
                                stream = File.OpenRead(path);
                                // Both flags are false, turning off embedded color management and
                                // image data validation; only the property items and size are read
                                // from this image.
                                image = System.Drawing.Image.FromStream(stream, false, false);
                                //get thumbnail bitmap
                                foreach (System.Drawing.Imaging.PropertyItem prop in image.PropertyItems)
                                {
                                    // The property item with this Id holds encoded image bytes,
                                    // decoded with OnLoad caching so the memory stream can be
                                    // disposed right after.
                                    if (prop.Id == 20507)
                                    {
                                        //thumbnail WxH
                                        MemoryStream memStream = new MemoryStream(prop.Value);
                                        BitmapImage bi = new BitmapImage();
                                        bi.BeginInit();
                                        bi.CacheOption = BitmapCacheOption.OnLoad;
                                        bi.StreamSource = memStream;
                                        bi.EndInit(); bi.Freeze();

                                        //update
                                        returnValue = bi;
                                        memStream.Dispose();
                                        break;
                                    }
                                }

                                // The resolution is recorded from the file even when no embedded
                                // thumbnail was found.
                                retr.resolution = new Size(image.Width, image.Height);
                                image.Dispose();
                                stream.Close();
                                stream.Dispose();

                                if (retr.resolution.Width==0)
                                {
                                    //get width height
                                    ss = ShellObject.FromParsingName(path);
                                    // The trimmed characters are Unicode directional formatting
                                    // marks around the shell's text value.
                                    String strRes = ss.Properties.GetProperty<String>(ss.Properties.System.Image.Dimensions.PropertyKey).Value.Trim(new char[] { '\u202A', '\u202C' });
                                    // The text is split around the 'x' with one separating
                                    // character on each side; for example "1920 x 1080" gives tr
                                    // 5, width from "1920" and height from "1080".
                                    int tr = strRes.IndexOf('x');
                                    int rwidth = int.Parse(strRes.Substring(0, tr - 1));
                                    int rheight = int.Parse(strRes.Substring(tr + 2));

                                    //store resolution in the cache
                                    retr.resolution = new Size(rwidth, rheight);
                                }
                            }
                            catch (Exception)
                            {
                                // The file is released even when it can't be decoded.
                                if (image != null) image.Dispose();
                                if (stream != null) stream.Close();
                            }
                        }

                        // Reached for videos, for files without the embedded thumbnail, or when
                        // the step above threw.
                        if (returnValue == null)
                        {
                            //winapi load
                            if (ss == null) ss = ShellObject.FromParsingName(path);

                            // A shell object opened by the dimension lookup above is reused here.
                            ShellThumbnail thumb = ss.Thumbnail;

                            // Without a shell thumbnail, non-video files are decoded directly at
                            // 300 pixels wide, while videos stay null.
                            if (thumb == null)
                            {
                                //further check this is not a video
                                if (!video) returnValue = loadImage(path, 300, 0);
                            }
                            else
                            {
                                // ThumbnailOnly asks the shell for a real thumbnail rather than an
                                // icon, and bigger sizes are not allowed.
                                thumb.AllowBiggerSize = false;
                                thumb.FormatOption = ShellThumbnailFormatOption.ThumbnailOnly;
                                returnValue = thumb.BitmapSource;
                                // Frozen like the bitmaps from loadImage, so the cached copy can
                                // be shared.
                                returnValue.Freeze();

                                //if this is a video, we set resolution again
                                if (video)
                                {
                                    // The frame size values are unboxed as uint; a missing or
                                    // differently typed value throws and ends in the failure
                                    // result.
                                    uint width = (uint)ss.Properties.GetProperty(ss.Properties.System.Video.FrameWidth.PropertyKey).ValueAsObject;
                                    uint height = (uint)ss.Properties.GetProperty(ss.Properties.System.Video.FrameHeight.PropertyKey).ValueAsObject;

                                    //store resolution in the cache
                                    retr.resolution = new Size(width, height);
                                }
                            }
                        }

                        // Disposed whether it came from the dimension lookup or the thumbnail
                        // request.
                        if (ss != null) ss.Dispose();
                        retr.thumbnail = returnValue;
                    }
                }
                else if (desiredSize == ImageSize.Screen)
                {
                    if (retr.mediumsize != null) returnValue = retr.mediumsize;
                    else
                    {
                        // Screen size decodes 1024 pixels wide, with the height following the
                        // aspect ratio.
                        returnValue = loadImage(path, 1024, 0);

                        // A decode failure returns the broken image with an empty resolution and
                        // leaves mediumsize null, so the next request tries again.
                        if (returnValue == null) { resolution = System.Windows.Size.Empty; return getBrokenImage(); }

                        retr.mediumsize = returnValue;

                        //store resolution in the cache
                        if (retr.resolution.Width==0)
                        {
                            //get width height, disposing ss even when the property can't be read
                            using (ShellObject ss = ShellObject.FromParsingName(path))
                            {
                                // Same dimension parsing as in the thumbnail path.
                                String strRes = ss.Properties.GetProperty<String>(ss.Properties.System.Image.Dimensions.PropertyKey).Value.Trim(new char[] { '\u202A', '\u202C' });
                                int tr = strRes.IndexOf('x');
                                int rwidth = int.Parse(strRes.Substring(0, tr - 1));
                                int rheight = int.Parse(strRes.Substring(tr + 2));
                                retr.resolution = new Size(rwidth, rheight);
                            }
                        }
                    }
                }
                else if (desiredSize == ImageSize.Full)
                {
                    if (retr.fullsize != null) returnValue = retr.fullsize;
                    else
                    {
                        // 0 leaves loadImage's width unset, which means no size limit.
                        int maxdim = 0; //none
                        // Stays true only when the file is decoded at its own size, so the decoded
                        // pixel size can then replace the stored resolution.
                        bool saveResolution = true;
                        try
                        {
                            //surely not good to call this many times, but better to trim before loading darn image is stupid
                            //open dimensions
                            int rwidth = (int)retr.resolution.Width;
                            int rheight = (int)retr.resolution.Height;
                            if (rwidth == 0)
                            {
                                //get width height, disposing ss even when the property can't be read
                                using (ShellObject ss = ShellObject.FromParsingName(path))
                                {
                                    String strRes = ss.Properties.GetProperty<String>(ss.Properties.System.Image.Dimensions.PropertyKey).Value.Trim(new char[] { '\u202A', '\u202C' });
                                    int tr = strRes.IndexOf('x');
                                    rwidth = int.Parse(strRes.Substring(0, tr - 1));
                                    rheight = int.Parse(strRes.Substring(tr + 2));

                                    //store in the cache
                                    retr.resolution = new Size(rwidth, rheight);
                                }
                            }

                            // Wide images decode at 4096 pixels wide; for example 8000x3000
                            // decodes to about 4096x1536, while the stored resolution stays
                            // 8000x3000.
                            if (rwidth > 4096)
                            {
                                maxdim = 4096;
                                saveResolution = false;
                            }
                            // Tall images get a decode width that scales the height down to about
                            // 4096. For example, 3000x6000 gives ceil(0.5*4096) = 2048. They too keep
                            // the true size.
                            if (rheight > 4096 && rheight > rwidth)
                            {
                                // When both rules match, this one wins; for example 5000x9000
                                // first gets 4096 from the width rule and then
                                // ceil(5000/9000*4096) = 2276.
                                maxdim = (int)Math.Ceiling((double)rwidth / rheight * 4096);
                                saveResolution = false;
                            }


                        }
                        catch (Exception) { }//doesnt matter, the image is then loaded without a size limit

                        returnValue = loadImage(path, maxdim, 0);

                        if (returnValue == null) { resolution = System.Windows.Size.Empty; return getBrokenImage(); }

                        //store resolution in the cache
                        retr.fullsize = returnValue;
                        // The resolution is taken from the decoded bitmap in pixels, like the other
                        // paths, whatever its DPI.
                        if (saveResolution) retr.resolution = new Size(returnValue.PixelWidth, returnValue.PixelHeight);
                    }
                }

                //return resolution
                resolution = retr.resolution;

                //return
                return returnValue;
            }
            catch (Exception)
            {
            }

            // Shared failure result for any exception above.
            resolution = new Size(0, 0);
            
            //load failed
            if (video) return null;
            else return getBrokenImage();
        }

        //broken image inmage
        public static BitmapImage getBrokenImage()
        {
            // Looked up once; later calls return the stored image.
            if (_brokenImage == null) _brokenImage = Application.Current.FindResource("imageIcon") as BitmapImage;
            return _brokenImage;
        }
    }
}
