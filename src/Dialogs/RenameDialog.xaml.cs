/*
 * Renames the single item selected in the main window's file list. The constructor captures that
 * entry and preselects its name. validate runs on every edit and enables Rename only for a
 * non-empty, changed name without invalid filename characters. rename performs the shell rename,
 * refreshes the listing and raises Close whether or not the rename worked. Touch or stylus taps on
 * the name box start the on-screen keyboard and run the panel's storyboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;
using NativeOp;

namespace WPFExplorer.Dialogs
{
    /// <summary>
    /// Logique d'interaction pour RenameDialog.xaml
    /// </summary>
    public partial class RenameDialog : UserControl
    {
        /// <summary>
        /// Set only when exactly one item is selected, so with several or none, rename does
        /// nothing.
        /// </summary>
        private FileSystemEntry entry;

        public RenameDialog()
        {
            InitializeComponent();
            tbTitle.Text = UI.getText("RENAME");
            lbCurrentName.Text = UI.getText("CURRENTNAME");
            lbRenameAs.Text = UI.getText("RENAMEAS");
            btnClose.Content = UI.getText("CANCEL");
            btnRename.Content = UI.getText("RENAME");

            System.Collections.IList items = MainWindow.instance.lbFiles.SelectedItems;
            if (items.Count == 1)
            {
                entry = items[0] as FileSystemEntry;
                tbOldName.Text = entry.FName;
                tbNewName.Text = entry.FName;
                // Selects the part before the last dot so typing replaces the name but keeps the
                // extension. For example, "report.txt" selects 0 to 6 ("report"), and a name
                // without a dot is selected whole.
                int dotPos = entry.FName.LastIndexOf('.');
                if (dotPos == -1) dotPos = entry.FName.Length;
                tbNewName.Select(0, dotPos);
            }
            else if (items.Count > 1)
            {
                tbOldName.Text = "(multiple items)";
            }
        }

        public void focusDefault()
        {
            tbNewName.Focus();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event Action Close;

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            rename();
        }

        /// <summary>
        /// The controls are disabled before the operation. Any exception is shown in a message box,
        /// and the refresh and Close still follow, so a failure also closes the dialog.
        /// </summary>
        public void rename()
        {
            if (entry != null)
            {
                btnRename.IsEnabled = false;
                btnClose.IsEnabled = false;
                tbNewName.IsEnabled = false;
                try
                {
                    using (var fo = new NativeOp.FileOperation())
                    {
                        fo.RenameItem(entry.fullname, tbNewName.Text);
                        fo.PerformOperations();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
                MainWindow.instance.fs.refresh();
                Close();
            }
        }

        private void tbNewName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter renames only when validation has enabled the button, and the key is marked
            // handled either way.
            if (e.Key == Key.Return)
            {
                if (btnRename.IsEnabled) rename();
                e.Handled = true;
            }
        }

        private readonly char[] invalid = System.IO.Path.GetInvalidFileNameChars();
        /// <summary>
        /// Stops at the first forbidden character and names it in the warning. An empty or
        /// unchanged name disables Rename without any warning.
        /// </summary>
        private void validate()
        {
            string text = tbNewName.Text;
            bool valid = true;
            tbWarning.Text = "";
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (invalid.Contains(c))
                {
                    valid = false;
                    tbWarning.Text = UI.getText("FILENAMEFORBIDDENCHAR") + " " + c.ToString();
                    break;
                }
            }
            if (text.Length == 0 || text == tbOldName.Text) valid = false;
            btnRename.IsEnabled = valid;


        }

        private void tbNewName_TextChanged(object sender, TextChangedEventArgs e)
        {
            validate();
        }

        private void tbNewName_TouchUp_1(object sender, TouchEventArgs e)
        {
            DisplayTouchKeyboard();
        }

        private void tbNewName_StylusUp_1(object sender, StylusEventArgs e)
        {
            DisplayTouchKeyboard();
        }

        /// <summary>
        /// Starts TabTip.exe from the Program Files common ink folder when that file exists. It
        /// then sets the storyboard's first animation to end at the main window's height before
        /// starting it.
        /// </summary>
        public void DisplayTouchKeyboard()
        {
            string tipexespath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Common Files\\microsoft shared\\ink\\TabTip.exe";
            if (File.Exists(tipexespath)) Process.Start(tipexespath);
            Storyboard sb = mainSP.Resources["sb"] as Storyboard;
            (sb.Children[0] as DoubleAnimation).To = MainWindow.instance.Height;
            sb.Begin();
        }
    }
}
