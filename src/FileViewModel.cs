/*
 * Turns one FSFile into a bindable tile for the WPF file view. Assigning FsFile copies the name,
 * picks colours and a description, and fills a size or date line. It also hands images and videos
 * to BackgroundThumbnailLoader and program, shortcut and icon files to BackgroundIconLoader. The
 * visible values are dependency properties, so bindings see each change the setter or a loader
 * makes. Tile size follows FSNavigator's static folder style, and the date line follows the sort
 * of MainWindow.instance, which must exist before any tile is assigned. Shell type names are
 * cached per extension in one dictionary shared by all tiles.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Shell;

namespace WPFExplorer
{
    public class FileViewModel : DependencyObject
    {
        public static readonly DependencyProperty FNameProperty = DependencyProperty.Register("FName", typeof(string), typeof(FileViewModel));

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(FileViewModel));


        /// <summary>
        /// Picture folders get 160 by 120 tiles and all others 200 by 100. vHeight follows the same
        /// rule, and both are read afresh on each get.
        /// </summary>
        public int vWidth
        {
            get
            {
                if (FSNavigator.currentFolderStyle == FolderStyle.Pictures) 
                    return 160;
                else
                    return 200;
            }
        }

        public int vHeight
        {
            get
            {
                if (FSNavigator.currentFolderStyle == FolderStyle.Pictures)
                    return 120;
                else
                    return 100;
            }
        }

        /// <summary>
        /// Forwards to the wrapped file, so it throws until FsFile has been set.
        /// </summary>
        public string fullname
        {
            get { return _fsfile.fullname; }
        }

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

        /// <summary>
        /// Maps a lower-cased extension, dot included, to the shell's type text. Files with no
        /// extension all share the "" key, so they show whichever text the first of them returned.
        /// </summary>
        public static Dictionary<string, string> typeDescriptions = new Dictionary<string, string>();

        /// <summary>
        /// Returns the cached text for the file's extension. Otherwise it asks the Windows shell
        /// for this file's item type text and caches it. Any exception, including one from an unset
        /// FsFile, leaves the result as "File".
        /// </summary>
        public string GetFileTypeDescription()
        {
            string s = "File";

            try
            {
                string ext = _fsfile.ext.ToLower();

                if (typeDescriptions.ContainsKey(ext))
                {
                    s = typeDescriptions[ext];
                }
                else
                {
                    using (ShellObject shellObject = ShellObject.FromParsingName(_fsfile.fullname))
                    {
                        s = (string)shellObject.Properties.GetProperty(shellObject.Properties.System.ItemTypeText.PropertyKey).ValueAsObject;
                    }
                    // Reached only after the shell lookup returned, so a failed lookup is not
                    // cached and is tried again for the next file with that extension.
                    typeDescriptions.Add(ext, s);
                }
            }
            catch (Exception) { }

            return s;
        }

        FSFile _fsfile = null;
        /// <summary>
        /// Fallback background for file types that have no colour of their own in _backgroundColor.
        /// </summary>
        Color bgColor = Color.FromArgb(225, 25, 65, 85);

        public FSFile FsFile
        {
            get { return _fsfile; }
            // Steps run in a set order: the images and texts are cleared first, so later checks
            // see no stale thumbnail, icon or text from the previous file this tile held.
            set
            {
                _fsfile = value;

                // Copied into the dependency property so the bound name updates. Later changes to
                // the FSFile's name do not flow here.
                FName = _fsfile.FName;

                backgroundImage = null;
                icon = null;
                Description = null;
                SizeDescription = null;

                // The shell type text is the default description, and the branches below replace
                // it for music, images and videos.
                string desc = GetFileTypeDescription(); 

                if (_fsfile.IsMusic)
                {
                    try
                    {
                        using (ShellObject shellObject = ShellObject.FromParsingName(_fsfile.fullname))
                        {
                            // Music shows its title instead. If the shell lookup throws, the type
                            // text stays.
                            desc = (string)shellObject.Properties.GetProperty(shellObject.Properties.System.Title.PropertyKey).ValueAsObject;
                        }
                    }
                    catch (Exception) { }
                }
                else if (_fsfile.IsImage)
                {
                    // Images show no description.
                    desc = null;
                }
                else if (_fsfile.IsVideo)
                {
                    desc = null;
                    // Videos show no description either and take the shared videoIcon resource.
                    // FindResource throws if that resource is absent from the application
                    // resources.
                    icon = (System.Windows.Media.Imaging.BitmapImage)Application.Current.FindResource("videoIcon");
                }
                else if (_fsfile.ext.ToLower() == ".exe" || _fsfile.ext.ToLower() == ".lnk" || _fsfile.ext.ToLower()==".ico")
                {
                    // Any exception from the icon loader is swallowed, so the rest of the tile
                    // still gets set up.
                    try { BackgroundIconLoader.AddImage(this); } 
                    catch (Exception) { }
                }    
            
                // Recomputed from the new file, and each getter builds a fresh brush.
                borderColor = _borderColor;                
                backgroundColor = _backgroundColor;
                // Reset so that no image size from the previous file carries over.
                ImgSize = new Size(0, 0);

                // With a date sort the tile shows the chosen date; under any other sort it shows
                // the size, except shortcuts, which show none.
                if (MainWindow.instance.currentSort == SortType.DateModified)
                    SizeDescription = FsFile.DateModified.ToShortDateString() + " " + FsFile.DateModified.ToLongTimeString();
                else if (MainWindow.instance.currentSort == SortType.DateCreated)
                    SizeDescription = FsFile.DateCreated.ToShortDateString() + " " + FsFile.DateCreated.ToLongTimeString();
                else
                    if (_fsfile.ext.ToLower() != ".lnk") 
                        SizeDescription = _SizeDescription;

                // backgroundImage was cleared above, so this check skips the loader only if
                // something set a picture in between.
                if (_fsfile.IsImageOrVideo && backgroundImage==null)
                {
                    BackgroundThumbnailLoader.AddImage(this);
                }

                // Set after the icon and thumbnail steps because _animDuration looks at their
                // results. A video already holds its icon and gets 0, while an uncached image with
                // no picture yet gets 200 ms.
                AnimDuration = _animDuration;

                // Programs and shortcuts only take the type text when no description is present.
                if (_fsfile.ext.ToLower() == ".exe" || _fsfile.ext.ToLower() == ".lnk")
                {
                    if (Description == null) Description = desc;                    
                }
                else Description = desc;

            }
        }    


        
        


        /// <summary>
        /// Defaults to a zero-length duration until the setter assigns one.
        /// </summary>
        public static readonly DependencyProperty AnimDurationProperty = DependencyProperty.Register("AnimDuration", typeof(Duration), typeof(FileViewModel),
            new PropertyMetadata(new Duration(new TimeSpan(0))));

        public Duration AnimDuration
        {
            get { return (Duration)GetValue(AnimDurationProperty); }
            set { SetValue(AnimDurationProperty, value); }
        }

        /// <summary>
        /// Gives 200 ms only when the tile has neither picture nor icon and ImageCacheManager
        /// reports nothing cached for this path. Otherwise it gives zero, so a cached photo, for
        /// example, gets 0.
        /// </summary>
        public Duration _animDuration
        {            
            get
            {
                if (backgroundImage == null && icon == null && ! ImageCacheManager.isCached( _fsfile.fullname))
                    return new Duration(new TimeSpan(0, 0, 0, 0, 200));
                else
                    return new Duration(new TimeSpan(0));
            }
        }
       
        /// <summary>
        /// Chooses by the lower-cased extension. Videos and .jpg share one dark colour, .png and
        /// .gif each have their own, and any other image, such as .jpeg or .bmp, takes the last
        /// image colour. Programs and shortcuts share a gradient at 75 degrees and .zip gets a
        /// horizontal one, while unknown types fall back to bgColor.
        /// </summary>
        public Brush _backgroundColor
        {
            get
            {
                if (_fsfile.IsImageOrVideo)
                {
                    if (_fsfile.IsVideo)
                        return new SolidColorBrush(Color.FromArgb(200, 30, 30, 30));
                    else if (_fsfile.ext.ToLower() == ".jpg")
                        return new SolidColorBrush(Color.FromArgb(200, 30, 30, 30));
                    else if (_fsfile.ext.ToLower() == ".png")
                        return new SolidColorBrush(Color.FromArgb(200, 133, 50, 65));
                    else if (_fsfile.ext.ToLower() == ".gif")
                        return new SolidColorBrush(Color.FromArgb(200, 133, 90, 65));
                    else
                        return new SolidColorBrush(Color.FromArgb(200, 133, 0, 65));                        
                }
                else
                {
                    if (_fsfile.ext.ToLower() == ".exe")
                        return  new LinearGradientBrush(Color.FromArgb(255, 220, 170, 0), Color.FromArgb(255, 255, 150, 0), 75);
                    else if (_fsfile.ext.ToLower() == ".lnk")
                        return new LinearGradientBrush(Color.FromArgb(255, 220, 170, 0), Color.FromArgb(255, 255, 150, 0), 75);
                    else if (_fsfile.ext.ToLower() == ".zip")                        
                        return new LinearGradientBrush(Color.FromArgb(225, 90, 50, 110), Color.FromArgb(225, 120, 50, 110), 00);
                    else if (_fsfile.IsMusic)
                        return new SolidColorBrush(Color.FromArgb(255, 00, 84, 128));
                    else if (_fsfile.ext.ToLower() == ".doc" || _fsfile.ext.ToLower() == ".docx" || _fsfile.ext.ToLower() == ".txt" || _fsfile.ext.ToLower() == ".rtf" || _fsfile.ext.ToLower() == ".log"
                        || _fsfile.ext.ToLower() == ".xml")
                        return new SolidColorBrush(Color.FromArgb(225, 00, 60, 128));
                    else if (_fsfile.ext.ToLower() == ".xls" || _fsfile.ext.ToLower() == ".xlsx")
                        return new SolidColorBrush(Color.FromArgb(225, 60, 120, 00));
                    else if (_fsfile.ext.ToLower() == ".ppt" || _fsfile.ext.ToLower() == ".pptx" || _fsfile.ext.ToLower() == ".pps")
                        return new SolidColorBrush(Color.FromArgb(225, 180, 65, 00));
                    else if (_fsfile.ext.ToLower() == ".pdf")
                        return new SolidColorBrush(Color.FromArgb(225, 128, 00, 00));
                    else
                    {
                        return new SolidColorBrush(bgColor);
                    }
                }
               
            }
        }

        /// <summary>
        /// Images and videos get a fully transparent border (alpha 0). Other types follow the same
        /// extension order as _backgroundColor, with half-opaque (alpha 128) borders in matching
        /// hues and one fixed fallback.
        /// </summary>
        public SolidColorBrush _borderColor
        {
            get
            {
                if (_fsfile.IsImageOrVideo)
                    return new SolidColorBrush(Color.FromArgb(0, 133, 25, 65));
                else
                {
                    if (_fsfile.ext.ToLower() == ".exe")
                        return new SolidColorBrush(Color.FromArgb(128, 220, 170, 00));
                    else if (_fsfile.ext.ToLower() == ".lnk")
                        return new SolidColorBrush(Color.FromArgb(128, 220, 170, 00));
                    else if (_fsfile.ext.ToLower() == ".zip")
                        return new SolidColorBrush(Color.FromArgb(128, 100, 50, 100));
                    else if (_fsfile.IsMusic)
                        return new SolidColorBrush(Color.FromArgb(128, 00, 84, 128));
                    else if (_fsfile.ext.ToLower() == ".doc" || _fsfile.ext.ToLower() == ".docx" || _fsfile.ext.ToLower() == ".txt" || _fsfile.ext.ToLower() == ".rtf" || _fsfile.ext.ToLower() == ".log"
                        || _fsfile.ext.ToLower()==".xml")
                        return new SolidColorBrush(Color.FromArgb(128, 00, 60, 128));
                    else if (_fsfile.ext.ToLower() == ".xls" || _fsfile.ext.ToLower() == ".xlsx")
                        return new SolidColorBrush(Color.FromArgb(128, 60, 120, 00));
                    else if (_fsfile.ext.ToLower() == ".ppt" || _fsfile.ext.ToLower() == ".pptx" || _fsfile.ext.ToLower() == ".pps")
                        return new SolidColorBrush(Color.FromArgb(128, 180, 65, 00));
                    else if (_fsfile.ext.ToLower() == ".pdf")
                        return new SolidColorBrush(Color.FromArgb(128, 128, 00, 00));
                    else
                    {   
                        return new SolidColorBrush(Color.FromArgb(128, 25, 65, 100));
                    }
                }
                 
            }
        }

        public static readonly DependencyProperty SizeDescriptionProperty = DependencyProperty.Register("SizeDescription", typeof(string), typeof(FileViewModel));

        public string SizeDescription
        {
            get { return (string)GetValue(SizeDescriptionProperty); }
            set { SetValue(SizeDescriptionProperty, value); }
        }

        /// <summary>
        /// Formats the file's size through FSNavigator.getSizeText. The setter uses it only when no
        /// date sort is active, and never for .lnk files.
        /// </summary>
        private string _SizeDescription
        {
            get { return FSNavigator.getSizeText(_fsfile.size); }
        }
        

        /// <summary>
        /// Starts Collapsed, and nothing in this class changes it.
        /// </summary>
        public static readonly DependencyProperty infoVisibilityProperty = DependencyProperty.Register("infoVisibility", typeof(Visibility), typeof(FileViewModel),new PropertyMetadata(Visibility.Collapsed));


        public Visibility infoVisibility
        {
            get { return (Visibility)GetValue(infoVisibilityProperty); }
            set { SetValue(infoVisibilityProperty, value); }
        }

        public static readonly DependencyProperty backgroundColorProperty = DependencyProperty.Register("backgroundColor", typeof(Brush), typeof(FileViewModel), new PropertyMetadata(null));
                                                   

        public Brush backgroundColor
        {
            get { return (Brush)GetValue(backgroundColorProperty); }
            set { SetValue(backgroundColorProperty, value); }
        }

        public static readonly DependencyProperty borderColorProperty = DependencyProperty.Register("borderColor", typeof(SolidColorBrush), typeof(FileViewModel), new PropertyMetadata(null));


        public SolidColorBrush borderColor
        {
            get { return (SolidColorBrush)GetValue(borderColorProperty); }
            set { SetValue(borderColorProperty, value); }
        }

        public static readonly DependencyProperty ImgSizeProperty = DependencyProperty.Register("ImgSize", typeof(Size), typeof(FileViewModel), new PropertyMetadata(new Size(0, 0)));


        public Size ImgSize
        {
            get { return (Size)GetValue(ImgSizeProperty); }
            set { SetValue(ImgSizeProperty, value); }
        }

        /// <summary>
        /// Set by the FsFile setter only for videos, and checked by _animDuration.
        /// </summary>
        public static readonly DependencyProperty iconProperty = DependencyProperty.Register("icon", typeof(System.Windows.Media.ImageSource), typeof(FileViewModel), null);

        public System.Windows.Media.ImageSource icon
        {
            get { return (System.Windows.Media.ImageSource)GetValue(iconProperty); }
            set { SetValue(iconProperty, value); }
        }

        /// <summary>
        /// Defaults to UniformToFill, and nothing in this class changes it.
        /// </summary>
        public static readonly DependencyProperty fillProperty = DependencyProperty.Register("fill", typeof(Stretch), typeof(FileViewModel), new PropertyMetadata(Stretch.UniformToFill));

        public Stretch fill
        {
            get { return (Stretch)GetValue(fillProperty); }
            set { SetValue(fillProperty, value); }
        }

        /// <summary>
        /// Cleared by the FsFile setter, then read by that setter and by _animDuration to tell
        /// whether a picture is already present.
        /// </summary>
        public static readonly DependencyProperty backgroundImageProperty = DependencyProperty.Register("backgroundImage", typeof(System.Windows.Media.ImageSource), typeof(FileViewModel), null);

        
        public System.Windows.Media.ImageSource backgroundImage
        {
            get { return (System.Windows.Media.ImageSource)GetValue(backgroundImageProperty); }
            set { SetValue(backgroundImageProperty, value); }
        }
    }
}
