using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.VisualBasic.FileIO;
using WPFExplorer.Dialogs;

namespace WPFExplorer
{
    /// <summary>
    /// The explorer: a top bar with the location, the list of tiles, and a bottom bar with the sort,
    /// personalize and settings buttons. Viewers, panels and dialogs are shown over it, in
    /// mainContainer.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow instance = null;
        public static SettingsStorage settingsStorage = new SettingsStorage();
        public static bool isAnimating = false;

        public FSNavigator fs;
        public SortType currentSort = SortType.Name;
        public bool ignoreKeyUp = false;
        // Alpha values of the bars and of the list over the background colour.
        public int TopBottomOpacity = 90;
        public int MiddleOpacity = 50;

        // The viewer, panel or dialog shown over the list, if any.
        UIElement overlay = null;

        public MainWindow(string path)
        {
            instance = this;
            InitializeComponent();
            btnSort.Content = UI.getText("SORT");
            btnPersonalize.Content = UI.getText("PERSONALIZE");
            btnSettings.Content = UI.getText("SETTINGS");
            fs = new FSNavigator(this);
            LoadSettings();
            BackgroundFolderInfoLoader.Start();
            // The list's template is only there once the window is loaded.
            Loaded += (sender, e) => fs.NavigateTo(path);
            ContentRendered += (sender, e) => VersionCheck.check(this);
        }

        /// <summary>
        /// Applies the saved opacities, wallpaper and background colour; every wallpaper branch ends
        /// in SetWallpaper, which applies the colours.
        /// </summary>
        public void LoadSettings()
        {
            TopBottomOpacity = int.Parse(settingsStorage.GetValueOrDefault("TopBottomOpacity", "90"));
            MiddleOpacity = int.Parse(settingsStorage.GetValueOrDefault("MiddleOpacity", "50"));
            if (settingsStorage.GetValueOrDefaultAsBool("DisplayWallpaper", false))
            {
                string type = settingsStorage.GetValueOrDefault("WallpaperType", "Custom");
                if (type == "Bing") Utils.setBingWallpaper();
                else if (type == "Desktop") SetWallpaper(Utils.GetWindowsWallpaper());
                else SetWallpaper(getCustomWallpaper());
            }
            else SetWallpaper("");

            // An animated wallpaper drifts slowly sideways and back.
            DoubleAnimation drift = null;
            if (settingsStorage.GetValueOrDefaultAsBool("AnimateWallpaper", true))
            {
                drift = new DoubleAnimation(0, -80, TimeSpan.FromSeconds(60));
                drift.AutoReverse = true;
                drift.RepeatBehavior = RepeatBehavior.Forever;
            }
            wallpaperTranslate.BeginAnimation(TranslateTransform.XProperty, drift);
        }

