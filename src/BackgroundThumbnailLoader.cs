using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace WPFExplorer
{
    /// <summary>
    /// Loads picture and video thumbnails for file tiles through ImageCacheManager.
    /// </summary>
    class BackgroundThumbnailLoader
    {
        static BackgroundQueue<FileViewModel> queue = new BackgroundQueue<FileViewModel>(load);

        public static void AddImage(FileViewModel f)
        {
            queue.Add(f);
        }

        static void load(FileViewModel f)
        {
            // FsFile is a plain field, so it can be read off the UI thread.
            FSFile file = f.FsFile;
            Size size;
            BitmapSource img = ImageCacheManager.GetImageFromPath(file.fullname, ImageCacheManager.ImageSize.Thumbnail, out size);
            // The tile may hold another file by now; then the result is dropped.
            MainWindow.instance.Dispatcher.Invoke(new Action(delegate ()
            {
                if (f.FsFile != file) return;
                f.backgroundImage = img;
                f.ImgSize = size;
            }));
        }
    }
}
