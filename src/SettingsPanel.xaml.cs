/*
 * Code-behind for a settings panel whose list switches among the language, personalization and
 * default-program pages. The constructor fills every label through UI.getText and lists the
 * installed languages. When no list is cached, it starts a background download of the available
 * languages. It also loads each control's state from MainWindow.settingsStorage, falling back to
 * defaults. Cancel only raises Close. OK downloads a chosen language that is not installed, writes
 * every control back into the storage, saves, asks the main window to load its settings and then
 * raises Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;


namespace WPFExplorer
{
    public partial class SettingsPanel : UserControl
    {
        /// <summary>
        /// Raised by both Cancel and OK after their work is done.
        /// </summary>
        public event Action Close;
        public SettingsPanel()
        {
            InitializeComponent();

            lbSettings.Items.Add(UI.getText("LANGUAGE"));
            lbSettings.Items.Add(UI.getText("PERSONALIZATION"));
            lbSettings.Items.Add(UI.getText("DEFAULTPROGRAMS"));

            // A fixed literal, unlike the other texts, which are looked up through UI.getText.
            tbrestartrequired.Text = "* 需要重新启动才能生效";
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            tbVersion.Text = "Version " + ver.Major + "." + ver.Minor + "." + ver.Build;
            tbBackgroundWallpaper.Text = UI.getText("BACKGROUNDWALLPAPER");
            cbWallpaper.Content = UI.getText("DISPLAYWALLPAPER");
            cbWallpaperAnimate.Content = UI.getText("ANIMATEWALLPAPER");
            tbDefaultPrograms.Text = UI.getText("DEFAULTPROGRAMS");
            tbPerformance.Text= UI.getText("PERFORMANCE");
            tbPersonalizeColor.Text = UI.getText("BACKGROUNDCOLOR");
            rbColorAuto.Content = UI.getText("BACKGROUNDCOLORAUTO");
            rbColorBlack.Content = UI.getText("BACKGROUNDCOLORBLACK");
            rbColorWhite.Content = UI.getText("BACKGROUNDCOLORWHITE");
            btnRunOptimizer.Content = UI.getText("RUNOPTIMIZER");


            rbVideosViewer.Content = rbPicturesViewer.Content = UI.getText("OPENBUILTINVIEWER");
            rbAudioViewer.Content = UI.getText("OPENBUILTINPLAYER");
            rbAudioExternal.Content = rbPicturesExternal.Content = rbVideosExternal.Content = UI.getText("OPENEXTERNALAPP");
            rbCustomWallpaper.Content = UI.getText("USECUSTOMWALLPAPER");
            tbCustomWallpaperHelp.Text = UI.getText("CUSTOMWALLPAPERHELP");
            rbDesktopWallpaper.Content = UI.getText("USEDESKTOPWALLPAPER");
            rbBingPicture.Content = UI.getText("USEBINGWALLPAPER");
            tbAudio.Text = UI.getText("AUDIO");
            tbPictures.Text = UI.getText("PICTURES");
            tbVideos.Text = UI.getText("VIDEOS");
            tbPerformanceAdviceTool.Text = UI.getText("PERFORMANCEADVICETOOL");
            tbPerformanceAdviceDisable.Text = UI.getText("PERFORMANCEADVICEDISABLE");
            cbDisplaySubfolderCount.Content = UI.getText("DISPLAYSUBFOLDERSCOUNT");


            lbSettings.SelectedIndex = 0;
            MainWindow.instance.btnSettings.Visibility = System.Windows.Visibility.Hidden;//Settings already up, can't re-open it.
            tbTitle.Text = UI.getText("SETTINGS");
            lbName.Text = UI.getText("LANGUAGE") + " *";
            btnClose.Content = UI.getText("CANCEL");
            btnOK.Content = UI.getText("OK");
            // The translator credit shows only when TRANSLATORNAME is non-blank after trimming.
            // Otherwise both credit lines are hidden.
            if (UI.getText("TRANSLATORNAME").Trim() != "")
            {
                tbTranslatedBy.Text = "Translated by " + UI.getText("TRANSLATORNAME");
                tbTranslatorWebsite.Text = UI.getText("TRANSLATORWEBSITE");
            }
            else
            {
                tbTranslatedBy.Visibility=Visibility.Hidden;
                tbTranslatorWebsite.Visibility = Visibility.Hidden;
            }
            // Installed languages are listed first, and the code "en" is labelled English here.
            // The selected entry comes from the stored Language setting when that key exists. With
            // no such key it is the language file that UI loaded.
            foreach (LanguageListBoxItem l in UI.listInstalledLanguages())
            {
                if (l.Code == "en")
                    l.FullName = "English";
                lbLanguages.Items.Add(l);
                if (MainWindow.settingsStorage.entries.Keys.Contains("Language"))
                {
                    if (MainWindow.settingsStorage.entries["Language"] == l.Code)
                        lbLanguages.SelectedItem = l;
                }
                else
                {
                    //No settings file yet.
                    if (UI.loadedLanguageFile == l.Code)
                        lbLanguages.SelectedItem = l;
                }
            }
            // Merges the cached list of available languages, if one exists.
            updateList();

            // With no cached list, the list is fetched on a separate thread so the panel opens
            // without waiting. Each result is marshalled back through Dispatcher.Invoke because
            // WPF controls can only be touched on their own thread. On failure the status asks the
            // user to connect. On success the list is merged and the status cleared.
            if (LanguageUtils.languageList == null)
            {
                status.Text = UI.getText("DOWNLOADINGLIST");
                Thread t = new Thread(() =>
                    {
                        if (!LanguageUtils.getLanguageList())
                        {
                            Dispatcher.Invoke((Action)delegate
                            {
                                status.Text = UI.getText("CONNECTDOWNLOADLANGUAGES");
                            });
                        }
                        else
                        {
                            Dispatcher.Invoke((Action)delegate
                            {
                                updateList();
                                status.Text = "";
                            });
                        }

                    });
                t.Start();
            }

            // Missing keys fall back to these defaults: wallpaper off, animation on, built-in
            // viewers on, Custom wallpaper and Auto color. A stored wallpaper type other than
            // Desktop or Bing selects Custom, and a color other than White or Black selects Auto.
            cbWallpaper.IsChecked = MainWindow.settingsStorage.GetValueOrDefaultAsBool("DisplayWallpaper", false);
            cbWallpaperAnimate.IsChecked = MainWindow.settingsStorage.GetValueOrDefaultAsBool("AnimateWallpaper", true);
            rbAudioViewer.IsChecked = MainWindow.settingsStorage.GetValueOrDefaultAsBool("UseNativeViewerAudio", true);
            rbPicturesViewer.IsChecked = MainWindow.settingsStorage.GetValueOrDefaultAsBool("UseNativeViewerPictures", true);
            rbVideosViewer.IsChecked = MainWindow.settingsStorage.GetValueOrDefaultAsBool("UseNativeViewerVideos", true);
            String type = MainWindow.settingsStorage.GetValueOrDefault("WallpaperType", "Custom");
            if (type == "Desktop")
                rbDesktopWallpaper.IsChecked = true;
            else if (type == "Bing")
                rbBingPicture.IsChecked = true;
            else
                rbCustomWallpaper.IsChecked = true;

            String type2 = MainWindow.settingsStorage.GetValueOrDefault("BackgroundColor", "Auto");
            if (type2 == "White")
                rbColorWhite.IsChecked = true;
            else if (type2 == "Black")
                rbColorBlack.IsChecked = true;
            else
                rbColorAuto.IsChecked = true;

            // Called directly because a false value raises no Checked event, so the enabled state
            // of the wallpaper source buttons would not be updated otherwise.
            cbWallpaper_Checked(null,null);
        }

        /// <summary>
        /// Merges LanguageUtils.languageList into the list box, after sorting that shared list in
        /// place. An entry whose Code is already listed only updates that item's FullName, and any
        /// other entry is appended. For example, with en and fr installed and a list of de and fr,
        /// fr takes the list's name and de is added at the end. If a code appears twice in the box,
        /// both items are updated.
        /// </summary>
        private void updateList()
        {
            
            if (LanguageUtils.languageList != null)
            {
                LanguageUtils.languageList.Sort();
                foreach (LanguageListBoxItem llbi in LanguageUtils.languageList)
                {
                    bool found = false;
                    foreach (LanguageListBoxItem l in lbLanguages.Items)
                    {
                        if (l.Code == llbi.Code)
                        {
                            l.FullName = llbi.FullName;
                            found = true;
                        }
                    }
                    if (!found)
                        lbLanguages.Items.Add(llbi);
                }
            }
        }
        /// <summary>
        /// Does nothing; the panel sets no default focus.
        /// </summary>
        public void focusDefault()
        {
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close.Invoke();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            LanguageListBoxItem item=lbLanguages.SelectedItem as LanguageListBoxItem;
            if (item != null)
            {
                // A language that is not installed is downloaded by its code plus ".lang" before
                // that code is stored as the new Language.
                if (!item.Installed)
                {
                    LanguageUtils.downloadLanguage(item.Code + ".lang", MainWindow.instance);
                }
                    
                MainWindow.settingsStorage.entries["Language"] = item.Code;
            }

            //Desktop personalization
            MainWindow.settingsStorage.entries["DisplayWallpaper"] = cbWallpaper.IsChecked.Value ? "true" : "false";
            // Radio choices are read in a fixed priority: Bing, then Desktop, else Custom. For the
            // color the order is Auto, then White, else Black. Booleans are stored as the strings
            // "true" and "false", which GetValueOrDefaultAsBool reads back.
            MainWindow.settingsStorage.entries["WallpaperType"] = rbBingPicture.IsChecked.Value ? "Bing" : (rbDesktopWallpaper.IsChecked.Value ? "Desktop" : "Custom");
            MainWindow.settingsStorage.entries["AnimateWallpaper"] = cbWallpaperAnimate.IsChecked.Value ? "true" : "false";
            MainWindow.settingsStorage.entries["UseNativeViewerAudio"] = rbAudioViewer.IsChecked.Value ? "true" : "false";
            MainWindow.settingsStorage.entries["UseNativeViewerPictures"] = rbPicturesViewer.IsChecked.Value ? "true" : "false";
            MainWindow.settingsStorage.entries["UseNativeViewerVideos"] = rbVideosViewer.IsChecked.Value ? "true" : "false";
            MainWindow.settingsStorage.entries["BackgroundColor"] = rbColorAuto.IsChecked.Value ? "Auto" : (rbColorWhite.IsChecked.Value ? "White" : "Black");


            // Saving comes before LoadSettings, so the window's reload runs after the new values
            // are stored. Close is raised last.
            MainWindow.settingsStorage.Save();
            MainWindow.instance.LoadSettings();

            Close.Invoke();
            
        }

        /// <summary>
        /// Hides all five pages and then shows the page for the selected index, 0 to 2. Any other
        /// index, including -1 when nothing is selected, leaves every page hidden.
        /// </summary>
        private void lbSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            pnlLanguage.Visibility = Visibility.Hidden;
            pnlGeneral.Visibility = Visibility.Hidden;
            pnlAbout.Visibility = Visibility.Hidden;
            pnlDefaultPrograms.Visibility = Visibility.Hidden;
            pnlPerformance.Visibility = Visibility.Hidden;
            if (lbSettings.SelectedIndex == 0)
                pnlLanguage.Visibility = Visibility.Visible;
            else if(lbSettings.SelectedIndex == 1)
                pnlGeneral.Visibility = Visibility.Visible;
            else if(lbSettings.SelectedIndex == 2)
                pnlDefaultPrograms.Visibility = Visibility.Visible;

            pnlButtons.Visibility = Visibility.Hidden;
            pnlButtons.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the about page in the browser, with the Major.Minor.Build version appended as a
        /// query value.
        /// </summary>
        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            //URL for about
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            string URL="http://www.app-homepage.example/?src=about&version="+ver.Major+"."+ver.Minor+"."+ver.Build;
            Utils.OpenWebBrowser(URL);
        }

        /// <summary>
        /// Copies the shown address text to the clipboard and confirms this in a message box that
        /// repeats the text.
        /// </summary>
        private void hpEmailCopy_Click(object sender, RoutedEventArgs e)
        {
            string text=tbEmail.Text;
            Utils.copyToClipboard(text);
            string mess=text+ " copied to the clipboard.";
            System.Windows.MessageBox.Show(mess, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Starts the optimizer executable from the folder of the running assembly, without the
        /// shell. Any failure, such as a missing file, is shown in a message box with the exception
        /// text instead of propagating.
        /// </summary>
        private void btnRunOptimizer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string prpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(prpath + "\\Immersive Explorer Optimizer.exe");
                psi.UseShellExecute = false;
                System.Diagnostics.Process.Start(psi);
            }
            catch (Exception ee)
            {
                System.Windows.MessageBox.Show(ee.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Enables the three wallpaper source buttons only while Display wallpaper is checked. It
        /// ignores its arguments, which lets the constructor call it with null.
        /// </summary>
        private void cbWallpaper_Checked(object sender, RoutedEventArgs e)
        {
            if (cbWallpaper.IsChecked.Value)
            {
                rbBingPicture.IsEnabled = true;
                rbDesktopWallpaper.IsEnabled = true;
                rbCustomWallpaper.IsEnabled = true;
            }
            else
            {
                rbBingPicture.IsEnabled = false;
                rbDesktopWallpaper.IsEnabled = false;
                rbCustomWallpaper.IsEnabled = false;
            }
        }
    }
}
