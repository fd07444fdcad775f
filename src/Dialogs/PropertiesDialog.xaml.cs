/*
 * Panel for a folder: its button opens the native Properties sheet, and its Close event dismisses
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Interop;

namespace WPFExplorer.Dialogs
{
    /// <summary>
    /// Interaction logic for PropertiesDialog.xaml
    /// </summary>
    public partial class PropertiesDialog : UserControl
    {
        public PropertiesDialog()
        {
            InitializeComponent();
            
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event Action Close;

        /// <summary>
        /// DataContext must be an FSFolder, since otherwise fsfolder is null and reading fullname
        /// throws.
        /// </summary>
        private void btnOpenProperties_Click(object sender, RoutedEventArgs e)
        {
            FSFolder fsfolder = DataContext as FSFolder;
            NativePropertiesDialog.Open(fsfolder.fullname);
        }
    }
}
