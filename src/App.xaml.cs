using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace WPFExplorer
{
    /// <summary>
    /// Starts the program: the settings and language first, then the setup until the program has
    /// an install mode, else the main window.
    /// </summary>
    public partial class App : Application
    {
        // Held for the life of the process, so a second setup finds it taken.
        static Mutex mutex = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            WPFExplorer.MainWindow.settingsStorage.Load();
            UI.init();
            VersionCheck.OSCheck();
            // Queued behind the shutdown that UI.init or OSCheck may have asked for, which then
            // drops it.
            Dispatcher.BeginInvoke(new Action(delegate () { start(e.Args); }));
        }

        void start(string[] args)
        {
            if (!WPFExplorer.MainWindow.settingsStorage.entries.ContainsKey("InstallMode"))
            {
                new Setup().Show();
                return;
            }
            string path = FSNavigator.pathPersonalFolders;
            foreach (string arg in args)
            {
                if (arg.StartsWith("/open:")) path = getFolder(arg.Substring(6));
            }
            DispatcherUnhandledException += mainWindow_DispatcherUnhandledException;
            new WPFExplorer.MainWindow(path).Show();
        }

        // The folders that SetupUtils.createShortcuts makes shortcuts for.
        static string getFolder(string name)
        {
            if (name == "Documents") return FSNavigator.pathMyDocuments;
            if (name == "Pictures") return FSNavigator.pathMyPictures;
            if (name == "Music") return FSNavigator.pathMyMusic;
            if (name == "Videos") return FSNavigator.pathMyVideos;
            if (name == "Downloads") return FSNavigator.pathMyDownloads;
            return FSNavigator.pathPersonalFolders;
        }

        void mainWindow_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(Utils.errorMsg, "", MessageBoxButton.OK, MessageBoxImage.Error);
            VersionCheck.SendReport(e.Exception.ToString());
            e.Handled = true;
            Shutdown();
        }

        /// <summary>
        /// Only one copy runs the setup at a time; another one says so and ends.
        /// </summary>
        public void checkMutex()
        {
            bool created;
            mutex = new Mutex(true, "WPFExplorer.Setup", out created);
            if (!created)
            {
                MessageBox.Show("The program is already running.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                Environment.Exit(0);
            }
        }
    }
}
