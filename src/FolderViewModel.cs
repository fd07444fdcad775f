/*
 * Holds what a folder tile binds to. Name, description, icon opacity and three previews are
 * dependency properties, so bindings follow them, while the counts are plain fields that reach the
 * screen only when updateDescription runs. Setting Fsfolder resets all of it and queues the view
 * model for BackgroundFolderInfoLoader, so one view model can be reused for another folder. As a
 * DependencyObject, it must be changed on the thread that created it.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace WPFExplorer
{
    /// <summary>
    /// Tile view model for one folder; BackgroundFolderInfoLoader fills in the counts and up to
    /// three preview images after Fsfolder is set.
    /// </summary>
    public class FolderViewModel : DependencyObject
    {
        public static readonly DependencyProperty FNameProperty = DependencyProperty.Register("FName", typeof(string), typeof(FolderViewModel));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(FolderViewModel));
        /// <summary>
        /// The default must be a double (1.0, not 1), or registering the property fails its type
        /// check.
        /// </summary>
        public static readonly DependencyProperty iconOpacityProperty = DependencyProperty.Register("iconOpacity", typeof(double), typeof(FolderViewModel), new PropertyMetadata(1.0));
        /// <summary>
        /// The three previews start empty and are cleared again for each new folder.
        /// </summary>
        public static readonly DependencyProperty img1Property = DependencyProperty.Register("img1", typeof(ImageSource), typeof(FolderViewModel));
        public static readonly DependencyProperty img2Property = DependencyProperty.Register("img2", typeof(ImageSource), typeof(FolderViewModel));
        public static readonly DependencyProperty img3Property = DependencyProperty.Register("img3", typeof(ImageSource), typeof(FolderViewModel));

        public string FName
        {
            get { return (string)GetValue(FNameProperty); }
            set { SetValue(FNameProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public double iconOpacity
        {
            get { return (double)GetValue(iconOpacityProperty); }
            set { SetValue(iconOpacityProperty, value); }
        }

        public ImageSource img1
        {
            get { return (ImageSource)GetValue(img1Property); }
            set { SetValue(img1Property, value); }
        }

        public ImageSource img2
        {
            get { return (ImageSource)GetValue(img2Property); }
            set { SetValue(img2Property, value); }
        }

        public ImageSource img3
        {
            get { return (ImageSource)GetValue(img3Property); }
            set { SetValue(img3Property, value); }
        }

        /// <summary>
        /// -2 until counted, -1 when the folder could not be read.
        /// </summary>
        public int subFiles = -2;
        /// <summary>
        /// The same -2 and -1 values as subFiles.
        /// </summary>
        public int subFolders = -2;

        /// <summary>
        /// A plain field, so changing it notifies no binding.
        /// </summary>
        FSFolder _fsfolder = null;

        public FSFolder Fsfolder
        {
            get { return _fsfolder; }
            // Clears what the previous folder showed, then queues the new one for counting.
            set
            {
                _fsfolder = value;
                // A null folder throws here.
                FName = value.FName;
                subFiles = -2;
                subFolders = -2;
                img1 = img2 = img3 = null;
                iconOpacity = 1;
                // With both counts at -2 this clears the previous folder's text.
                updateDescription();
                // Queued only after the reset, so the new folder starts from uncounted values.
                BackgroundFolderInfoLoader.AddFolder(this);
            }
        }

        public void updateDescription()
        {
            // If either count is negative, no text is shown. With 3 folders and 12 files,
            // %nbfolders% becomes "3" and %nbfiles% becomes "12".
            if (subFiles < 0 || subFolders < 0) Description = null;
            else Description = UI.getText("FOLDERCONTENT").Replace("%nbfolders%", subFolders.ToString()).Replace("%nbfiles%", subFiles.ToString());
        }
    }
}
