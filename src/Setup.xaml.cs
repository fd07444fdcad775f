/*
 * Drives the setup window through three panels, the agreement, the install options and the
 * finished screen, each revealed by a storyboard. Accepting fades out the agreement. Then check
 * queries an update server on a background thread and enables the option buttons only when the
 * reply is exactly OK or the request fails; any other reply offers an update and closes the
 * window. The install, uninstall and run-without-install buttons share one click handler that
 * tells them apart by sender. The finished screen's OK button closes the window, then pins to the
 * taskbar, creates folder shortcuts and starts the installed program as the check boxes request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.Shell;

namespace WPFExplorer
{
    /// <summary>
    /// Logique d'interaction pour Setup.xaml
    /// </summary>
    public partial class Setup : Window
    {
        /// <summary>
        /// Both fields are filled in the constructor and used only to build the update query in
        /// check.
        /// </summary>
        bool isTouchSupported = false;
        String pcinfos = null;
        public Setup()
        {
            InitializeComponent();

            // Registered first, so any later failure during setup is reported and ends the
            // process.
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);

            // If the file check fails, the constructor stops here: the panels keep their XAML
            // state and no text is loaded.
            if (SetupUtils.checkFiles() == false)
                return;

            (Application.Current as App).checkMutex();

            // Only the agreement panel shows at start; the other panels appear through the
            // storyboard handlers below.
            spAgreement.Visibility = Visibility.Visible;
            spSetupOptions.Visibility = Visibility.Collapsed;
            spInstallFinished.Visibility = Visibility.Collapsed;
            Storyboard sb = spTitle.Resources["sbTitle"] as Storyboard;
            sb.Begin();

            Storyboard sb2 = spAgreement.Resources["sbAgreement"] as Storyboard;
            sb2.Begin();

            checkPinToTaskbarSupport();

            isTouchSupported = SetupUtils.supportsTouch();

            pcinfos = SetupUtils.getPCInfos();

            tbWelcome.Text = UI.getText("SETUPWELCOME");
            tbMustAccept.Text = UI.getText("SETUPWELCOMELINE1");
            tbMustAccept2.Text = UI.getText("SETUPWELCOMELINE2");
            btnAgree.Content = UI.getText("SETUPIAGREE");
            btnExit.Content = UI.getText("SETUPEXIT");
            btnOK.Content = UI.getText("OK");
            btnInstall.Content = UI.getText("SETUPINSTALL");
            btnUninstall.Content = UI.getText("SETUPUNINSTALL");
            btnNoInstall.Content = UI.getText("SETUPUSEWITHOUTINSTALL");
            tbInstallDesc.Text = null;

            TextBlock b = new TextBlock();
            b.Text = UI.getText("SETUPRECOMMENDED");
            b.FontWeight = FontWeights.Bold;
            tbInstallDesc.Inlines.Add(b);
            tbInstallDesc.Inlines.Add(new LineBreak());
            // Language files store line breaks as the literal text \r\n; Replace turns that into a
            // real line break.
            tbInstallDesc.Inlines.Add(UI.getText("SETUPINSTALLDESC").Replace("\\r\\n", "\r\n"));

            tbUninstallDesc.Text = UI.getText("SETUPUNINSTALLDESC");
            tbNoInstallDesc.Text = UI.getText("SETUPUSEWITHOUTINSTALLDESC");

            tbInstallResult.Text = UI.getText("SETUPINSTALLSUCCESSFUL");
            cbRun.Content = UI.getText("SETUPRUNNOW");


        }

        /// <summary>
        /// On an unsupported OS it hides and clears cbPinToTaskbar. Otherwise it enables and checks
        /// both pin options only if a pin verb text exists for the UI culture, and reports when
        /// none does. When neither happens, or an exception is thrown, the options keep their XAML
        /// state.
        /// </summary>
        private void checkPinToTaskbarSupport()
        {
            try
            {
                if (TaskbarHelper.TaskbarPinning.isOSSupported() == false)
                {
                    cbPinToTaskbar.Visibility = Visibility.Hidden;
                    cbPinToTaskbar.IsChecked = false;
                    return;
                }

                

                string culture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                string testString = TaskbarHelper.TaskbarPinning.getPinUnpinString(culture, true);

                if (testString != null)
                {   
                    cbPinToTaskbar.IsEnabled = true;
                    cbPinToTaskbar.IsChecked = true;
                    cbPinToTaskbar.Content = UI.getText("SETUPPINTASKBAR");

                    cbPinCommonFoldersToTaskbar.IsEnabled = true;
                    cbPinCommonFoldersToTaskbar.IsChecked = true;
                    // The count of 5 matches the five folder shortcuts created in btnOK_Click.
                    cbPinCommonFoldersToTaskbar.Content = UI.getText("SETUPPINTASKBARITEMS").Replace("%nbitems%", 5.ToString());
                }
                else
                {
                    TaskbarHelper.TaskbarPinning.SendReport(0);
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Shows the message, sends a report and kills the process, so setup stops after any
        /// unhandled exception on the UI thread.
        /// </summary>
        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("Unhandled Exception :\r\n\r\n" + e.Exception.Message);
            VersionCheck.SendReport("Setup\r\n" + e.Exception.ToString());
            Process.GetCurrentProcess().Kill();
        }


        /// <summary>
        /// Disables all three option buttons until the server answers, so no choice can be made
        /// before the update check.
        /// </summary>
        private void check()
        {
            btnInstall.IsEnabled = false;
            btnUninstall.IsEnabled = false;
            btnNoInstall.IsEnabled = false;

            gdSetupOptions.Visibility = Visibility.Hidden;
            tbInstallOptionsMsg.Text = UI.getText("SETUPCHECKINGUPDATES").Replace("\\r\\n", "\r\n");
            ThreadStart threadStart = new ThreadStart(delegate()
                {
                    string result = null;
                    // The first three version parts go into the query and, when an update is
                    // offered, into the download page link.
                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                    try
                    {

                        string culture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                        // Only pcinfos is escaped; the other values are culture names, version
                        // numbers and a boolean.
                        string url = "http://www.app-vendor.example/updates/?product=immersive_explorer&version=" + version.Major + "." + version.Minor + "." + version.Build + "&osversion=" + Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor + "&culture=" + culture + "&uiculture=" + System.Threading.Thread.CurrentThread.CurrentUICulture.Name + "&touch=" + isTouchSupported + "&computer=" + Uri.EscapeDataString(pcinfos);
                        System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                        // A five-second timeout sends a slow server into the catch instead of
                        // holding the options screen.
                        req.Timeout = 5000;
                        System.Net.WebResponse resp = req.GetResponse();
                        System.IO.StreamReader stream = new System.IO.StreamReader(resp.GetResponseStream());
                        result = stream.ReadToEnd().Trim();
                        stream.Close();
                        resp.Close();
                    }
                    catch (Exception e)
                    {
                        // Any request failure counts as OK, so setup still proceeds offline.
                        result = "OK";
                        if (VersionCheck.expiresOn < DateTime.Now)
                        {
                            result = "OK";
                        }
                    }
                    // Only the exact reply OK continues setup; any other text is treated as an
                    // update notice.
                    if (result == "OK")
                    {
                        // Controls belong to the UI thread, so the results are applied through
                        // Dispatcher.Invoke.
                        this.Dispatcher.Invoke(new Action(delegate()
                            {
                                btnInstall.IsEnabled = true;
                                // Uninstall is offered only when an existing install is detected.
                                btnUninstall.IsEnabled = SetupUtils.IsInstalled();
                                btnNoInstall.IsEnabled = true;

                                gdSetupOptions.Visibility = Visibility.Visible;
                                tbInstallOptionsMsg.Text = UI.getText("SETUPCHOICEMESSAGE");
                            }));


                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(delegate()
                            {
                                
                                // Either answer closes setup; Yes first opens the download page
                                // for the running version.
                                if (MessageBox.Show(this, VersionCheck.updateText, "Update available", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    string url = "http://www.product-site.example/?src=v" + version.Major + "." + version.Minor + "." + version.Build;
                                    Utils.OpenWebBrowser(url);
                                    Close();
                                }
                                else
                                {
                                    Close();
                                }
                            }));
                       

                    }
                });
            Thread thread = new Thread(threadStart);
            // A background thread does not keep the process alive if the window closes during the
            // check.
            thread.IsBackground = true;
            thread.Start();


           

        }
       

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string url = "http://www.product-site.example/license/?src=setup&version=" + version.Major + "." + version.Minor + "." + version.Build;
            Utils.OpenWebBrowser(url);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disabling the button stops a second click from adding another Completed handler and
        /// starting the fade again.
        /// </summary>
        private void btnAgree_Click(object sender, RoutedEventArgs e)
        {
            btnAgree.IsEnabled = false;
            Storyboard sb = spAgreement.Resources["sbAgreementOut"] as Storyboard;
            sb.Completed += new EventHandler(sbAgreementOut_Completed);
            sb.Begin();
        }

        /// <summary>
        /// Runs once the agreement fade-out ends, so the options panel and the update check start
        /// only then.
        /// </summary>
        void sbAgreementOut_Completed(object sender, EventArgs e)
        {
            spAgreement.Visibility = Visibility.Collapsed;
            spSetupOptions.Visibility = Visibility.Visible;
            Storyboard sb = spSetupOptions.Resources["sbSetupOptions"] as Storyboard;
            sb.Begin();
            check();
        }

        /// <summary>
        /// Shared by the install, uninstall and run-without-install buttons, with sender choosing
        /// the path. Errors from checkProcesses are ignored and setup goes on.
        /// </summary>
        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetupUtils.checkProcesses();
            }
            catch (Exception)
            {
            }

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // Records the running version as Major.Minor.Build, e.g. 2.1.0, for every choice; in
            // this method only the run-without-install path saves it.
            WPFExplorer.MainWindow.settingsStorage.entries["Version"] = version.Major + "." + version.Minor + "." + version.Build;


            // Saves InstallMode=RunDirectly, closes setup and starts this same executable again
            // without the shell, so it runs in place.
            if (sender == btnNoInstall)
            {
                spSetupOptions.Visibility = Visibility.Collapsed;
                WPFExplorer.MainWindow.settingsStorage.entries["InstallMode"] = "RunDirectly";
                WPFExplorer.MainWindow.settingsStorage.Save();
                Close();
                string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                ProcessStartInfo pi = new ProcessStartInfo(path);
                pi.UseShellExecute = false;
                Process.Start(pi);
                return;
            }
            // No second choice while the options fade out, so the chosen step runs once.
            gdSetupOptions.IsEnabled = false;
            Storyboard sb = spSetupOptions.Resources["sbSetupOptionsOut"] as Storyboard;
            // The handler captures sender, so the chosen action is still known when the fade-out
            // ends.
            sb.Completed += new EventHandler(delegate(object s, EventArgs ea)
            {
                spSetupOptions.Visibility = Visibility.Collapsed;
                if (sender == btnInstall)
                {
                    SetupUtils.Install();
                }
                else if (sender == btnUninstall)
                {
                    SetupUtils.Uninstall();
                    // After an uninstall, the run and pin options are hidden and cleared, so
                    // btnOK_Click then only closes the window.
                    cbRun.Visibility = Visibility.Collapsed;
                    cbRun.IsChecked = false;

                    cbPinToTaskbar.Visibility = Visibility.Collapsed;
                    cbPinToTaskbar.IsChecked = false;

                    cbPinCommonFoldersToTaskbar.Visibility = Visibility.Collapsed;
                    cbPinCommonFoldersToTaskbar.IsChecked = false;

                    tbInstallResult.Text = UI.getText("SETUPUNINSTALLSUCCESSFUL");

                }
                spInstallFinished.Visibility = Visibility.Visible;
                Storyboard sb2 = spInstallFinished.Resources["sbInstallFinished"] as Storyboard;
                sb2.Begin();
            });
            sb.Begin();
        }

        /// <summary>
        /// Close returns and the rest of the method still runs. Each action follows its check box,
        /// and an indeterminate (null) box counts as unchecked.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();

            

            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Both the installed executable and icons.dll are taken from this folder in local
            // application data.
            string localAppDataPath = localAppData + "\\app-vendor.example";

            if(cbPinToTaskbar.IsChecked == true)
            {
                TaskbarHelper.TaskbarPinning.pinToTaskbar(SetupUtils.StartShortcut);
            }

            if (cbPinCommonFoldersToTaskbar.IsChecked == true)
            {
                // One try covers all five shortcuts, so the first failure skips the rest and is
                // reported.
                try
                {
                    
                    string iconsPath = localAppDataPath + "\\icons.dll";

                    // Each icon is given as the DLL path plus a comma suffix, which picks a
                    // different icon for each folder.
                    SetupUtils.createShortcuts("Documents", iconsPath + ",-102");
                    SetupUtils.createShortcuts("Pictures", iconsPath + ",-103");
                    SetupUtils.createShortcuts("Music", iconsPath + ",-104");
                    SetupUtils.createShortcuts("Videos", iconsPath + ",-105");
                    SetupUtils.createShortcuts("Downloads", iconsPath + ",-106");
            }
                catch (Exception ex)
                {
                    VersionCheck.SendReport("Setup/shortcuts\r\n" + ex.ToString());
                }
            }

            if (cbRun.IsChecked == true)
            {
                try
                {
                    // Starts the installed copy from local application data, not this setup
                    // executable; a failure is shown as a warning.
                    ProcessStartInfo pi = new ProcessStartInfo(localAppDataPath + "\\ImmersiveExplorer.exe");
                    pi.UseShellExecute = false;
                    Process.Start(pi);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }
}
