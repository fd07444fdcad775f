using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace WPFExplorer
{
    /// <summary>
    /// Loads pictures for the viewer ahead of time: the screen size for the current, next and
    /// previous pictures, the full size for the current one. A current picture goes into the open
    /// PictureViewer if it still waits for that path. The queue keeps its order, so a current
    /// picture's screen size never replaces its full size.
    /// </summary>
    class BackgroundImageLoader
    {
        public enum TypeImg
        {
            currentMedium,
            currentFull,
            next,
            previous
        }

        static BackgroundQueue<KeyValuePair<string, TypeImg>> queue = new BackgroundQueue<KeyValuePair<string, TypeImg>>(load);

        public static void AddImage(string path, TypeImg type)
        {
            queue.Add(new KeyValuePair<string, TypeImg>(path, type));
        }

        static void load(KeyValuePair<string, TypeImg> item)
        {
            Size size;
            BitmapSource img = ImageCacheManager.GetImageFromPath(item.Key, item.Value == TypeImg.currentFull ? ImageCacheManager.ImageSize.Full : ImageCacheManager.ImageSize.Screen, out size);
            if (item.Value != TypeImg.currentMedium && item.Value != TypeImg.currentFull) return;
            MainWindow.instance.Dispatcher.Invoke(new Action(delegate ()
            {
                PictureViewer viewer = PictureViewer.instance;
                if (viewer != null && viewer.currentImagePathToLoad == item.Key) viewer.imgBrush1.ImageSource = img;
            }));
        }
    }
}
