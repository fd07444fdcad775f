/*
 * Installs the app into a fixed folder under the user's LocalApplicationData, removes it again,
 * and checks the conditions for running: conflicting processes and the files that must sit beside
 * the executable. RequiredFiles is the shared list that checkFiles tests, Install copies and
 * Uninstall deletes. Install also writes a Start menu shortcut tagged with an application ID.
 * createShortcuts adds per-folder taskbar shortcuts whose names Uninstall mirrors when unpinning.
 * Several checks end the current process outright after a message box instead of returning.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace WPFExplorer
{
    class SetupUtils
    {

        /// <summary>
        /// Concatenates the trimmed manufacturer, model and system type of every
        /// Win32_ComputerSystem object from WMI, with no separator between objects. Any failure,
        /// such as a missing property, returns what was built up to that point, which may be empty.
        /// </summary>
        public static String getPCInfos()
        {
            String s = "";
            try
            {
                using (System.Management.ManagementObjectSearcher Search = new System.Management.ManagementObjectSearcher("select * from Win32_ComputerSystem"))
                {
                    foreach (System.Management.ManagementObject info in Search.Get())
                    {
                        String manufact = ((String)info["manufacturer"]).Trim();
                        String model = ((String)info["model"]).Trim();
                        String systemtype = ((String)info["systemtype"]).Trim();
                        s = s + manufact + ", " + model + ", " + systemtype;
                    }
                }
            }
            catch (Exception) { }
            return s;
        }

        /// <summary>
        /// True as soon as one tablet device is enumerated; false when there are none or
        /// enumeration throws.
        /// </summary>
        public static bool supportsTouch()
        {
            try
            {
                foreach (System.Windows.Input.TabletDevice td in System.Windows.Input.Tablet.TabletDevices)
                {
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }



        /// <summary>
        /// Files expected beside the executable. The same names are copied on install and deleted
        /// on uninstall, and the settings file is among them.
        /// </summary>
        static String[] RequiredFiles = { "ImmersiveExplorer.exe", "Microsoft.WindowsAPICodePack.dll", "Microsoft.WindowsAPICodePack.Shell.dll", "NativeOp.dll", "TaskbarHelper.dll", "TagLibSharp.dll", "icons.dll", "en.lang",
                                            "ImrsvExBackground.exe", "ImmersiveExplorerSettings.conf", "Immersive Explorer optimizer.exe"};

        /// <summary>
        /// Looks only at processes whose main module is the installed copy in the app's
        /// LocalApplicationData folder; same-named processes elsewhere are left alone.
        /// </summary>
        public static void checkProcesses()
        {
            System.Diagnostics.Process[] pc = System.Diagnostics.Process.GetProcessesByName("ImmersiveExplorer");
            String AppFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            String appPath = AppFolder + @"\app-vendor.example\ImmersiveExplorer.exe";
            bool killed = false;
            foreach (System.Diagnostics.Process p in pc)
            {
                if (string.Equals(p.MainModule.FileName, appPath, StringComparison.OrdinalIgnoreCase))
                {
                    // The prompt is shown for the first matching instance only. After one OK,
                    // killed short-circuits it and later matches are killed without asking; Cancel
                    // ends this process instead.
                    if (killed || MessageBox.Show("Another instance of Immersive Explorer is already running.\r\nPress OK to close it.", "", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                    {
                        killed = true;
                        p.Kill();
                    }
                    else
                    {
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                }
            }

            // A running installed optimizer is not closed here; the user is told and this process
            // ends.
            pc = System.Diagnostics.Process.GetProcessesByName("Immersive Explorer Optimizer");
            appPath = AppFolder + @"\app-vendor.example\Immersive Explorer Optimizer.exe";
            foreach (System.Diagnostics.Process p in pc)
            {
                if (string.Equals(p.MainModule.FileName, appPath, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("Please close \"Immersive Explorer optimizer.exe\" and try again.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
        }


        /// <summary>
        /// Stops at the first missing file, showing its name and ending this process; returns true
        /// only if every file is present.
        /// </summary>
        public static bool checkFiles()
        {
            String appFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            foreach (String f in RequiredFiles)
            {
                if (!File.Exists(appFolder + @"\" + f))
                {
                    MessageBox.Show("Missing file : " + f, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                    return false;
                }
            }
            return true;
        }

        static string _startShortcut = null;
        /// <summary>
        /// Built once from the user's Start Menu folder, then cached.
        /// </summary>
        public static String StartShortcut
        {
            get
            {
                if (_startShortcut == null) _startShortcut = System.Environment.GetFolderPath(System.Environment.SpecialFolder.StartMenu) + @"\Immersive Explorer.lnk";
                return _startShortcut;
            }
        }


        /// <summary>
        /// Only the main executable is checked, not the rest of RequiredFiles.
        /// </summary>
        public static bool IsInstalled()
        {
            String AppFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            String appFile = AppFolder + @"\app-vendor.example\ImmersiveExplorer.exe";
            if (System.IO.File.Exists(appFile)) return true;
            else return false;
        }

        /// <summary>
        /// Copies through a 1 KB buffer after deleting any existing destination, then copies the
        /// source's UTC last-write time. The finally closes both streams even if the copy throws,
        /// and that exception still reaches the caller; only a failure to set the timestamp is
        /// ignored.
        /// </summary>
        static void FileCopy(String source, String dest)
        {
            FileStream sourceStream = File.Open(source, FileMode.Open, FileAccess.Read, FileShare.Read);
            FileStream destStream = null;
            try
            {
                byte[] buf = new byte[1024];
                if (File.Exists(dest)) File.Delete(dest);
                destStream = File.Create(dest);
                while (true)
                {
                    int l = sourceStream.Read(buf, 0, buf.Length);
                    if (l == 0) break;
                    destStream.Write(buf, 0, l);
                }
            }
            finally
            {
                sourceStream.Close();
                if (destStream != null) destStream.Close();
            }
            try
            {
                System.IO.File.SetLastWriteTimeUtc(dest, System.IO.File.GetLastWriteTimeUtc(source));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Order matters here. InstallMode is saved before the copy loop, whose list includes the
        /// settings file, and only afterwards is the settings file beside the running executable
        /// deleted. A failed copy throws out of Install and leaves earlier files in place.
        /// </summary>
        public static void Install()
        {
            String AppFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            String destFolder = AppFolder + @"\app-vendor.example";
            System.IO.Directory.CreateDirectory(destFolder);
            String appFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            MainWindow.settingsStorage.entries["InstallMode"] = "AppData";
            MainWindow.settingsStorage.Save();

            foreach (String f in RequiredFiles)
            {
                String source = appFolder + @"\" + f;
                String dest = destFolder + @"\" + f;
                FileCopy(source, dest);
            }

            TaskbarHelper.Shortcut.CreateShortcut(StartShortcut, destFolder + @"\ImmersiveExplorer.exe", null, null);
            try
            {
                // On a supported OS the shortcut gets the application ID. If the first write
                // reports failure, one retry follows after two seconds. Exceptions are sent as a
                // report instead of stopping the install.
                if (TaskbarHelper.TaskbarPinning.isOSSupported())
                {
                    bool written = TaskbarHelper.TaskbarIcon.WriteShortcutInfo(StartShortcut, "ImmersiveExplorer");
                    if (!written)
                    {
                        System.Threading.Thread.Sleep(2000);
                        if (TaskbarHelper.TaskbarIcon.WriteShortcutInfo(StartShortcut, "ImmersiveExplorer")) written = true;
                    }
                }
            }
            catch (Exception e)
            {
                VersionCheck.SendReport("Setup/shortcut " + e.Message + " \r\n" + e.ToString());
            }

            File.Delete(appFolder + @"\ImmersiveExplorerSettings.conf");
        }


        /// <summary>
        /// Undoes Install in steps. The Start menu shortcut is unpinned, ignoring unpin errors, and
        /// deleted. Then come the five folder shortcuts, then each required file. Directory.Delete
        /// without recursion fails if anything else is still in the folder; that error is ignored
        /// and the folder stays.
        /// </summary>
        public static void Uninstall()
        {
            String AppFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            String destFolder = AppFolder + @"\app-vendor.example";

            String shortcut = System.Environment.GetFolderPath(System.Environment.SpecialFolder.StartMenu) + @"\Immersive Explorer.lnk";
            if (File.Exists(shortcut))
            {
                try
                {
                    TaskbarHelper.TaskbarPinning.unpinFromTaskbar(shortcut);
                }
                catch (Exception) { }
                File.Delete(shortcut);
            }

            // Unlike the Start menu shortcut, exceptions from these calls are not caught and stop
            // Uninstall.
            unpinAndDeleteShortcut("Documents");
            unpinAndDeleteShortcut("Pictures");
            unpinAndDeleteShortcut("Music");
            unpinAndDeleteShortcut("Videos");
            unpinAndDeleteShortcut("Downloads");

            foreach (String f in RequiredFiles)
            {
                String file = destFolder + @"\" + f;
                if (File.Exists(file)) File.Delete(file);
            }
            try
            {
                System.IO.Directory.Delete(destFolder);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Creates an install-folder shortcut that runs the executable with /open:name and the
        /// given icon, gives it name as its application ID, and pins it. The file name pattern
        /// matches the one unpinAndDeleteShortcut removes.
        /// </summary>
        public static void createShortcuts(String name, String iconLocation)
        {
            String AppFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            String destFolder = AppFolder + @"\app-vendor.example";

            String shortcut = destFolder + @"\Immersive Explorer - " + name + ".lnk";
            TaskbarHelper.Shortcut.CreateShortcut(shortcut, destFolder + @"\ImmersiveExplorer.exe", "/open:" + name, iconLocation);
            TaskbarHelper.TaskbarIcon.WriteShortcutInfo(shortcut, name);

            TaskbarHelper.TaskbarPinning.pinToTaskbar(shortcut);
        }

        /// <summary>
        /// Does nothing when the shortcut file is absent.
        /// </summary>
        static void unpinAndDeleteShortcut(String name)
        {
            String AppFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            String destFolder = AppFolder + @"\app-vendor.example";

            String shortcut = destFolder + @"\Immersive Explorer - " + name + ".lnk";
            if (File.Exists(shortcut))
            {
                TaskbarHelper.TaskbarPinning.unpinFromTaskbar(shortcut);
                File.Delete(shortcut);
            }
        }
    }
}
