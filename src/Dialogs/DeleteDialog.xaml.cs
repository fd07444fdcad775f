/*
 * Confirmation panel for deleting the items selected in the main window's file list, sending them
 * to the recycle bin or deleting them permanently. The panel raises Close for its host to dismiss
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Interop;

namespace WPFExplorer.Dialogs
{
    /// <summary>
    /// Interaction logic for DeleteDialog.xaml
    /// </summary>
    public partial class DeleteDialog : UserControl
    {
        public DeleteDialog()
        {
            InitializeComponent();
            tbTitle.Text = UI.getText("DELETE");
            btnDelete.Content = UI.getText("DELETE");
            btnClose.Content = UI.getText("CANCEL");
            rbDeletePermanently.Content = UI.getText("DELETEPERMANENTLY");
            rbRecycleBin.Content = UI.getText("SENDTORECYCLEBIN");

            System.Collections.IList items = MainWindow.instance.lbFiles.SelectedItems;
            // A single selection names the file or folder through %filename%, and any other count,
            // zero included, fills %nbitems%. A single item that is neither FSFile nor FSFolder
            // gets no message set here.
            if (items.Count == 1)
            {
                if (items[0] is FSFile) tbMsg.Text = UI.getText("DELETECONFIRMATIONFILE").Replace("%filename%", (items[0] as FSFile).FName);
                else if (items[0] is FSFolder) tbMsg.Text = UI.getText("DELETECONFIRMATIONFOLDER").Replace("%filename%", (items[0] as FSFolder).FName);
            }
            else
            {
                tbMsg.Text = UI.getText("DELETECONFIRMATIONITEMS").Replace("%nbitems%", items.Count.ToString());
            }
            rbRecycleBin.IsChecked = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event Action Close;

        /// <summary>
        /// The choice is read first, then every control is disabled so nothing can be changed or
        /// clicked again. After deleteSelectedItems returns, Close is raised, so a handler must be
        /// attached.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            bool delPermanent = rbDeletePermanently.IsChecked.Value;
            btnClose.IsEnabled = false;
            btnDelete.IsEnabled = false;
            rbDeletePermanently.IsEnabled = false;
            rbRecycleBin.IsEnabled = false;
            MainWindow.instance.deleteSelectedItems(delPermanent);
            Close();
        }
    }
}
