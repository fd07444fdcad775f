/*
 * Panel offering to open a file, plus Open With for files that are not executables. It reports the
 * choice through its Open, OpenWith and Close events.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFExplorer.Dialogs
{
    /// <summary>
    /// Interaction logic for LaunchDialog.xaml
    /// </summary>
    public partial class LaunchDialog : UserControl
    {
        public LaunchDialog(bool isExe)
        {
            InitializeComponent();
            btnClose.Content = UI.getText("CLOSE");
            btnOpen.Content = UI.getText("OPEN");

            if (isExe)
            {
                btnOpenWith.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnOpenWith.Content = UI.getText("OPENWITH");
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event Action Close;

        public event Action Open;

        public event Action OpenWith;

        /// <summary>
        /// Handles both buttons: btnOpen raises Open and any other sender raises OpenWith. Close
        /// follows either way.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btnOpen) Open();
            else OpenWith();
            Close();
        }
    }
}
