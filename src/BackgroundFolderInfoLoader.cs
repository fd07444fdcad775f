/*
 * Runs one low-priority background thread that fills in folder tiles. For each queued
 * FolderViewModel it counts the visible subfolders and files, picks up to three thumbnails, and
 * applies them on the UI thread. AddFolder is the producer on the UI side and run is the consumer.
 * They share the queue list, guarded by its lock, and the wait event that wakes the consumer.
 * Start must have been called before queued folders are processed. Results go through the main
 * window's Dispatcher at ApplicationIdle, so this code writes the view model only on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace WPFExplorer
{
    class BackgroundFolderInfoLoader
    {
        /// <summary>
        /// AddFolder signals this whenever it queues a folder, and run resets it only when the
        /// queue is empty, so the loader sleeps in WaitOne only when there is nothing to do.
        /// </summary>
        static ManualResetEvent wait = new ManualResetEvent(false);
        /// <summary>
        /// Folders still waiting for their counts and thumbnails; run always takes the head.
        /// </summary>
        static List<FolderViewModel> list = new List<FolderViewModel>();

        /// <summary>
        /// Making t a background thread means it does not keep the process alive after the
        /// foreground threads end, and the lowest priority lets the scan yield to UI work.
        /// </summary>
        public static void Start()
        {
            if (t.ThreadState != ThreadState.Running)
            {
                t.IsBackground = true;
                t.Priority = ThreadPriority.Lowest;
                t.Start();
            }
        }

        /// <summary>
        /// A folder that is still queued is not added twice. Set wakes the loader thread. The list
        /// is only touched under its lock, since the UI thread adds while the loader removes.
        /// </summary>
        public static void AddFolder(FolderViewModel f)
        {
            lock (list)
            {
                if (!list.Contains(f))
                {
                    list.Add(f);
                    wait.Set();
                }
            }
        }

        /// <summary>
        /// The single loader thread, created when the type is first used and running run; Start is
        /// what launches it.
        /// </summary>
        public static Thread t = new Thread(run);

        /// <summary>
        /// Endless loop that drains the queue one folder at a time, then blocks on wait until
        /// AddFolder signals again.
        /// </summary>
        public static void run()
        {
            while (true)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Each folder is held back while MainWindow.isAnimating is set, checking again
                    // every 10 ms.
                    while (MainWindow.isAnimating)
                    {
                        Thread.Sleep(10);
                    }

                    FolderViewModel cfolder;
                    lock (list)
                    {
                        cfolder = list[i];
                        list.Remove(cfolder);
                    }
                    // Removing the entry shifts the rest down, so stepping i back lets the loop's
                    // i++ return it to 0. Each pass takes the current head, and the loop ends once
                    // the queue is empty.
                    i--;
                    // Kept so the UI-side update can tell whether the view model was pointed at
                    // another folder while this one was being scanned.
                    FSFolder oldFolder = cfolder.Fsfolder;


                    int numfolders = 0, numfiles = 0;
                    ImageSource img1 = null, img2 = null, img3 = null;
                    try
                    {
                        DirectoryInfo d = new DirectoryInfo(cfolder.Fsfolder.fullname);

                        var folders = d.EnumerateDirectories();
                        foreach (DirectoryInfo df in folders)
                        {
                            if (FSNavigator.isHiddenFolder(df)) continue;

                            numfolders++;
                            try
                            {
                                // For the user and public Pictures and Videos folders, thumbnails
                                // come from the subfolders. Each subfolder gives at most one, its
                                // first non-hidden .jpg or video, because every assignment is
                                // followed by break, until three are found. Subfolders are still
                                // counted after that.
                                if (d.FullName == FSNavigator.pathMyPictures || d.FullName == FSNavigator.pathPublicPictures || d.FullName == FSNavigator.pathMyVideos || d.FullName == FSNavigator.pathPublicVideos)
                                {
                                    // pour le dossier principal, on a besoin d'1 seule imgage :
                                    if (img3 != null) continue;

                                    var files = df.EnumerateFiles();
                                    foreach (FileInfo f in files)
                                    {
                                        if (FSNavigator.isHiddenFile(f)) continue;
                                        if (f.Extension.ToLower() == ".jpg" || FSFile.extIsVideo(f.Extension))
                                        {
                                            if (img3 != null) break;
                                            System.Windows.Size actualSize;
                                            ImageSource img =ImageCacheManager.GetImageFromPath(f.FullName, ImageCacheManager.ImageSize.Thumbnail, out actualSize);
                                            if (img1 == null)
                                            {
                                                img1 = img;
                                                break;
                                            }
                                            else if (img2 == null)
                                            {
                                                img2 = img;
                                                break;
                                            }
                                            else if (img3 == null)
                                            {
                                                img3 = img;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                        // EnumerateFiles is lazy, so the second foreach over files2 reads the
                        // directory again rather than replaying the first pass.
                        var files2 = d.EnumerateFiles();
                        int nbJpg = 0;
                        foreach (FileInfo f in files2)
                        {
                            if (FSNavigator.isHiddenFile(f)) continue;
                            numfiles++;

                            if (f.Extension.ToLower() == ".jpg" || FSFile.extIsVideo(f.Extension))
                            {
                                nbJpg++;
                            }
                        }
                        // The listed library and shared folders never take thumbnails from their
                        // own files. Elsewhere, images from the subfolder pass keep their slots,
                        // and free slots are filled from the matches at positions 0, ceil(n*0.33)
                        // and ceil(n*0.66).
                        if (nbJpg > 0
                            && d.FullName != FSNavigator.pathMyDocuments
                            && d.FullName != FSNavigator.pathPublicDocuments
                            && d.FullName != FSNavigator.pathMyMusic
                            && d.FullName != FSNavigator.pathPublicMusic
                            && d.FullName != FSNavigator.pathMyDownloads
                            && d.FullName != FSNavigator.pathPublicDownloads
                            && d.FullName != FSNavigator.pathSharedFolders
                            && d.FullName != FSNavigator.pathPersonalFolders)
                        {
                            int nb1 = 0;
                            // For n = 10 matches, nb2 = 4 and nb3 = 7, so the 1st, 5th and 8th
                            // matches are used. For n = 1 both are 1, so only position 0 exists
                            // and one image is taken.
                            int nb2 = (int)Math.Ceiling(nbJpg * 0.33);
                            int nb3 = (int)Math.Ceiling(nbJpg * 0.66);
                            // From here nbJpg is the position of the current match, compared with
                            // nb1, nb2 and nb3.
                            nbJpg = 0;
                            foreach (FileInfo f in files2)
                            {
                                if (FSNavigator.isHiddenFile(f)) continue;
                                if (f.Extension.ToLower() == ".jpg" || FSFile.extIsVideo(f.Extension))
                                {
                                    if (nbJpg == nb1 || nbJpg == nb2 || nbJpg == nb3)
                                    {
                                        System.Windows.Size actualSize;
                                        if (img1 == null) img1 =ImageCacheManager.GetImageFromPath(f.FullName, ImageCacheManager.ImageSize.Thumbnail, out actualSize);
                                        else if (img2 == null) img2 = ImageCacheManager.GetImageFromPath(f.FullName, ImageCacheManager.ImageSize.Thumbnail, out actualSize);
                                        else if (img3 == null) img3 = ImageCacheManager.GetImageFromPath(f.FullName, ImageCacheManager.ImageSize.Thumbnail, out actualSize);
                                    }
                                    nbJpg++;
                                }
                            }
                        }
                    }
                    catch (Exception) { numfolders = numfiles = -1; }
                    // Invoke blocks this thread until the UI thread has run the delegate at
                    // ApplicationIdle, so folders are applied one by one. Images picked before an
                    // exception are still passed on along with the -1 counts.
                    MainWindow.instance.Dispatcher.Invoke(new Action(delegate ()
                    {
                        // Results are dropped if the view model now shows a different folder from
                        // the one that was scanned.
                        if (cfolder.Fsfolder == oldFolder)
                        {
                            if (img1 != null) cfolder.iconOpacity = 0.4;
                            cfolder.img1 = img1;
                            cfolder.img2 = img2;
                            cfolder.img3 = img3;
                            cfolder.subFiles = numfiles;
                            cfolder.subFolders = numfolders;
                            cfolder.updateDescription();
                        }
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                // The thread waits only after the queue has been drained. The check and Reset
                // share AddFolder's lock, so a folder added in between still wakes WaitOne.
                lock (list)
                {
                    if (list.Count == 0) wait.Reset();
                }
                wait.WaitOne();
            }
        }
    }
}
