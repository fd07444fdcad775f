/*
 * Shows the selected file from the main window's file list in a full-screen viewer. Images go into
 * brush-backed panels that can be zoomed, dragged and pinched, and videos play through a
 * storyboard-driven media timeline. The constructor reads the list box's selected index, loads the
 * media and starts an open animation plus a background thread that refreshes the video slider
 * every 40 ms. Next and previous navigation scans the list for the nearest image or video and
 * slides the old picture out while the new one comes in. When each change finishes, the full-size
 * image and the neighbouring files are queued for loading. Closing runs a reverse animation,
 * restores the main window and ends the timer thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows.Threading;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Shell;
using WPFExplorer;

namespace WPFExplorer
{
    /// <summary>
    /// Logique d'interaction pour PictureViewer.xaml
    /// </summary>
    public partial class PictureViewer : UserControl
    {

        /// <summary>
        /// Set by the constructor and cleared only once the close animation completes, so it stays
        /// non-null while the viewer is animating out.
        /// </summary>
        public static PictureViewer instance = null;
        /// <summary>
        /// Raised from sbClose_Completed after the close animation, so listeners can remove the
        /// control once it is no longer visible.
        /// </summary>
        public event Action Close;

        // Using a DependencyProperty as the backing store for zoomlevel.
        //The zoomlevel applied to the picture. The higher, the more zoomed the picture
        public static readonly DependencyProperty zoomlevelProperty = DependencyProperty.Register("zoomlevel", typeof(double), typeof(PictureViewer));

        //Using a DependencyProperty as the backing store for posX.
        //The x offset of the picture. The higher, the more on the right the picture will be
        public static readonly DependencyProperty posXProperty = DependencyProperty.Register("posX", typeof(double), typeof(PictureViewer));

        // Using a DependencyProperty as the backing store for posY.
        //The Y offset of the picture. The higher, the more on the bottom the picture will be
        public static readonly DependencyProperty posYProperty = DependencyProperty.Register("posY", typeof(double), typeof(PictureViewer));

        //The x translate of the picture. 1 = 100% of width. -1 = -100% of width
        public static readonly DependencyProperty translateXProperty = DependencyProperty.Register("translateX", typeof(double), typeof(PictureViewer));
        //The x translate of the next picture. 1 = 100% of width. -1 = -100% of width. It is the symetrical of the translateX
        public static readonly DependencyProperty translateX2Property = DependencyProperty.Register("translateX2", typeof(double), typeof(PictureViewer));
        
        /// <summary>
        /// The "vsb" storyboard from the media element's resources; video playback is started,
        /// paused, sought and stopped through it rather than through the media element.
        /// </summary>
        Storyboard mpsb;
        /// <summary>
        /// First child of mpsb; setting its Source chooses the video that the next mpsb.Begin
        /// plays.
        /// </summary>
        MediaTimeline mtl;
        /// <summary>
        /// Background loop that mirrors video progress onto the slider; it runs until loop is
        /// cleared in btnBack_Click.
        /// </summary>
        Thread tVideoTimer = null;

        /// <summary>
        /// Mouse, touch, wheel and pinch handlers ignore input until the open animation has
        /// finished.
        /// </summary>
        bool animOpenCompleted = false;
        /// <summary>
        /// Once any next or previous navigation has happened, the mouse back button goes to the
        /// previous picture instead of closing the viewer.
        /// </summary>
        bool hasNavigated = false;
        bool loop = true;

        /// <summary>
        /// Position in the main window's list box of the file being shown; navigation starts its
        /// scans from here.
        /// </summary>
        int index = 0;

        /*______________CONSTRUCTOR_______________*/
        public PictureViewer()
        {
            InitializeComponent();
            
            // The viewer covers the main screen, so the main screen and its settings button are
            // hidden until btnBack_Click shows them again.
            MainWindow.instance.btnSettings.Visibility = Visibility.Collapsed;
            MainWindow.instance.mainScreen.Visibility = Visibility.Collapsed;

            // Gives both image panels this control as binding source, so they resolve against the
            // zoomlevel, posX, posY and translate dependency properties.
            img1.DataContext = this;
            img2.DataContext = this;

            // Keys are taken from the main window rather than this control, so they work without
            // focus; btnBack_Click removes the handler again.
            MainWindow.instance.KeyDown += UserControl_KeyDown;


            mpsb = mplayer.Resources["vsb"] as Storyboard;
            mtl = mpsb.Children[0] as MediaTimeline;

            zoomlevel = 1;
            posX = 0;
            posY = 0;

            instance = this;

            // The file to open is whatever the list box has selected when the viewer is created; a
            // selected index of -1 would make the Items lookup throw here.
            ListBox lb = MainWindow.instance.lbFiles;
            index = lb.SelectedIndex;

            FSFile fsf = lb.Items[index] as FSFile;

            if (fsf != null)
            {
                // Manual mode leaves the media element under the control of the storyboard clock.
                mplayer.LoadedBehavior = MediaState.Manual;
                // Videos hide the picture canvas and the zoom panel, because zooming only applies
                // to the image brushes.
                if (fsf.IsVideo)
                {
                    mainCanvas.Visibility = System.Windows.Visibility.Collapsed;
                    pnlZoomControl.Visibility = System.Windows.Visibility.Hidden;
                    mtl.Source = new Uri(fsf.fullname);
                    mpsb.Begin();
                }
                else
                {
                    // For an image, any playing storyboard is stopped and the timeline's source is
                    // cleared before the picture is shown.
                    mpsb.Stop();
                    mtl.Source = null;
                    mainCanvas.Visibility = System.Windows.Visibility.Visible;
                    Size s;
                    // A screen-sized copy is shown first so the open animation starts quickly;
                    // sbAnimOpen_Completed swaps in the full-size image afterwards.
                    imgBrush1.ImageSource = ImageCacheManager.GetImageFromPath(fsf.fullname, ImageCacheManager.ImageSize.Screen, out s);
                    img1.Height = ActualHeight;
                    img1.Width = ActualWidth;
                    zoomlevel = 1;
                    // The 0.15 offset is the starting position for the open animation, and
                    // btnBack_Click sets the same offset before closing; sbAnimOpen_Completed
                    // resets it to 0.
                    posX = 0.15;
                    posY = 0.15;
                }
            }

            // The completion handler is attached before Begin so that animOpenCompleted gets set
            // and interaction is enabled.
            Storyboard sbOpen = img1.Resources["animOpen"] as Storyboard;
            sbOpen.Completed += sbAnimOpen_Completed;
            sbOpen.Begin();

            // The viewer forces a white foreground on the main window; sbClose_Completed calls
            // ApplyColors once the viewer closes.
            MainWindow.instance.Resources["foregroundColor"] = new SolidColorBrush(Colors.White);

            // A background thread does not keep the process alive if the window closes while it is
            // still looping.
            tVideoTimer = new Thread(timerVideo);
            tVideoTimer.IsBackground = true;
            tVideoTimer.Start();
        }

        //this thread displays the video progress
        private void timerVideo()
        {
            // Each pass does its UI work synchronously on the dispatcher and then sleeps 40 ms,
            // giving roughly 25 refreshes a second until loop is cleared.
            while(loop)
            {
                // The media element and slider belong to the UI thread, so they are read and
                // changed only inside the Invoke.
                this.Dispatcher.Invoke(new Action(() => {
                    Storyboard sb = mplayer.Resources["vsb"] as Storyboard;
                    if (mplayer.Clock != null && sb.GetCurrentState() == System.Windows.Media.Animation.ClockState.Active)
                    {
                        if (mplayer.NaturalDuration.HasTimeSpan)
                        {
                            // The slider counts in units of 10 ms, so a 2-minute video (120000 ms)
                            // gives a maximum of 12000, and a position of 30 s gives a value of
                            // 3000.
                            slider.Maximum = mplayer.NaturalDuration.TimeSpan.TotalMilliseconds / 10;
                            slider.Value = (sb.GetCurrentTime().TotalMilliseconds) / 10;
                            if (sb.GetIsPaused())
                                (btnMediaPlay.Content as Image).Source = this.Resources["imgPlay"] as BitmapImage;
                            else
                                (btnMediaPlay.Content as Image).Source = this.Resources["imgPause"] as BitmapImage;
                        }
                    }
                    else
                        slider.Value = 0;

                    // A null clock means an image is on screen (DisplayPictureFromListBoxIndex
                    // clears it), so the media control strip is collapsed if it was left open.
                    if (mplayer.Clock == null)
                    {
                        if (spMediaControls.Visibility == Visibility.Visible)
                        {
                            spMediaControls.Visibility = Visibility.Collapsed;
                        }
                    }
                }));
                // Sets the refresh rate for both the slider and the play or pause icon.
                Thread.Sleep(40);
            }
        }


        //when the open animation is completed (when going from the grid view to the picture view, the animation)
        private void sbAnimOpen_Completed(object sender, EventArgs e)
        {
            try
            {
                // From here on, the input handlers accept mouse, touch, wheel and pinch input.
                animOpenCompleted = true;
                posX = 0;
                posY = 0;
                // A value of -1 means there is no drag anchor, so the first move after opening
                // cannot jump the image by the distance from an old point.
                last_X = -1;
                last_Y = -1;

                Size s;

                ListBox lb = MainWindow.instance.lbFiles;
                // Restores the list box selection to the file being shown;
                // ensureNextPictureIsCached reads SelectedIndex rather than the index field.
                lb.SelectedIndex = index;

                FSFile fsf = lb.Items[index] as FSFile;
                // Only images are upgraded to the full-size bitmap; a video is already playing
                // through the storyboard.
                if (fsf.IsImage)
                    imgBrush1.ImageSource = ImageCacheManager.GetImageFromPath(fsf.fullname, ImageCacheManager.ImageSize.Full, out s);
                // Queues the neighbouring file so that a later Next can show it from cache.
                ensureNextPictureIsCached();
            }
            catch (Exception)
            {
                //this exception is expected (this can happen if you are still browsing the folder, or if the animation does not has enough time to complete)
                //in this case we just do nothing to prevent the UI from crash
            }
        }


        /// <summary>
        /// The picture panel is kept at the control's full size whenever the layout size changes.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            img1.Height = this.ActualHeight;
            img1.Width = this.ActualWidth;

            base.OnRenderSizeChanged(sizeInfo);
        }



        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Removed first so that a key pressed during the close animation cannot start a
            // navigation or a second close.
            MainWindow.instance.KeyDown -= UserControl_KeyDown;

            // Returns to the same 0.15 offset the open animation started from, so the close
            // animation mirrors the opening one.
            posX = 0.15;
            posY = 0.15;

            Storyboard sbClose = img1.Resources["animClose"] as Storyboard;
            sbClose.Completed += sbClose_Completed;
            sbClose.Begin();
            
            MainWindow.instance.mainScreen.Visibility = System.Windows.Visibility.Visible;
            
            MainWindow.instance.btnSettings.Visibility = System.Windows.Visibility.Visible;

            // A video's clock belongs to the storyboard, so playback is stopped through it.
            mpsb.Stop();

            // Clearing the flag ends the timer loop at its next check, and Abort also stops the
            // thread if it is sleeping or waiting.
            loop = false;
            tVideoTimer.Abort();
        }


        /// <summary>
        /// Runs after the close animation, so the static instance and the host's colours are only
        /// reset once the viewer has disappeared.
        /// </summary>
        void sbClose_Completed(object sender, EventArgs e)
        {
            instance = null;
            if (Close != null)
                Close();

            MainWindow.instance.ApplyColors();
        }

        /// <summary>
        /// True from the start of a two-finger pinch until a delta arrives with fewer than two
        /// contacts; single-finger dragging is ignored while it is set.
        /// </summary>
        bool hasManipulationStarted = false;

        /// <summary>
        /// Searches backwards from the current index for the nearest image or video, and if none is
        /// found, searches backwards again from the end of the list.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            hasNavigated = true;

            // The outgoing picture slides one full width left and the incoming one comes from the
            // right; the change animations use these values.
            translateX = -1;
            translateX2 = 1;

            ListBox lb = MainWindow.instance.lbFiles;

            int i = index - 1;

            // The loop stops while i is still above 0, so entry 0 is never tested by either
            // backward scan.
            while (i > 0)
            {
                FSFile fsf = lb.Items[i] as FSFile;
                if (fsf != null && fsf.IsImageOrVideo)
                {
                    


                    index = i;
                    DisplayPictureFromListBoxIndex(index);
                    break;
                }
                i--;
            }

            // index equals i only when the first scan found a match and broke out, so a mismatch
            // means the wrap-around scan from the last entry is needed.
            if (index != i)
            {
                i = lb.Items.Count - 1;
                while (i > 0)
                {
                    FSFile fsf = lb.Items[i] as FSFile;
                    if (fsf != null && fsf.IsImageOrVideo)
                    {
                        index = i;
                        DisplayPictureFromListBoxIndex(index);
                        break;
                    }
                    i--;
                }
            }
        }

        /// <summary>
        /// Forward version of btnPrevious_Click: it scans upward from index + 1 for the next image
        /// or video and wraps to the start if none is found.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            hasNavigated = true;

            translateX = 1;
            translateX2 = -1;
            
            ListBox lb = MainWindow.instance.lbFiles;

            int i = index;
            i++;

            // With 10 entries and index 9, i starts at 10 and the loop does not run, so the
            // wrap-around scan below takes over.
            while (i != -1 && i < lb.Items.Count)
            {
                FSFile fsf = lb.Items[i] as FSFile;
                if (fsf != null && fsf.IsImageOrVideo)
                {
                    index = i;
                    DisplayPictureFromListBoxIndex(index);
                    break;
                }
                i++;
            }

            // Any match sets index to i before break, so a difference here means the scan reached
            // the end without a match.
            if (index != i)
            {
                // The wrap-around scan starts at 1, so entry 0 is skipped here as in the backward
                // scan.
                i = 1;
                while (i < lb.Items.Count)
                {
                    FSFile fsf = lb.Items[i] as FSFile;
                    if (fsf != null && fsf.IsImageOrVideo)
                    {
                        index = i;
                        DisplayPictureFromListBoxIndex(index);
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Path of the picture being changed to; sbAnimChange_Completed loads its full-size version
        /// once the slide animation ends.
        /// </summary>
        public string currentImagePathToLoad = null;

        /// <summary>
        /// Time of the previous picture change, used to skip the slide animation when changes come
        /// less than 280 ms apart.
        /// </summary>
        DateTime last = DateTime.Now;
        /// <summary>
        /// Shows list entry i: it stages the old picture for the slide-out, loads the new image or
        /// starts the video, resets zoom and pan, and then either animates the change or completes
        /// it at once.
        /// </summary>
        private void DisplayPictureFromListBoxIndex(int i)
        {
            try
            {
                ListBox lb = MainWindow.instance.lbFiles;

                FSFile fsf = lb.Items[i] as FSFile;
                // Entries that are not images or videos are ignored, which leaves the current
                // picture and selection unchanged.
                if (fsf == null || !fsf.IsImageOrVideo)
                    return;

                lb.SelectedIndex = i;

                // The current picture moves to the second panel, so it can animate out while the
                // first panel animates the new one in.
                imgBrush2.ImageSource = imgBrush1.ImageSource;

                Size s;

                // A video clears the image brush and plays through the storyboard, with the canvas
                // and zoom controls hidden.
                if (fsf.IsVideo)
                {

                    mainCanvas.Visibility = System.Windows.Visibility.Collapsed;
                    pnlZoomControl.Visibility = System.Windows.Visibility.Hidden;
                    mplayer.Visibility = Visibility.Visible;

                    imgBrush1.ImageSource = null;
                    mtl.Source = new Uri(fsf.fullname);
                    mpsb.Begin();
                }
                else
                {
                    // Stopping the storyboard and clearing the timeline source and clock ends any
                    // video. The null clock is also the signal the timer thread uses to hide the
                    // media controls.
                    mpsb.Stop();
                    mtl.Source = null;
                    // Without this reset, the timer thread would still see a video clock and keep
                    // updating the slider.
                    mplayer.Clock = null;
                    mplayer.Visibility = Visibility.Collapsed;
                    mainCanvas.Visibility = System.Windows.Visibility.Visible;
                    pnlZoomControl.Visibility = System.Windows.Visibility.Visible;
                    currentImagePathToLoad = fsf.fullname;
                    // The screen-sized copy is used when it is already in the cache; otherwise a
                    // thumbnail is shown at once and the medium size is queued in the background.
                    if (ImageCacheManager.isCached(fsf.fullname) && ImageCacheManager.cache[fsf.fullname].mediumsize != null)
                    {
                        imgBrush1.ImageSource = ImageCacheManager.GetImageFromPath(fsf.fullname, ImageCacheManager.ImageSize.Screen, out s);
                    }
                    else
                    {
                        // s receives the file's own dimensions, which can have a different shape
                        // from the thumbnail returned.
                        BitmapSource img = ImageCacheManager.GetImageFromPath(fsf.fullname, ImageCacheManager.ImageSize.Thumbnail, out s);

                        // factor is the file's width-to-height ratio and othrFactor the
                        // thumbnail's; for example, 4000x3000 gives about 1.333 and a 160x160
                        // thumbnail gives 1.0.
                        double factor = s.Width / s.Height;
                        double othrFactor = (double)img.PixelWidth / img.PixelHeight;

                        // Ratios more than 0.03 apart would visibly stretch the thumbnail, so it
                        // is redrawn to the original's shape.
                        bool deformation = Math.Abs(factor - othrFactor) > 0.03;

                        // Keeps the thumbnail's width and sets its height from the original ratio:
                        // the 160x160 thumbnail of a 4000x3000 file is redrawn at 160x120.
                        if(deformation)
                        {
                            //fix deformation

                            RenderTargetBitmap rtb = new RenderTargetBitmap(
                                img.PixelWidth,
                                (int)(img.PixelWidth / factor),
                                96,
                                96,
                                PixelFormats.Default);

                            DrawingVisual dv = new DrawingVisual();
                            DrawingContext dc = dv.RenderOpen();
                            dc.DrawImage(img, new Rect(0, 0, rtb.Width, rtb.Height));
                            dc.Close();

                            // Freezing the rendered bitmap makes it read-only before it is
                            // assigned to the brush.
                            rtb.Render(dv);
                            rtb.Freeze();

                            imgBrush1.ImageSource = rtb;
                        }
                        else
                            imgBrush1.ImageSource = img;


                        // The background loader swaps in the medium-size image when it is ready.
                        BackgroundImageLoader.AddImage(fsf.fullname, BackgroundImageLoader.TypeImg.currentMedium);
                    }
                }

                // The outgoing panel's scale and offset are reset so it slides out at normal size,
                // whatever zoom it had before.
                sc2.ScaleX = 1;
                sc2.ScaleY = 1;
                translate2.X = 0;
                translate2.Y = 0;

                img2.Height = this.ActualHeight;
                img2.Width = this.ActualWidth;
                img1.Height = this.ActualHeight;
                img1.Width = this.ActualWidth;
                // Every new picture starts unzoomed and centred, setting both the dependency
                // properties and the transforms they feed.
                zoomlevel = 1;
                sc1.ScaleX = 1;
                sc1.ScaleY = 1;
                posX = 0;
                posY = 0;


                // Removing the zoom storyboard drops any values it still holds, so they no longer
                // override the reset transforms above.
                Storyboard sbZoom = img1.Resources["zoom"] as Storyboard;
                sbZoom.Remove();

                Storyboard sbAnimChange = img1.Resources["animChange"] as Storyboard;
                Storyboard sb2AnimChange = img2.Resources["animChange2"] as Storyboard;

                // If the last change was under 280 ms ago, the slide is skipped and its completion
                // runs at once, so fast key presses do not stack animations.
                if ((DateTime.Now - last) < new TimeSpan(0, 0, 0, 0, 280))
                {
                    sbAnimChange.Remove();
                    sbAnimChange_Completed(null,null);
                }
                else
                {
                    // Both panels animate together; only the incoming panel's storyboard triggers
                    // the completion step.
                    sbAnimChange.Completed += sbAnimChange_Completed;
                    sbAnimChange.Begin();
                    sb2AnimChange.Begin();
                }

                // Records when this change happened, for the 280 ms comparison on the next change.
                last = DateTime.Now;
                
            }
            catch (Exception)
            {
                //this exceptionis expected  (this can happen if you are still browsing the folder, or if the animation does not has enough time to complete)
                //in this case we just do nothing to prevent the UI from crash
            }
        }

        /// <summary>
        /// Finishes a picture change: it clears the slide offset and the outgoing picture, queues
        /// both neighbours, and shows or requests the full-size image.
        /// </summary>
        void sbAnimChange_Completed(object sender, EventArgs e)
        {
            translate1.X = 0;
            translate1.Y = 0;
            // The outgoing copy is no longer needed once the slide has ended.
            imgBrush2.ImageSource = null;


            // Both neighbours are queued so that moving either way can show a cached image.
            ensurePreviousPictureIsCached();
            ensureNextPictureIsCached();

            // Returns when the path is null (a video was chosen) or the file no longer exists, so
            // nothing is loaded.
            if (!File.Exists(currentImagePathToLoad))
                return;

            // A cached full-size bitmap is shown at once; otherwise the background loader fetches
            // it as the current full image.
            if (ImageCacheManager.isCached(currentImagePathToLoad) && ImageCacheManager.cache[currentImagePathToLoad].fullsize != null)
            {
                Size s;
                imgBrush1.ImageSource = ImageCacheManager.GetImageFromPath(currentImagePathToLoad, ImageCacheManager.ImageSize.Full, out s);
            }
            else
            {
                BackgroundImageLoader.AddImage(currentImagePathToLoad, BackgroundImageLoader.TypeImg.currentFull);
            }
        }

        /// <summary>
        /// Queues only the immediately following list entry, and only when it is an image or video;
        /// it does not skip ahead over other files.
        /// </summary>
        private void ensureNextPictureIsCached()
        {
            ListBox lb = MainWindow.instance.lbFiles;

            // Reads the list box selection, which DisplayPictureFromListBoxIndex and
            // sbAnimOpen_Completed keep equal to the displayed entry.
            int index = lb.SelectedIndex;

            // Checks the upper bound: with 5 items and selection 4, index + 1 is 5 and nothing is
            // queued.
            if (lb.Items.Count > index + 1)
            {
                FSFile fsf = lb.Items[index + 1] as FSFile;

                if (fsf == null || !fsf.IsImageOrVideo)
                    return;

                BackgroundImageLoader.AddImage(fsf.fullname, BackgroundImageLoader.TypeImg.next);

            }
        }

        /// <summary>
        /// Mirrors ensureNextPictureIsCached for the entry just before the selection; nothing
        /// happens at the first entry.
        /// </summary>
        private void ensurePreviousPictureIsCached()
        {
            ListBox lb = MainWindow.instance.lbFiles;

            int index = lb.SelectedIndex;

            // With selection 0, index - 1 is -1 and nothing is queued.
            if (index - 1 >= 0 && lb.Items.Count > 0)
            {
                FSFile fsf = lb.Items[index - 1] as FSFile;

                if (fsf == null || !fsf.IsImageOrVideo)
                    return;

                BackgroundImageLoader.AddImage(fsf.fullname, BackgroundImageLoader.TypeImg.previous);
            }
        }

        /// <summary>
        /// Last pointer position in pixels for dragging; -1 means there is no current anchor.
        /// </summary>
        double last_X = -1;
        double last_Y = -1;
        /// <summary>
        /// Set by touch and pinch input so that the mouse events raised from touch do not move the
        /// image a second time.
        /// </summary>
        bool touched = false;


        /// <summary>
        /// Records the drag anchor. A real mouse press clears the touch flag so that mouse dragging
        /// works again after touch use.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!animOpenCompleted)
                return;

            if (touched)
            {
                touched = false;
            }
            last_X = e.GetPosition(this).X;
            last_Y = e.GetPosition(this).Y;
            // Presses in the top 60 pixels are left unhandled so they keep routing to other
            // elements; presses lower down are consumed.
            if (e.GetPosition(this).Y > 60)
                e.Handled = true;
        }

        /// <summary>
        /// Drags the picture with the left button, turning pixel movement into fractions of the
        /// control's size.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!animOpenCompleted)
                return;

            // quit function if we are using touch or if the manipulation has started
            if (touched || hasManipulationStarted)
                return;

            // move the image
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // With no anchor yet (after opening or a pinch), the move is ignored rather than
                // measured from -1.
                if (last_X == -1)
                    return;

                Point p = e.GetPosition(this);
                double x = p.X - last_X;
                double y = p.Y - last_Y;

                // A 100-pixel move on a 1000-pixel-wide control shifts the image by 0.1; the
                // anchor then moves to the new point so each delta counts once.
                translate1.X += x / this.ActualWidth;
                last_X = p.X;
                translate1.Y += y / this.ActualHeight;
                last_Y = p.Y;

                // posX and posY are synced to the dragged offset so the next zoom starts from
                // where the picture was left.
                posX = translate1.X;
                posY = translate1.Y;
            }
        }



        /// <summary>
        /// Starts a one-finger drag anchor. The touch flag it sets makes Canvas_MouseMove skip
        /// mouse moves raised from touch.
        /// </summary>
        private void Canvas_TouchDown(object sender, TouchEventArgs e)
        {
            if (!animOpenCompleted)
                return;

            touched = true;
            if (hasManipulationStarted)
                return;
            TouchPoint p1 = e.GetTouchPoint(this);
            last_X = p1.Position.X;
            last_Y = p1.Position.Y;
        }

        /// <summary>
        /// Touch version of the mouse drag, with the same fraction-of-size arithmetic, skipped
        /// while a pinch is active.
        /// </summary>
        private void Canvas_TouchMove(object sender, TouchEventArgs e)
        {
            if (!animOpenCompleted)
                return;

            touched = true;
            if (hasManipulationStarted)
                return;

            if (last_X == -1)
                return;

            Point p = e.GetTouchPoint(this).Position;
            double x = p.X - last_X;
            double y = p.Y - last_Y;
            translate1.X += x / this.ActualWidth;
            last_X = p.X;
            translate1.Y += y / this.ActualHeight;
            last_Y = p.Y;

            posX = translate1.X;
            posY = translate1.Y;
        }

        /// <summary>
        /// Scale factor of the picture, where 1 means fitted; handlers never leave it below 1,
        /// resetting to 1 and a zero offset whenever a step would drop under it.
        /// </summary>
        public double zoomlevel
        {
            get { return (double)GetValue(zoomlevelProperty); }
            set { SetValue(zoomlevelProperty, value); }
        }
        public double posX
        {
            get { return (double)GetValue(posXProperty); }
            set { SetValue(posXProperty, value); }
        }
        public double posY
        {
            get { return (double)GetValue(posYProperty); }
            set { SetValue(posYProperty, value); }
        }
        public double translateX
        {
            get { return (double)GetValue(translateXProperty); }
            set { SetValue(translateXProperty, value); }
        }
        public double translateX2
        {
            get { return (double)GetValue(translateX2Property); }
            set { SetValue(translateX2Property, value); }
        }

        /// <summary>
        /// Zooms around the centre of the view: Zoom More multiplies the zoom by 1.5, Zoom Less
        /// halves it, and Reset or any result below 1 returns to 1 with a zero offset.
        /// </summary>
        private void btnZoomMore_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btnZoomMore)
            {
                // x is the centre point (0.5 of the width) measured in unscaled image units;
                // shifting posX by factor * x keeps that point fixed as the scale grows.
                double x = (0.5 - posX) / zoomlevel;
                double y = (0.5 - posY) / zoomlevel;
                // From zoom 1 and posX 0: x = 0.5, factor = 0.5, zoom becomes 1.5 and posX -0.25.
                // The centre point then stays at -0.25 + 1.5 * 0.5 = 0.5.
                double factor = zoomlevel / 2;
                zoomlevel += factor;
                posX -= factor * x;
                posY -= factor * y;
            }
            else if (sender == btnZoomLess)
            {
                double x = (0.5 - posX) / zoomlevel;
                double y = (0.5 - posY) / zoomlevel;
                // From zoom 1.5 and posX -0.25: x = 0.5 and factor = 0.75, giving zoom 0.75, which
                // the check below resets to 1.
                double factor = zoomlevel / 2;
                zoomlevel -= factor;
                posX += factor * x;
                posY += factor * y;
            }

            // The Reset button also reaches this check, skipping both zoom branches and going
            // straight to the defaults.
            if (zoomlevel < 1 || sender == btnReset)
            {
                zoomlevel = 1;
                posX = 0;
                posY = 0;
            }

            // The zoom storyboard animates to the new values; sbZoom_Completed then writes them
            // into the scale and translate transforms.
            Storyboard sbZoom = img1.Resources["zoom"] as Storyboard;
            sbZoom.Completed += sbZoom_Completed;
            sbZoom.Begin();
        }

        /// <summary>
        /// Marks a pinch as started so the one-finger drag handlers stand aside.
        /// </summary>
        private void img1_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            touched = true;
            hasManipulationStarted = true;
            e.ManipulationContainer = this;
            // Only scaling is requested, because panning is handled by the mouse and touch move
            // handlers.
            e.Mode = ManipulationModes.Scale;
            e.Handled = true;
        }

        /// <summary>
        /// Pinch zoom around the gesture's centre; fewer than two contacts ends the pinch so that
        /// dragging can resume.
        /// </summary>
        private void img1_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (!animOpenCompleted)
                return;

            if (e.Manipulators.Count() < 2)
            {
                hasManipulationStarted = false;
                return;
            }

            // Clears the drag anchor so that lifting one finger after a pinch does not jump the
            // image.
            last_X = -1;
            

            Point p = e.ManipulationOrigin;
            // As in btnZoomMore_Click, but the fixed point is the pinch origin, expressed as a
            // fraction of the control's size.
            double x = (p.X / this.ActualWidth - posX) / zoomlevel;
            double y = (p.Y / this.ActualHeight - posY) / zoomlevel;

            // A uniform scale s gives a squared length of 2s², so factor = s² - 1; a delta of 1.1
            // adds 0.21 to the zoom, and a delta of 1 adds nothing.
            double factor = (((e.DeltaManipulation.Scale.LengthSquared) / 2) - 1);

            zoomlevel += factor;
            posX -= factor * x;
            posY -= factor * y;

            // Pinching below fitted size snaps back to zoom 1 and a zero offset.
            if (zoomlevel < 1)
            {
                zoomlevel = 1;
                posX = 0;
                posY = 0;
            }

            Storyboard sbZoom = img1.Resources["zoom"] as Storyboard;
            sbZoom.Completed += sbZoom_Completed;
            sbZoom.Begin();

            e.Handled = true;
        }

        /// <summary>
        /// Writes the zoom and offset into the picture's transforms when a zoom animation ends, so
        /// that later drags, which add to translate1, start from the zoomed position.
        /// </summary>
        void sbZoom_Completed(object sender, EventArgs e)
        {
            sc1.ScaleX = zoomlevel;
            sc1.ScaleY = zoomlevel;
            
            translate1.X = posX;
            translate1.Y = posY;
        }

        /// <summary>
        /// Handles keys from the main window while the viewer is open: Escape closes, Left and
        /// Right navigate, and Up and Down zoom. Every key is marked handled, so none reaches the
        /// main window's own handlers.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnBack_Click(null, null);
                // Set after closing; the flag lives on the main window.
                MainWindow.instance.ignoreKeyUp = true;
            }
            else if (e.Key == Key.Right)
            {
                btnNext_Click(null, null);
            }
            else if (e.Key == Key.Left)
            {
                btnPrevious_Click(null, null);
            }
            else if (e.Key == Key.Up)
            {
                // The zoom handler picks its branch by comparing the sender with the buttons, so
                // the matching button is passed in place of a real click.
                btnZoomMore_Click(btnZoomMore, null);
            }
            else if (e.Key == Key.Down)
            {
                btnZoomMore_Click(btnZoomLess, null);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Pointer position at the last left press, compared on release to tell a click from a
        /// drag.
        /// </summary>
        Point posmousedown;
        private void mainGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            posmousedown = e.GetPosition(this);
        }

        private void mainGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release at exactly the press position counts as a click; it zooms by 1.5
            // around the clicked point, with the same arithmetic as btnZoomMore_Click.
            if (e.GetPosition(this) == posmousedown)
            {
                Point p = e.GetPosition(this);
                double x = (p.X / this.ActualWidth - posX) / zoomlevel;
                double y = (p.Y / this.ActualHeight - posY) / zoomlevel;
                double factor = zoomlevel / 2;
                zoomlevel += factor;
                posX -= factor * x;
                posY -= factor * y;

                Storyboard sbZoom = img1.Resources["zoom"] as Storyboard;
                sbZoom.Completed += sbZoom_Completed;
                sbZoom.Begin();
            }

            // The mouse back button returns to the previous picture after any navigation, and
            // otherwise closes the viewer; the forward button always goes to the next one.
            if (e.ChangedButton == MouseButton.XButton1)
            {
                if (hasNavigated)
                    btnPrevious_Click(null, null);
                else
                    btnBack_Click(null, null);
            }
            else if (e.ChangedButton == MouseButton.XButton2)
            {
                btnNext_Click(null, null);
            }
        }

        /// <summary>
        /// Public way for other code to close the viewer with the same animation and cleanup as the
        /// back button.
        /// </summary>
        public void Back()
        {
            btnBack_Click(null, null);
        }

        /// <summary>
        /// Each wheel notch adds or removes 0.2 of zoom around the pointer, stopping growth once
        /// the zoom is above 20 and resetting when it drops below 1.
        /// </summary>
        private void mainGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!animOpenCompleted)
                return;

            if (e.Delta > 0)
            {
                Point p = e.GetPosition(this);
                double x = (p.X / this.ActualWidth - posX) / zoomlevel;
                double y = (p.Y / this.ActualHeight - posY) / zoomlevel;

                // The limit is checked before the step, so zoom can end a little above 20 (for
                // example 20.2 → refused, 19.8 → 20.0 → 20.2).
                if (zoomlevel > 20)
                    return;

                // At zoom 1 with the pointer at the centre, x = 0.5, so posX moves by -0.1 as the
                // zoom becomes 1.2.
                zoomlevel += 0.2;
                posX -= 0.2 * x;
                posY -= 0.2 * y;

                Storyboard sbZoom = img1.Resources["zoom"] as Storyboard;
                sbZoom.Completed += sbZoom_Completed;
                sbZoom.Begin();
            }

            if (e.Delta < 0)
            {
                Point p = e.GetPosition(this);
                double x = (p.X / this.ActualWidth - posX) / zoomlevel;
                double y = (p.Y / this.ActualHeight - posY) / zoomlevel;

                // Mirrors the zoom-in step; from 1.2 the zoom returns to 1.0, and one more notch
                // goes below 1 and triggers the reset.
                zoomlevel -= 0.2;
                posX += 0.2 * x;
                posY += 0.2 * y;

                if (zoomlevel < 1)
                {
                    zoomlevel = 1;
                    posX = 0;
                    posY = 0;
                }

                Storyboard sbZoom = img1.Resources["zoom"] as Storyboard;
                sbZoom.Completed += sbZoom_Completed;
                sbZoom.Begin();
            }
        }

        /// <summary>
        /// A left click on the video shows or hides the media control strip with its open or close
        /// animation.
        /// </summary>
        private void mplayer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            // The strip is collapsed only in sb_Completed, once the close animation has finished.
            if (spMediaControls.Visibility == Visibility.Visible)
            {
                Storyboard sb = spMediaControls.FindResource("spMediaControlsAnimClose") as Storyboard;
                sb.Completed += new EventHandler(sb_Completed);
                sb.Begin();
            }
            else
            {
                Storyboard sb = spMediaControls.FindResource("spMediaControlsAnimOpen") as Storyboard;
                spMediaControls.Visibility = Visibility.Visible;
                sb.Begin();
            }
        }

        void sb_Completed(object sender, EventArgs e)
        {
            spMediaControls.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Handles the media buttons by comparing the sender. Play toggles pause or restarts a
        /// finished video, forward and backward seek, and stretch toggles how the video fills the
        /// space.
        /// </summary>
        private void btnMediaControl_Click(object sender, RoutedEventArgs e)
        {
            Storyboard sb = mplayer.Resources["vsb"] as Storyboard;

            if (sender == btnMediaPlay)
            {
                // Paused resumes; Filling means the video has reached its end, so the storyboard
                // restarts; Active pauses.
                if (sb.GetIsPaused())
                    sb.Resume();
                else if (sb.GetCurrentState() == System.Windows.Media.Animation.ClockState.Filling)
                    sb.Begin();
                else if (sb.GetCurrentState() == System.Windows.Media.Animation.ClockState.Active)
                    sb.Pause();
            }
            else if (sender == btnMediaForward)
            {
                if (mplayer.NaturalDuration.HasTimeSpan)
                {
                    // The forward step is 10 s, or a quarter of the length for videos under 20 s;
                    // a 12 s video steps 3 s.
                    int v = 10;
                    if (mplayer.NaturalDuration.TimeSpan.TotalSeconds < 20)
                        v = (int)(mplayer.NaturalDuration.TimeSpan.TotalSeconds / 4);
                    TimeSpan t = sb.GetCurrentTime().Add(new TimeSpan(0, 0, v));
                    // A step that would pass the end is ignored rather than clamped.
                    if (t < mplayer.NaturalDuration.TimeSpan)
                        sb.Seek(t);
                }
            }
            else if (sender == btnMediaBackward)
            {
                if (mplayer.NaturalDuration.HasTimeSpan)
                {
                    // The backward step is 5 s, or a quarter of the length for videos under 20 s.
                    int v = 5;
                    if (mplayer.NaturalDuration.TimeSpan.TotalSeconds < 20)
                        v = (int)(mplayer.NaturalDuration.TimeSpan.TotalSeconds / 4);
                    TimeSpan t = sb.GetCurrentTime().Subtract(new TimeSpan(0, 0, v));
                    // A step that would reach or pass the start is ignored instead of seeking to
                    // zero.
                    if(t.Ticks>0)
                        sb.Seek(t);
                }
            }
            else if (sender == btnStretch)
            {
                // Toggles between the whole frame visible (Uniform) and the space filled with
                // cropping (UniformToFill).
                if (mplayer.Stretch == System.Windows.Media.Stretch.Uniform)
                    mplayer.Stretch = System.Windows.Media.Stretch.UniformToFill;
                else
                    mplayer.Stretch = System.Windows.Media.Stretch.Uniform;
            }
        }

        /// <summary>
        /// Updates the play button icon when the timeline's state changes: play at the end of the
        /// video, pause while it plays.
        /// </summary>
        private void MediaTimeline_Changed_1(object sender, EventArgs e)
        {
            Storyboard sb = mplayer.Resources["vsb"] as Storyboard;
            if (sb == null)
                return;

            if (sb.GetCurrentState() == System.Windows.Media.Animation.ClockState.Filling)
                (btnMediaPlay.Content as Image).Source = this.Resources["imgPlay"] as BitmapImage;
            else if (sb.GetCurrentState() == System.Windows.Media.Animation.ClockState.Active)
                (btnMediaPlay.Content as Image).Source = this.Resources["imgPause"] as BitmapImage;
        }

        /// <summary>
        /// Seeks to the clicked fraction of the slider's width: a click at 25% of a 2-minute video
        /// seeks to 30 s.
        /// </summary>
        private void slider_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Storyboard sb = mplayer.Resources["vsb"] as Storyboard;
                Point p = e.MouseDevice.GetPosition(slider);

                double prct = p.X / slider.ActualWidth;
                // Any failure here, such as a duration not known yet, is swallowed and the click
                // does nothing.
                sb.Seek(new TimeSpan(0, 0, 0, 0, (int)(prct * mplayer.NaturalDuration.TimeSpan.TotalMilliseconds)));
            }
            catch (Exception)
            { }
        }
        
        /// <summary>
        /// Reads the selected image's EXIF GPS tags and opens Bing Maps on that position; images
        /// without the tags show a "no GPS data" message.
        /// </summary>
        private void btnOpenMap_Click(object sender, RoutedEventArgs e)
        {
            ListBox lb = MainWindow.instance.lbFiles;

            // Uses the list box selection, which navigation keeps equal to the displayed entry.
            FSFile fsf = lb.Items[lb.SelectedIndex] as FSFile;

            if (fsf == null)
                return;
            try
            {
                // The image is loaded without colour management or data validation, since only its
                // property items are read.
                using (FileStream fs = File.OpenRead(fsf.fullname))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs, false, false))
                {
                    // EXIF GPS tags 1 and 2 are the latitude reference and value, and 3 and 4 the
                    // longitude reference and value.
                    float lat = gpsToFloat(img.GetPropertyItem(1), img.GetPropertyItem(2));
                    float longi = gpsToFloat(img.GetPropertyItem(3), img.GetPropertyItem(4));

                    // Number formatting follows the current culture, so a decimal comma is
                    // replaced with the point the URL needs.
                    string url = "https://www.bing.com/maps/default.aspx"
                         + "?cp=" + (lat).ToString().Replace(',', '.') + "~" + (longi).ToString().Replace(',', '.')
                         + "&lvl=18&style=h&sp=point." + lat.ToString().Replace(',', '.') + "_" + longi.ToString().Replace(',', '.') + "_";

                    Utils.OpenWebBrowser(url);
                }
            }
            catch (System.ArgumentException)
            {
                // GetPropertyItem throws ArgumentException when a tag is missing, which ends up
                // here.
                System.Windows.MessageBox.Show(UI.getText("NOGPSDATA"), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Converts an EXIF GPS value of three rationals (degrees, minutes, seconds as numerator
        /// and denominator pairs) into signed decimal degrees, using the reference letter for the
        /// sign.
        /// </summary>
        private float gpsToFloat(System.Drawing.Imaging.PropertyItem pRef, System.Drawing.Imaging.PropertyItem pVal)
        {
            // Each rational is two unsigned 32-bit integers, read in order at byte offsets 0 to
            // 20.
            uint d0 = BitConverter.ToUInt32(pVal.Value, 0);
            uint d1 = BitConverter.ToUInt32(pVal.Value, 4);
            float val = d0 / (float)d1;

            uint m0 = BitConverter.ToUInt32(pVal.Value, 8);
            uint m1 = BitConverter.ToUInt32(pVal.Value, 12);
            float min = m0 / (float)m1;

            uint s0 = BitConverter.ToUInt32(pVal.Value, 16);
            uint s1 = BitConverter.ToUInt32(pVal.Value, 20);
            float sec = s0 / (float)s1;

            // For example, 48/1, 51/1 and 30/1 give 48 + 51/60 + 30/3600 ≈ 48.8583.
            float f = (val + min / 60 + (sec / 3600));
            // South and West references turn the result negative, as decimal degrees expect.
            string pC = Encoding.ASCII.GetString(new byte[] { pRef.Value[0] });
            if (pC == "S" || pC == "W") f *= -1.0f;

            return f;
        }

       
    }
}
