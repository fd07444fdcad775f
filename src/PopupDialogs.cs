/*
 * Builds two small popups on a MetroPopup and fills them with controls for the main window. The
 * opacity popup offers four radio buttons whose Tag values 1 to 4 select fixed opacity pairs. A
 * shared static handler writes the chosen pair into the window, reapplies the colors and saves
 * both values through the settings storage. The location popup prefills a text box with the
 * current path and navigates there when the typed folder exists. Both popups add their controls to
 * the popup's stack panel before calling show.
 */
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;

namespace WPFExplorer
{
    class PopupDialogs
    {
        /// <summary>
        /// Window used by the static Checked handler, which has no other way to reach it.
        /// OpenChangeOpacityPopup sets it, so that method must run before any opacity radio button
        /// raises Checked.
        /// </summary>
        static MainWindow w = null;
        public static void OpenChangeOpacityPopup(MainWindow w)
        {
            // Stored before the radio buttons are created, because checking one of them below
            // already fires rbOpacity_Checked, which reads this field.
            PopupDialogs.w = w;
            MetroPopup popup = new MetroPopup(w);
            popup.sp.Width = 300;

            TextBlock tb = new TextBlock();
            tb.Text = UI.getText("SETOPACITY");
            tb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4617B5"));
            tb.FontSize = 24;
            tb.FontFamily = new System.Windows.Media.FontFamily("Segoe UI Semilight");
            tb.Margin = new Thickness(10);
            Button btnClose = new Button();
            btnClose.Style = Application.Current.FindResource("metrogray") as Style;
            btnClose.Content = UI.getText("CLOSE");
            btnClose.Width = 100;
            btnClose.Height = 40;
            btnClose.Margin = new Thickness(10);
            btnClose.HorizontalAlignment = HorizontalAlignment.Right;

            // Each Tag holds the level that rbOpacity_Checked switches on. The shared GroupName
            // "opacity" keeps only one of the four checked.
            RadioButton rbOpacityLow = new RadioButton();
            rbOpacityLow.GroupName = "opacity";
            rbOpacityLow.Content = UI.getText("LOW");
            rbOpacityLow.Margin = new Thickness(20,10,10,10);
            rbOpacityLow.Checked+=rbOpacity_Checked;
            rbOpacityLow.Tag = 1;
            RadioButton rbOpacityMedium = new RadioButton();
            rbOpacityMedium.GroupName = "opacity";
            rbOpacityMedium.Content = UI.getText("MEDIUM");
            rbOpacityMedium.Margin = new Thickness(20,10,10,10);
            rbOpacityMedium.Checked += rbOpacity_Checked;
            rbOpacityMedium.Tag = 2;
            RadioButton rbOpacityHigh = new RadioButton();
            rbOpacityHigh.GroupName = "opacity";
            rbOpacityHigh.Content = UI.getText("HIGH");
            rbOpacityHigh.Margin = new Thickness(20, 10, 10, 10);
            rbOpacityHigh.Checked += rbOpacity_Checked;
            rbOpacityHigh.Tag = 3;
            RadioButton rbOpacityVeryHigh = new RadioButton();
            rbOpacityVeryHigh.GroupName = "opacity";
            rbOpacityVeryHigh.Content = UI.getText("VERYHIGH");
            rbOpacityVeryHigh.Margin = new Thickness(20, 10, 10, 10);
            rbOpacityVeryHigh.Checked += rbOpacity_Checked;
            rbOpacityVeryHigh.Tag = 4;

            // Preselects the button whose level produces the current MiddleOpacity: 30, 50, 90 or
            // 110 for levels 1 to 4. Any other value leaves all four unchecked. The handlers are
            // already attached, so this check fires rbOpacity_Checked, which writes the same pair
            // again, reapplies the colors and saves once when the popup opens.
            if (w.MiddleOpacity == 30)
                rbOpacityLow.IsChecked= true;
            else if (w.MiddleOpacity == 50)
                rbOpacityMedium.IsChecked = true;
            else if (w.MiddleOpacity == 90)
                rbOpacityHigh.IsChecked= true;
            else if (w.MiddleOpacity == 110)
                rbOpacityVeryHigh.IsChecked = true;

            btnClose.Click += (sender, e) =>
            {
                popup.close();
            };

            popup.sp.Margin = new Thickness(5);

            popup.sp.Children.Add(tb);
            popup.sp.Children.Add(rbOpacityLow);
            popup.sp.Children.Add(rbOpacityMedium);
            popup.sp.Children.Add(rbOpacityHigh);
            popup.sp.Children.Add(rbOpacityVeryHigh);
            popup.sp.Children.Add(btnClose);
            popup.show(w.btnPersonalize,false);

        }