        // The first picture in the wallpaper folder beside the program, other than the picture of
        // the day that Utils.setBingWallpaper keeps there.
        static string getCustomWallpaper()
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\wallpaper";
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    if (FSFile.extIsImage(Path.GetExtension(file)) && Path.GetFileName(file) != "bingwallpaper.jpg") return file;
                }
            }
            return "";
        }

        /// <summary>
        /// An empty path clears the wallpaper.
        /// </summary>
        public void SetWallpaper(string path)
        {
            imgWallpaper.Source = path == "" ? null : ImageCacheManager.loadImage(path, 0, 0);
            ApplyColors();
        }

        /// <summary>
        /// The bars get TopBottomOpacity and the list MiddleOpacity as alpha over the chosen colour;
        /// the text turns dark on light colours.
        /// </summary>
        public void ApplyColors()
        {
            string type = settingsStorage.GetValueOrDefault("BackgroundColor", "Auto");
            Color c = type == "White" ? Colors.White : (type == "Black" ? Colors.Black : SystemParameters.WindowGlassColor);
            mainContainer.Background = new SolidColorBrush(c);
            topBar.Background = bottomBar.Background = new SolidColorBrush(Color.FromArgb((byte)TopBottomOpacity, c.R, c.G, c.B));
            lbFiles.Background = new SolidColorBrush(Color.FromArgb((byte)MiddleOpacity, c.R, c.G, c.B));
            Resources["foregroundColor"] = new SolidColorBrush(c.R * 0.3 + c.G * 0.59 + c.B * 0.11 > 160 ? Colors.Black : Colors.White);
        }

        /// <summary>
        /// Sends the selected files and folders to the recycle bin, or deletes them for good,
        /// reports what failed and lists the folder again.
        /// </summary>
        public void deleteSelectedItems(bool permanent)
        {
            RecycleOption option = permanent ? RecycleOption.DeletePermanently : RecycleOption.SendToRecycleBin;
            string errors = "";
            foreach (FileSystemEntry entry in lbFiles.SelectedItems.OfType<FileSystemEntry>().ToList())
            {
                try
                {
                    if (entry is FSFolder) FileSystem.DeleteDirectory(entry.fullname, UIOption.OnlyErrorDialogs, option);
                    else FileSystem.DeleteFile(entry.fullname, UIOption.OnlyErrorDialogs, option);
                }
                catch (Exception e)
                {
                    errors += entry.FName + ": " + e.Message + "\r\n";
                }
            }
            if (errors != "") new MetroMessageBox(this).show(UI.getText("DELETE"), errors, null);
            fs.refresh();
        }

        void show(UIElement element)
        {
            mainContainer.Children.Add(element);
            overlay = element;
        }

        void closeOverlay()
        {
            mainContainer.Children.Remove(overlay);
            overlay = null;
            lbFiles.Focus();
        }

        // A dialog sits on a white band over the dimmed window.
        void showDialog(UserControl dialog)
        {
            Grid layer = new Grid();
            layer.Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
            Border band = new Border();
            band.Background = Brushes.White;
            band.VerticalAlignment = VerticalAlignment.Center;
            band.Padding = new Thickness(20);
            band.Child = dialog;
            layer.Children.Add(band);
            // The keyboard moves into the dialog (and Tab stays there), so keys don't reach the list.
            KeyboardNavigation.SetTabNavigation(dialog, KeyboardNavigationMode.Cycle);
            dialog.Loaded += (sender, e) =>
            {
                if (!dialog.IsKeyboardFocusWithin) dialog.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            };
            show(layer);
        }

        /// <summary>
        /// A folder opens in the list; a picture or video opens in the viewer unless the settings
        /// choose the external app; any other file asks how to open it.
        /// </summary>
        void openSelected()
        {
            FileSystemEntry entry = lbFiles.SelectedItem as FileSystemEntry;
            FSFile file = entry as FSFile;
            if (entry is FSFolder)
            {
                fs.NavigateTo(entry.fullname);
            }
            else if (file != null && ((file.IsImage && settingsStorage.GetValueOrDefaultAsBool("UseNativeViewerPictures", true))
                || (file.IsVideo && settingsStorage.GetValueOrDefaultAsBool("UseNativeViewerVideos", true))))
            {
                PictureViewer viewer = new PictureViewer();
                viewer.Close += closeOverlay;
                show(viewer);
            }
            else if (file != null)
            {
                LaunchDialog dialog = new LaunchDialog(file.ext.ToLower() == ".exe");
                dialog.tbTitle.Text = file.FName;
                dialog.Open += () => openFile(file);
                dialog.OpenWith += () => Utils.OpenWith(file);
                dialog.Close += closeOverlay;
                showDialog(dialog);
            }
        }

        void openFile(FSFile file)
        {
            try
            {
                ProcessStartInfo ps = new ProcessStartInfo(file.fullname);
                ps.UseShellExecute = true;
                Process.Start(ps);
            }
            catch (Exception e)
            {
                new MetroMessageBox(this).show(file.FName, e.Message, null);
            }
        }

        void showRename()
        {
            RenameDialog dialog = new RenameDialog();
            dialog.Close += closeOverlay;
            dialog.Loaded += (sender, e) => dialog.focusDefault();
            showDialog(dialog);
        }

        void showDelete()
        {
            DeleteDialog dialog = new DeleteDialog();
            dialog.Close += closeOverlay;
            showDialog(dialog);
        }

        // The folder's size is added up in the background while the bar runs.
        void showProperties(FSFolder folder)
        {
            PropertiesDialog dialog = new PropertiesDialog();
            dialog.DataContext = folder;
            dialog.tbSelected.Text = folder.FName;
            dialog.btnOpenProperties.Content = UI.getText("PROPERTIES");
            dialog.btnClose.Content = UI.getText("CLOSE");
            dialog.pb.IsIndeterminate = true;
            dialog.Close += closeOverlay;
            showDialog(dialog);
            Thread t = new Thread(() =>
            {
                long size = folderSize(new DirectoryInfo(folder.fullname));
                Dispatcher.Invoke(new Action(() =>
                {
                    dialog.tbSize.Text = FSNavigator.getSizeText(size);
                    dialog.pb.Visibility = Visibility.Collapsed;
                }));
            });
            t.IsBackground = true;
            t.Start();
        }

        // Adds up the files that can be read; folders that cannot are left out.
        static long folderSize(DirectoryInfo d)
        {
            long size = 0;
            try
            {
                foreach (FileInfo f in d.EnumerateFiles()) size += f.Length;
                foreach (DirectoryInfo sub in d.EnumerateDirectories()) size += folderSize(sub);
            }
            catch (Exception) { }
            return size;
        }

        // Keys work only while nothing is shown over the list.
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (ignoreKeyUp)
            {
                ignoreKeyUp = false;
                return;
            }
            if (overlay != null || MetroPopup.isVisible) return;
            if (e.Key == Key.Enter) openSelected();
            else if (e.Key == Key.Delete && lbFiles.SelectedItems.Count > 0) showDelete();
            else if (e.Key == Key.F2 && lbFiles.SelectedItem is FileSystemEntry) showRename();
            else if (e.Key == Key.F5)
            {
                ImageCacheManager.refresh();
                fs.refresh();
            }
            else if (e.Key == Key.Escape || e.Key == Key.Back) fs.goUp();
        }

        private void lbFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(lbFiles, e.OriginalSource as DependencyObject) != null) openSelected();
        }

        // The item menu opens at the tile; the right button has already selected it.
        private void lbFiles_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem container = ItemsControl.ContainerFromElement(lbFiles, e.OriginalSource as DependencyObject) as ListBoxItem;
            FSFolder folder = lbFiles.SelectedItem as FSFolder;
            if (container == null || !(lbFiles.SelectedItem is FileSystemEntry)) return;
            MetroMenu menu = new MetroMenu(this);
            menu.AddItem(UI.getText("RENAME"), showRename);
            menu.AddItem(UI.getText("DELETE"), showDelete);
            if (folder != null) menu.AddItem(UI.getText("PROPERTIES"), () => showProperties(folder));
            menu.show(container, true);
        }

        // The list scrolls sideways, so the wheel scrolls it sideways.
        private void lbFiles_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            lbFiles.scrollViewer.ScrollToHorizontalOffset(lbFiles.scrollViewer.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            fs.goUp();
        }

        private void tbPathParent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PopupDialogs.ShowEditLocation(this);
        }

        private void btnSort_Click(object sender, RoutedEventArgs e)
        {
            MetroMenu menu = new MetroMenu(this);
            menu.AddItem(UI.getText("SORTNAME"), () => sortBy(SortType.Name), currentSort == SortType.Name);
            menu.AddItem(UI.getText("SORTDATEMODIFIED"), () => sortBy(SortType.DateModified), currentSort == SortType.DateModified);
            menu.AddItem(UI.getText("SORTDATECREATED"), () => sortBy(SortType.DateCreated), currentSort == SortType.DateCreated);
            menu.show(btnSort, false);
        }

        void sortBy(SortType sort)
        {
            currentSort = sort;
            fs.refresh();
        }

        private void btnPersonalize_Click(object sender, RoutedEventArgs e)
        {
            PopupDialogs.OpenChangeOpacityPopup(this);
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsPanel panel = new SettingsPanel();
            panel.Close += () =>
            {
                closeOverlay();
                btnSettings.Visibility = Visibility.Visible;
            };
            show(panel);
        }
    }
}
