/*
 * Reads a folder or the drives into FSFolder and FSFile entries, sorts them by the main window's
 * currentSort, and puts header items and entries into one list that becomes lbFiles.ItemsSource,
 * where the wrap panel groups tiles under each header. CurrentPath, the path text and
 * currentFolderStyle change only after the read succeeds, so refresh and goUp work from the last
 * folder shown. The static paths name the personal and shared folders, and the static helpers
 * filter hidden entries and format sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

namespace WPFExplorer
{
    /// <summary>
    /// Chosen by NavigateTo: Pictures for folders under either pictures folder.
    /// </summary>
    public enum FolderStyle
    {
        Normal,
        Pictures
    }

    /// <summary>
    /// Read from MainWindow.currentSort by compare.
    /// </summary>
    public enum SortType
    {
        Name,
        DateModified,
        DateCreated
    }

    /// <summary>
    /// Lists a folder, or the drives for My Computer, into the main window's lbFiles as groups: a
    /// header item and the folders, then a header item and the files, hidden items left out.
    /// </summary>
    public class FSNavigator
    {
        /// <summary>
        /// Marks the drives view, which has no file system path.
        /// </summary>
        public static readonly string MyComputer = "::MyComputer";
        /// <summary>
        /// Static and shared, so it holds the style of the last folder listed.
        /// </summary>
        public static FolderStyle currentFolderStyle = FolderStyle.Normal;

        public static readonly string pathDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        public static readonly string pathPersonalFolders = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        public static readonly string pathSharedFolders = Environment.GetEnvironmentVariable("PUBLIC");
        public static readonly string pathMyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        public static readonly string pathMyPictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        public static readonly string pathMyMusic = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
        public static readonly string pathMyVideos = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
        /// <summary>
        /// Built from the profile path rather than taken from a special folder.
        /// </summary>
        public static readonly string pathMyDownloads = pathPersonalFolders + @"\Downloads";
        public static readonly string pathPublicDocuments = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
        public static readonly string pathPublicPictures = Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures);
        public static readonly string pathPublicMusic = Environment.GetFolderPath(Environment.SpecialFolder.CommonMusic);
        public static readonly string pathPublicVideos = Environment.GetFolderPath(Environment.SpecialFolder.CommonVideos);
        public static readonly string pathPublicDownloads = pathSharedFolders + @"\Downloads";

        MainWindow w;
        /// <summary>
        /// Stays null until a folder has been listed.
        /// </summary>
        public string CurrentPath = null;

        public FSNavigator(MainWindow w)
        {
            this.w = w;
        }

        /// <summary>
        /// A folder that cannot be read is reported and the current view stays.
        /// </summary>
        public void NavigateTo(string path)
        {
            // Both lists are filled before anything is shown, so a failure halfway shows nothing
            // partial.
            List<FSFolder> folders = new List<FSFolder>();
            List<FSFile> files = new List<FSFile>();
            try
            {
                if (path == MyComputer)
                {
                    foreach (DriveInfo d in DriveInfo.GetDrives())
                    {
                        // A drive that is not ready, such as an empty disc drive, is skipped,
                        // since its volume label cannot be read.
                        if (!d.IsReady) continue;
                        FSFolder f = new FSFolder();
                        // A drive labelled "Data" at "D:\" shows as "Data (D:)"; one with no label
                        // shows as "D:\".
                        f.FName = d.VolumeLabel == "" ? d.Name : d.VolumeLabel + " (" + d.Name.TrimEnd('\\') + ")";
                        // Drive entries keep default dates.
                        f.fullname = d.RootDirectory.FullName;
                        folders.Add(f);
                    }
                }
                else
                {
                    // A missing or unreadable folder throws here, and the catch below reports it.
                    DirectoryInfo dir = new DirectoryInfo(path);
                    foreach (DirectoryInfo d in dir.GetDirectories())
                    {
                        if (isHiddenFolder(d)) continue;
                        FSFolder f = new FSFolder();
                        f.FName = d.Name;
                        f.fullname = d.FullName;
                        f.DateModified = d.LastWriteTime;
                        f.DateCreated = d.CreationTime;
                        folders.Add(f);
                    }
                    foreach (FileInfo fi in dir.GetFiles())
                    {
                        if (isHiddenFile(fi)) continue;
                        FSFile f = new FSFile();
                        f.FName = fi.Name;
                        f.fullname = fi.FullName;
                        f.size = fi.Length;
                        f.DateModified = fi.LastWriteTime;
                        f.DateCreated = fi.CreationTime;
                        files.Add(f);
                    }
                }
            }
            catch (Exception e)
            {
                // Returning here leaves CurrentPath and the list as they were.
                new MetroMessageBox(w).show(path, e.Message, null);
                return;
            }
            // Folders and files are sorted separately, each by the same rule, so folders always
            // come before files.
            folders.Sort((a, b) => compare(a, b, a.DateModified, b.DateModified, a.DateCreated, b.DateCreated));
            files.Sort((a, b) => compare(a, b, a.DateModified, b.DateModified, a.DateCreated, b.DateCreated));

            List<object> items = new List<object>();
            // A group with no entries gets no header, so an empty folder gives an empty list.
            if (folders.Count > 0)
            {
                // Headers are ListBoxItems, which is what makes the wrap panel start a new group.
                items.Add(header(UI.getText(path == MyComputer ? "DRIVES" : "FOLDERS")));
                items.AddRange(folders);
            }
            if (files.Count > 0)
            {
                items.Add(header(UI.getText("FILES")));
                items.AddRange(files);
            }

            CurrentPath = path;
            // Set before the list is filled, so new tiles read the style of this folder.
            currentFolderStyle = isInside(path, pathMyPictures) || isInside(path, pathPublicPictures) ? FolderStyle.Pictures : FolderStyle.Normal;
            w.tbPathParent.Text = path == MyComputer ? UI.getText("MYCOMPUTER") : path;
            w.lbFiles.ItemsSource = items;
            // The scroll viewer may be missing before the list's template is applied.
            if (w.lbFiles.scrollViewer != null) w.lbFiles.scrollViewer.ScrollToHorizontalOffset(0);
            w.lbFiles.Focus();
        }

        public void refresh()
        {
            NavigateTo(CurrentPath);
        }

        /// <summary>
        /// From a drive root this reaches My Computer; My Computer itself has no parent.
        /// </summary>
        public void goUp()
        {
            if (CurrentPath == MyComputer) return;
            DirectoryInfo parent = new DirectoryInfo(CurrentPath).Parent;
            // The parent of "C:\" is null, which leads to My Computer.
            NavigateTo(parent == null ? MyComputer : parent.FullName);
        }

        // Names in natural order; dates newest first.
        int compare(FileSystemEntry a, FileSystemEntry b, DateTime modifiedA, DateTime modifiedB, DateTime createdA, DateTime createdB)
        {
            // The arguments are swapped to sort newest first: a file changed today comes before
            // one changed last year.
            if (w.currentSort == SortType.DateModified) return modifiedB.CompareTo(modifiedA);
            if (w.currentSort == SortType.DateCreated) return createdB.CompareTo(createdA);
            return Sorting.compareText(a.FName, b.FName);
        }

        // The group title is a list item that cannot be selected.
        static ListBoxItem header(string title)
        {
            ListBoxItem item = new ListBoxItem();
            item.Content = title;
            item.FontSize = 24;
            // A resource reference, so the title follows ApplyColors when it swaps
            // foregroundColor.
            item.SetResourceReference(Control.ForegroundProperty, "foregroundColor");
            // Without focus or hit testing, the header cannot be selected by keys or the mouse.
            item.Focusable = false;
            item.IsHitTestVisible = false;
            return item;
        }

        static bool isInside(string path, string folder)
        {
            // Adding a backslash to both sides keeps "…\Pictures2" from counting as inside
            // "…\Pictures", while "…\Pictures" itself and "…\Pictures\Trip" match. A null or empty
            // folder never matches.
            return !string.IsNullOrEmpty(folder) && (path + @"\").StartsWith(folder + @"\", StringComparison.OrdinalIgnoreCase);
        }

        public static bool isHiddenFile(FileInfo f)
        {
            // System files count as hidden too.
            return (f.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0;
        }

        public static bool isHiddenFolder(DirectoryInfo d)
        {
            return (d.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0;
        }

        public static string getSizeText(long size)
        {
            // 1536 bytes give "1.5 KB" and 1048576 give "1 MB"; GB shows up to two decimals, and
            // the decimal separator follows the current culture.
            if (size < 1024) return size + " bytes";
            if (size < 1024 * 1024) return (size / 1024.0).ToString("0.#") + " KB";
            if (size < 1024L * 1024 * 1024) return (size / 1048576.0).ToString("0.#") + " MB";
            return (size / 1073741824.0).ToString("0.##") + " GB";
        }
    }
}
