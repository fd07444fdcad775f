using System;
using System.Windows.Media;

namespace WPFExplorer
{
    /// <summary>
    /// Asks the helper program (BgProcess) for the icons of programs, shortcuts and icon files.
    /// </summary>
    class BackgroundIconLoader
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
            ImageSource icon = BgProcess.requestThumbnail(file.fullname);
            MainWindow.instance.Dispatcher.Invoke(new Action(delegate ()
            {
                if (f.FsFile == file) f.icon = icon;
            }));
        }
    }
}