        /// <summary>
        /// Maps the checked button's Tag to a pair of opacities, top/bottom first. Tag 1 gives 50
        /// and 30, 2 gives 90 and 50, 3 gives 130 and 90, and 4 gives 150 and 110. A Tag outside 1
        /// to 4 changes nothing but still reapplies and saves the current values. The int cast
        /// needs the Tag to be a boxed int, as set when the buttons are built.
        /// </summary>
        static void rbOpacity_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if ((int)rb.Tag == 1)
            {
                w.TopBottomOpacity = 50;
                w.MiddleOpacity = 30;
            }
            else if ((int)rb.Tag == 2)
            {
                w.TopBottomOpacity = 90;
                w.MiddleOpacity = 50;
            }
            else if ((int)rb.Tag == 3)
            {
                w.TopBottomOpacity = 130;
                w.MiddleOpacity = 90;
            }
            else if ((int)rb.Tag == 4)
            {
                w.TopBottomOpacity = 150;
                w.MiddleOpacity = 110;
            }
            // Colors are reapplied from the new values first, so the window shows the change
            // before the settings are written.
            w.ApplyColors();


            // Both values are stored as decimal strings, for example "90" and "50" for level 2,
            // and saved on every change.
            MainWindow.settingsStorage.entries["TopBottomOpacity"] = w.TopBottomOpacity.ToString();
            MainWindow.settingsStorage.entries["MiddleOpacity"] = w.MiddleOpacity.ToString();
            MainWindow.settingsStorage.Save();

        }

        /// <summary>
        /// Prefills a path box and, on Open, navigates the window's file-system navigator to the
        /// folder typed there.
        /// </summary>
        public static void ShowEditLocation(MainWindow w)
        {
            MetroPopup popup = new MetroPopup(w);

            TextBlock tb = new TextBlock();
            tb.Text = UI.getText("LOCATION");
            tb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4617B5"));
            tb.FontSize = 24;
            tb.FontFamily = new System.Windows.Media.FontFamily("Segoe UI Semilight");
            tb.Margin = new Thickness(10);
            Button btnEditLocationOpen=new Button();
            btnEditLocationOpen.Style=Application.Current.FindResource("metrogray") as Style;
            btnEditLocationOpen.Content = UI.getText("OPEN");
            btnEditLocationOpen.Width = 100;
            btnEditLocationOpen.Height = 40;
            btnEditLocationOpen.Margin = new Thickness(10);
            btnEditLocationOpen.HorizontalAlignment = HorizontalAlignment.Right;

            TextBox tbLocation = new TextBox();
            tbLocation.Style = Application.Current.Resources["textboxLight"] as Style;

            tbLocation.Width = 350;
            tbLocation.Background = new SolidColorBrush(Colors.White);

            Border brd = new Border();
            brd.BorderBrush = new SolidColorBrush(Colors.Black);
            brd.Margin = new Thickness(10);
            brd.BorderThickness = new Thickness(1);
            brd.Child = tbLocation;

            popup.sp.Margin=new Thickness(5);

            popup.sp.Children.Add(tb);
            popup.sp.Children.Add(brd);
            
            popup.sp.Children.Add(btnEditLocationOpen);

            // The box starts empty when the current location is My Computer. The caret is then
            // placed after any prefilled text.
            if(w.fs.CurrentPath!=FSNavigator.MyComputer)
                tbLocation.Text=w.fs.CurrentPath;
            tbLocation.Select(tbLocation.Text.Length,0);

            popup.focusDefault += () =>
                {
                    tbLocation.Focus();
                };

            btnEditLocationOpen.Click+=(sender,e)=>
                {
                    string path = tbLocation.Text;

                    // A path that is not an existing directory is ignored and the popup stays
                    // open, so the user can correct the text.
                    if (Directory.Exists(path))
                    {

                        // The typed path is passed through the shell to get its file-system form
                        // before navigating. The shell object is disposed right after that use.
                        ShellObject so = ShellObject.FromParsingName(path);
                        path = so.GetDisplayName(DisplayNameType.FileSystemPath);
                        so.Dispose();

                        w.fs.NavigateTo(path);

                        popup.close();
                    }
                };

            popup.show(w.tbPathParent,true);
        }
    }
}
