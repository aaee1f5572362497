/*
 * Shows a stereo pair of photos as one of three 3D views: a red-cyan anaglyph built pixel by
 * pixel, a stereogram with both images turned and stacked, or a wigglegram that swaps the two
 * images on a timer. OnNavigatedTo reads the pair number from the query string, loads the pair
 * from isolated storage or from bundled sample files, adds the delete and export menu items, and
 * renders the mode kept under the "3DModeSelected" setting. Anaglyph and stereogram renders are
 * cached in fields; if an image has no pixel size yet, the render sets a waiting flag and
 * ImageOpened finishes it later. The constructor may start a one-time camera probe that stores
 * supported resolutions and flash modes in application settings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Linq;
using System.Windows.Media.Animation;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Devices;

namespace _3DPhotoMaker
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// The stereo pair. Stored pairs are filled in place through SetSource, while samples
        /// replace these with new instances that load from a relative URI.
        /// </summary>
        BitmapImage LeftImage, RightImage;
        /// <summary>
        /// Drives the wigglegram by swapping the shown image on each tick.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Which image the wigglegram shows now; timer_Tick flips it on each tick.
        /// </summary>
        bool isLeftImage;
        /// <summary>
        /// Set when a render was asked for before both images had pixel sizes; ImageOpened reads
        /// them to finish that render.
        /// </summary>
        bool isAnaglyphWaiting, isStereogramWaiting;
        /// <summary>
        /// Cached renders of the current pair, cleared whenever a pair is loaded, so switching
        /// modes back and forth does not rebuild them.
        /// </summary>
        WriteableBitmap anaglyph, stereogram;
        /// <summary>
        /// Used only for the one-time probe of camera capabilities, and disposed once that probe
        /// has run.
        /// </summary>
        PhotoCamera _camera;
        /// <summary>
        /// Built up by Camera_Initialized as space-separated text before being stored in settings.
        /// </summary>
        string resolutions = "";
        string flashModes = "";
        string ModeSelected;
        /// <summary>
        /// Pair number taken from the "count" query value; it is part of every file name this page
        /// opens, deletes or exports.
        /// </summary>
        string count;

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            LeftImage = new BitmapImage();
            RightImage = new BitmapImage();

            timer = new DispatcherTimer();
            // At 175 ms per tick a full left-right-left swing takes 350 ms.
            timer.Interval = TimeSpan.FromMilliseconds(175);
            timer.Tick += new EventHandler(timer_Tick);

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // The probe runs only while either stored capability string is missing, so after one
            // successful run no camera is opened on later visits.
            if (!settings.Contains("SupportedResolutions") || !settings.Contains("SupportedFlashModes"))
            {
                _camera = new PhotoCamera(CameraType.Primary);
                _camera.Initialized += new EventHandler<CameraOperationCompletedEventArgs>(Camera_Initialized);
                cameraViewBrush.SetSource(_camera);
            }

            // The mode buttons stay off until a pair is loaded and OnNavigatedTo turns on the ones
            // that are not the current mode.
            Anaglyph.IsEnabled = false;
            Stereogram.IsEnabled = false;
            Wigglegram.IsEnabled = false;

            // Button index 1 is the save button; it is turned on only for the newest capture that
            // has not been saved yet.
            ApplicationBarIconButton SaveAppBarButton = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            SaveAppBarButton.IsEnabled = false;
        }

        /// <summary>
        /// Does nothing but clear the back stack when no "count" value is given, so the page opens
        /// empty with only the base menu.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            count = "";
            // TryGetValue leaves this null when the key is absent, and the check further down
            // relies on that null to tell a stored pair from a sample.
            string isSample = ""; 

            if (NavigationContext.QueryString.TryGetValue("count", out count))
            {
                // The delete and export items are inserted ahead of the three base items only when
                // the menu is still in its base state, so index 0 becomes delete and index 1
                // export; OnBackKeyPress and delete_Click remove those two again.
                if (ApplicationBar.MenuItems.Count == 3)
                {
                    ApplicationBarMenuItem album = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
                    ApplicationBarMenuItem settingsItem = ApplicationBar.MenuItems[1] as ApplicationBarMenuItem;
                    ApplicationBarMenuItem about = ApplicationBar.MenuItems[2] as ApplicationBarMenuItem;
                    ApplicationBar.MenuItems.Clear();

                    ApplicationBarMenuItem delete = new ApplicationBarMenuItem();
                    delete.Text = "删除";
                    ApplicationBar.MenuItems.Add(delete);
                    delete.Click += new EventHandler(this.delete_Click);

                    ApplicationBarMenuItem export = new ApplicationBarMenuItem();
                    export.Text = "导出";
                    ApplicationBar.MenuItems.Add(export);
                    export.Click += new EventHandler(this.export_Click);

                    ApplicationBar.MenuItems.Add(album);
                    ApplicationBar.MenuItems.Add(settingsItem);
                    ApplicationBar.MenuItems.Add(about);
                }

                if (!NavigationContext.QueryString.TryGetValue("isSample", out isSample))
                {
                    using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // With count "5" this looks for Photos/My 3D Photos/3DPhotoMakerLeft5.jpg,
                        // and the right image below uses the same number.
                        if (isoStore.FileExists(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerLeft" + count + ".jpg")))
                        {
                            using (var sourceStream = isoStore.OpenFile(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerLeft" + count + ".jpg"), System.IO.FileMode.Open))
                            {
                                LeftImage.SetSource(sourceStream);
                            }
                            using (var sourceStream = isoStore.OpenFile(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerRight" + count + ".jpg"), System.IO.FileMode.Open))
                            {
                                RightImage.SetSource(sourceStream);
                            }
                        }
                        else
                        {
                            // With no stored left image the method returns here, so no mode is
                            // rendered and the back stack is left as it is.
                            return;
                        }
                    }
                }
                else
                {
                    // Only the left sample is requested here; ImageOpened requests the right one
                    // after the left has opened.
                    LeftImage = new BitmapImage(new Uri("Samples/sample" + count + "Left.jpg", UriKind.Relative));

                    // None makes the image start loading at once instead of waiting until it is
                    // displayed, so ImageOpened can fire for it.
                    LeftImage.CreateOptions = BitmapCreateOptions.None;
                    LeftImage.ImageOpened += new EventHandler<RoutedEventArgs>(ImageOpened);

                    Photo.Source = LeftImage;

                    // Samples cannot be deleted, so the delete item at index 0 is turned off.
                    ApplicationBarMenuItem DeleteMenuItem = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
                    DeleteMenuItem.IsEnabled = false;
                }

                Anaglyph.Visibility = System.Windows.Visibility.Visible;
                Stereogram.Visibility = System.Windows.Visibility.Visible;
                Wigglegram.Visibility = System.Windows.Visibility.Visible;

                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                // On first use the mode defaults to anaglyph; the mode handlers only overwrite
                // this key, so it has to exist from here on.
                if (!settings.Contains("3DModeSelected"))
                {
                    settings.Add("3DModeSelected", "anaglyph");
                }
                settings.Save();

                ModeSelected = settings["3DModeSelected"].ToString();

                // Clearing the caches makes the render below use the pair just loaded instead of a
                // previous one.
                anaglyph = null;
                stereogram = null;

                ApplicationBarMenuItem exportMenuItem = ApplicationBar.MenuItems[1] as ApplicationBarMenuItem;
                // A stored value other than the three names matches no case, so nothing is
                // rendered and the buttons keep their earlier states.
                switch (ModeSelected)
                {
                    case "anaglyph":
                        {
                            Anaglyph.IsEnabled = false;
                            Stereogram.IsEnabled = true;
                            Wigglegram.IsEnabled = true;
                            exportMenuItem.IsEnabled = true;                     
                            Anaglyph3DPhoto();
                            break;
                        }
                    case "stereogram":
                        {
                            Anaglyph.IsEnabled = true;
                            Stereogram.IsEnabled = false;
                            Wigglegram.IsEnabled = true;
                            exportMenuItem.IsEnabled = true;
                            Stereogram3DPhoto();
                            break;
                        }
                    case "wigglegram":
                        {
                            Anaglyph.IsEnabled = true;
                            Stereogram.IsEnabled = true;
                            Wigglegram.IsEnabled = false;
                            // Export handles only anaglyph and stereogram images, so it is turned
                            // off for the animated mode.
                            exportMenuItem.IsEnabled = false;
                            Wigglegram3DPhoto();
                            break;
                        }
                }

                // This pair is the newest capture and has not been saved yet. The app bar save
                // button is offered for it, and the menu delete is turned off. A sample is never
                // that pair, even when its number is the same.
                if (settings.Contains("countPhotos") && settings.Contains("lastSaved") && count == settings["countPhotos"].ToString() && ((bool)settings["lastSaved"] == false) && isSample == null)
                {
                    ApplicationBarIconButton SaveAppBarButton = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                    SaveAppBarButton.IsEnabled = true;
                    ApplicationBarMenuItem DeleteMenuItem = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
                    DeleteMenuItem.IsEnabled = false;
                }
            }
            // Emptying the back stack makes the back key leave the app from here once no pair is
            // shown, instead of returning to the page that opened this one.
            while (NavigationService.CanGoBack)
            {
                NavigationService.RemoveBackEntry();
            }
        }

        /// <summary>
        /// The first back press only closes the shown pair: it clears the view, stops any
        /// wigglegram and removes the delete and export items, then cancels navigation. A later
        /// press with nothing shown goes back normally.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (Photo.Source != null)
            {
                Photo.Source = null;
                Anaglyph.IsEnabled = false;
                Stereogram.IsEnabled = false;
                Wigglegram.IsEnabled = false;
                timer.Stop();
                // Removing index 0 twice drops delete and then export, which returns the menu to
                // the three base items that OnNavigatedTo checks for.
                ApplicationBar.MenuItems.RemoveAt(0);
                ApplicationBar.MenuItems.RemoveAt(0);
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        private void camera_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Camera.xaml", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Writes no image file: it checks the trial limit, then marks the newest capture as kept
        /// by moving the photo counter past it.
        /// </summary>
        private void save_Click(object sender, EventArgs e)
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoStore.DirectoryExists(Path.Combine("Thumbnails", "My 3D Photos")))
                {
                    string[] files = isoStore.GetFileNames(Path.Combine(Path.Combine("Thumbnails", "My 3D Photos"), "*.*"));
                    // More than three thumbnails means four or more are stored, so in trial mode
                    // the save is refused and the marketplace page is offered.
                    if (files.Count() > 3 && Guide.IsTrialMode)
                    {
                        MessageBoxResult result = MessageBox.Show("In trial version you can save only 3 Photos, you want to buy the full version?", "Buy Full Version", MessageBoxButton.OKCancel);
                        if (result == MessageBoxResult.OK)
                        {
                            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                            marketplaceDetailTask.Show();
                        }
                        return;
                    }
                }
            }
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // Only the pair whose number equals countPhotos is counted as saved; saving any other
            // pair does nothing.
            if (settings.Contains("countPhotos") && settings.Contains("lastSaved") && count == settings["countPhotos"].ToString())
            {
                // Moving the counter on means the next capture gets a new number, and setting
                // lastSaved makes OnNavigatedTo stop offering save for this pair.
                settings["countPhotos"] = (int)settings["countPhotos"] + 1;
                settings["lastSaved"] = true;
                settings.Save();
                ApplicationBarIconButton SaveAppBarButton = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                SaveAppBarButton.IsEnabled = false;
                ApplicationBarMenuItem DeleteMenuItem = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
                DeleteMenuItem.IsEnabled = true;
                MessageBox.Show("您的3D图片已经保存到我的图片里,点击 文件夹图标查看您的3D图片或例图");
            }
        }

        private void album_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Album.xaml", UriKind.RelativeOrAbsolute));
        }

        private void photos_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Photos.xaml", UriKind.RelativeOrAbsolute));
        }

        private void help_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Help.xaml", UriKind.RelativeOrAbsolute));
        }

        private void settings_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.RelativeOrAbsolute));
        }

        private void about_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Each of the three mode handlers switches the buttons, stores the chosen mode so the next
        /// visit opens in it, and renders that mode.
        /// </summary>
        private void Anaglyph_Click(object sender, RoutedEventArgs e)
        {
            Anaglyph.IsEnabled = false;
            Stereogram.IsEnabled = true;
            Wigglegram.IsEnabled = true;
            // Stops a running wigglegram so its ticks do not replace the anaglyph that is about to
            // be shown.
            timer.Stop();

            ApplicationBarMenuItem exportMenuItem = ApplicationBar.MenuItems[1] as ApplicationBarMenuItem;
            exportMenuItem.IsEnabled = true;

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains("3DModeSelected"))
            {
                settings["3DModeSelected"] = "anaglyph";
            }
            settings.Save();

            Anaglyph3DPhoto();
        }

        private void Stereogram_Click(object sender, RoutedEventArgs e)
        {
            Anaglyph.IsEnabled = true;
            Stereogram.IsEnabled = false;
            Wigglegram.IsEnabled = true;
            timer.Stop();

            ApplicationBarMenuItem exportMenuItem = ApplicationBar.MenuItems[1] as ApplicationBarMenuItem;
            exportMenuItem.IsEnabled = true;

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains("3DModeSelected"))
            {
                settings["3DModeSelected"] = "stereogram";
            }
            settings.Save();

            Stereogram3DPhoto();
        }

        private void Wigglegram_Click(object sender, RoutedEventArgs e)
        {
            Anaglyph.IsEnabled = true;
            Stereogram.IsEnabled = true;
            Wigglegram.IsEnabled = false;

            ApplicationBarMenuItem exportMenuItem = ApplicationBar.MenuItems[1] as ApplicationBarMenuItem;
            exportMenuItem.IsEnabled = false;

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains("3DModeSelected"))
            {
                settings["3DModeSelected"] = "wigglegram";
            }
            settings.Save(); 

            Wigglegram3DPhoto();
        }

        /// <summary>
        /// Builds the anaglyph once per loaded pair and caches it. If either image has no width
        /// yet, it only sets the waiting flag and ImageOpened calls it again after loading.
        /// </summary>
        private void Anaglyph3DPhoto()
        {
            if (anaglyph == null)
            {
                if (LeftImage.PixelWidth == 0 || RightImage.PixelWidth == 0)
                {
                    isAnaglyphWaiting = true;
                    return;
                }
                // The output takes the left image's size, and the right image is stretched to that
                // size when the two differ, so each pixel position exists in both.
                WriteableBitmap bitmap = new WriteableBitmap(LeftImage.PixelWidth, LeftImage.PixelHeight);
                WriteableBitmap LeftWBmp = new WriteableBitmap(LeftImage);
                WriteableBitmap RightWBmp = new WriteableBitmap(RightImage);
                if (LeftWBmp.PixelWidth != RightWBmp.PixelWidth || LeftWBmp.PixelHeight != RightWBmp.PixelHeight)
                {
                    RightWBmp = RightWBmp.Resize(LeftWBmp.PixelWidth, LeftWBmp.PixelHeight, WriteableBitmapExtensions.Interpolation.Bilinear);
                }

                Color c = new Color();
                // Weights are in thousandths: each output channel is a weighted sum of both
                // inputs' channels divided by 1000, so 1000 means the full value of one channel.
                int[,] Redness = new int[3, 3];
                int[,] Cyanity = new int[3, 3];

                // The left image adds only its red to the output red channel.
                Redness[0, 0] = 1000;
                Redness[0, 1] = 0;
                Redness[0, 2] = 0;
                Redness[1, 0] = 0;
                Redness[1, 1] = 0;
                Redness[1, 2] = 0;
                Redness[2, 0] = 0;
                Redness[2, 1] = 0;
                Redness[2, 2] = 0;

                //Cyan Stereo 
                Cyanity[0, 0] = 0;
                Cyanity[0, 1] = 0;
                Cyanity[0, 2] = 0;
                Cyanity[1, 0] = 0;
                Cyanity[1, 1] = 1000;
                Cyanity[1, 2] = 0;
                Cyanity[2, 0] = 0;
                Cyanity[2, 1] = 0;
                Cyanity[2, 2] = 1000;

                // GetPixel and SetPixel are called once per pixel, so the time taken grows with
                // the pixel count of the left image.
                for (int i = 0; i < bitmap.PixelWidth; i++)
                {
                    for (int j = 0; j < bitmap.PixelHeight; j++)
                    {
                        var colorL = LeftWBmp.GetPixel(i, j);
                        var colorR = RightWBmp.GetPixel(i, j);

                        // These weights give red from the left image and green and blue from the
                        // right: left (200,50,10) with right (30,120,240) gives (200,120,240).
                        c.R = (byte)(((colorL.R) * Redness[0, 0] + (colorL.G) * Redness[0, 1] + (colorL.B) * Redness[0, 2] + (colorR.R) * Cyanity[0, 0] + (colorR.G) * Cyanity[0, 1] + (colorR.B) * Cyanity[0, 2]) / 1000);
                        c.G = (byte)(((colorL.R) * Redness[1, 0] + (colorL.G) * Redness[1, 1] + (colorL.B) * Redness[1, 2] + (colorR.R) * Cyanity[1, 0] + (colorR.G) * Cyanity[1, 1] + (colorR.B) * Cyanity[1, 2]) / 1000);
                        c.B = (byte)(((colorL.R) * Redness[2, 0] + (colorL.G) * Redness[2, 1] + (colorL.B) * Redness[2, 2] + (colorR.R) * Cyanity[2, 0] + (colorR.G) * Cyanity[2, 1] + (colorR.B) * Cyanity[2, 2]) / 1000);
                        // Fully opaque, whatever the alpha of the sources.
                        c.A = 255;

                        bitmap.SetPixel(i, j, c);
                    }
                }
                anaglyph = bitmap;
                Photo.Source = anaglyph;
            }
            else
            {
                Photo.Source = anaglyph;
            }
        }

        /// <summary>
        /// Builds the stereogram once per loaded pair and caches it, with the same waiting rule as
        /// the anaglyph.
        /// </summary>
        private void Stereogram3DPhoto()
        {
            if (stereogram == null)
            {
                if (LeftImage.PixelWidth == 0 || RightImage.PixelWidth == 0)
                {
                    isStereogramWaiting = true;
                    return;
                }
                // Width is the left image's height and the height keeps that ratio again: for an
                // 800x600 left image the output is 600 wide and 600*600/800 = 450 high, with
                // halves of 225 rows.
                WriteableBitmap bitmap = new WriteableBitmap(LeftImage.PixelHeight, LeftImage.PixelHeight * LeftImage.PixelHeight / LeftImage.PixelWidth);
                WriteableBitmap LeftWBmp = new WriteableBitmap(LeftImage);
                WriteableBitmap RightWBmp = new WriteableBitmap(RightImage);
                // The left image is turned by 90 degrees, giving 600x800 in the example, and a
                // centred band is copied into the top half: it starts at (800-225)/2 = 287 with
                // integer division and is 225 rows high.
                bitmap.Blit(new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight / 2), LeftWBmp.Rotate(90), new Rect(0, (LeftImage.PixelWidth - (bitmap.PixelHeight / 2)) / 2, bitmap.PixelWidth, (bitmap.PixelHeight / 2)));
                // The right image fills the bottom half in the same way, with its band centred on
                // its own width.
                bitmap.Blit(new Rect(0, (bitmap.PixelHeight / 2), bitmap.PixelWidth, (bitmap.PixelHeight / 2)), RightWBmp.Rotate(90), new Rect(0, (RightImage.PixelWidth - (bitmap.PixelHeight / 2)) / 2, bitmap.PixelWidth, (bitmap.PixelHeight / 2)));

                stereogram = bitmap;
                Photo.Source = stereogram;
            }
            else
            {
                Photo.Source = stereogram;
            }
        }

        /// <summary>
        /// Shows the left image first and starts the swaps; the button stays off because this mode
        /// is now active.
        /// </summary>
        private void Wigglegram3DPhoto()
        {
            Photo.Source = LeftImage;
            isLeftImage = true;
            timer.Start();
            Wigglegram.IsEnabled = false;
        }

        /// <summary>
        /// Alternates the view between the two images on every tick until a mode handler, the back
        /// key or delete stops the timer.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (isLeftImage)
            {
                Photo.Source = RightImage;
                isLeftImage = false;
            }
            else
            {
                Photo.Source = LeftImage;
                isLeftImage = true;
            }
        }

        /// <summary>
        /// Runs once the probe camera is ready. It stores the capabilities it finds and adds
        /// defaults only for keys that are still missing, so settings the user already changed are
        /// kept.
        /// </summary>
        private void Camera_Initialized(object sender, CameraOperationCompletedEventArgs e)
        {
            // Each resolution is written as "WxH " with a trailing space, for example "640x480
            // 1280x720 ".
            for (int i = 0; i < _camera.AvailableResolutions.Count(); i++)
            {
                string resolution = _camera.AvailableResolutions.ElementAt(i).Width + "x"
                                  + _camera.AvailableResolutions.ElementAt(i).Height + " ";
                resolutions += resolution;
            }

                // Flash modes are tested in a fixed order, and each supported one is added with a
                // trailing space.
                if (_camera.IsFlashModeSupported(FlashMode.Off))
                {
                    flashModes += "Off ";
                }
                if (_camera.IsFlashModeSupported(FlashMode.On))
                {
                    flashModes += "On ";
                }
                if (_camera.IsFlashModeSupported(FlashMode.Auto))
                {
                    flashModes += "Auto ";
                }
                if (_camera.IsFlashModeSupported(FlashMode.RedEyeReduction))
                {
                    flashModes += "RedEyeReduction ";
                }

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                        
            if (!settings.Contains("SupportedResolutions"))
            {
                settings.Add("SupportedResolutions", resolutions);
            }
                        
            if (!settings.Contains("SupportedFlashModes"))
            {
                settings.Add("SupportedFlashModes", flashModes);
            }
                        
            if (!settings.Contains("Resolution"))
            {
                // The default resolution index is 1 when there are at least two resolutions: 4
                // resolutions give 1, 2 give 1, and 1 gives 0.
                if (_camera.AvailableResolutions.Count() - 1 > 1)
                {
                    settings.Add("Resolution", 1);
                }
                else
                {
                    settings.Add("Resolution", _camera.AvailableResolutions.Count() - 1);
                }
            }
                        
            if (!settings.Contains("FlashMode"))
            {
                // The default flash setting is stored as the index 0.
                settings.Add("FlashMode", 0);
            }
                    
                settings.Save();
            // The camera is released once its values are saved; the page does not use it again.
            _camera.Dispose();
        }

        /// <summary>
        /// After confirmation it closes the pair like the back key does and deletes the pair's
        /// thumbnail and both photo files from isolated storage.
        /// </summary>
        private void delete_Click(object sender, EventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("您确定您要删除这张3D图片吗?", "删除3D图片", MessageBoxButton.OKCancel);
                
            if (result == MessageBoxResult.OK)
            {
                Photo.Source = null;
                Anaglyph.IsEnabled = false;
                Stereogram.IsEnabled = false;
                Wigglegram.IsEnabled = false;
                timer.Stop();
                // Drops the delete and export items, as in OnBackKeyPress, so the menu matches the
                // base state again.
                ApplicationBar.MenuItems.RemoveAt(0);
                ApplicationBar.MenuItems.RemoveAt(0);

                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The thumbnail is deleted without an existence check, while each photo file
                    // is deleted only if it exists.
                    isoStore.DeleteFile(Path.Combine(Path.Combine("Thumbnails", "My 3D Photos"), "3DPhotoMakerThumbnail" + count + ".jpg"));
                    if (isoStore.FileExists(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerLeft" + count + ".jpg")))
                    {
                        isoStore.DeleteFile(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerLeft" + count + ".jpg"));
                    }
                    if (isoStore.FileExists(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerRight" + count + ".jpg")))
                    {
                        isoStore.DeleteFile(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerRight" + count + ".jpg"));
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes the current anaglyph or stereogram to the phone's picture library; trial mode
        /// offers the marketplace page instead.
        /// </summary>
        private void export_Click(object sender, EventArgs e)
        {
            if (Guide.IsTrialMode)
            {
                MessageBoxResult result = MessageBox.Show("In trial version you can not export Photos, you want to buy the full version?", "Buy Full Version", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                    marketplaceDetailTask.Show();
                }
                return;
            }
 
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains("3DModeSelected"))
            {
                ModeSelected = settings["3DModeSelected"].ToString();
                // Nothing is written while the view's render is not made yet, as when a sample is
                // still loading or the pair's files were missing.
                if ((ModeSelected == "anaglyph" && anaglyph == null) || (ModeSelected == "stereogram" && stereogram == null))
                {
                    return;
                }
 
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Renders go to a temporary file first, because the library save reads the
                    // picture from a stream.
                    if (!isoStore.FileExists("Temp"))
                    {
                        isoStore.CreateDirectory("Temp");
                    }
 
                    if (ModeSelected == "anaglyph")
                    {
                        // Create replaces any earlier temporary file; the JPEG keeps the render's
                        // full size, with orientation 0 and quality 100.
                        using (IsolatedStorageFileStream stream = isoStore.OpenFile(Path.Combine("Temp", "3DPhotoMakerAnaglyph.jpg"), System.IO.FileMode.Create))
                        {
                            anaglyph.SaveJpeg(stream, anaglyph.PixelWidth, anaglyph.PixelHeight, 0, 100);
                        }
                        // The file is reopened for reading after the write stream is closed, so
                        // the library gets the complete JPEG from its start.
                        using (IsolatedStorageFileStream stream = isoStore.OpenFile(Path.Combine("Temp", "3DPhotoMakerAnaglyph.jpg"), System.IO.FileMode.Open, FileAccess.Read))
                        {
                            MediaLibrary mediaLibrary = new MediaLibrary();
                            // The picture name carries the pair number, so exporting the same pair
                            // twice uses the same name.
                            mediaLibrary.SavePicture("3DPhotoMaker" + count + ".jpg", stream);
                        }
                    }
 
                    if (ModeSelected == "stereogram")
                    {
                        using (IsolatedStorageFileStream stream = isoStore.OpenFile(Path.Combine("Temp", "3DPhotoMakerStereogram.jpg"), System.IO.FileMode.Create))
                        {
                            stereogram.SaveJpeg(stream, stereogram.PixelWidth, stereogram.PixelHeight, 0, 100);
                        }
                        using (IsolatedStorageFileStream stream = isoStore.OpenFile(Path.Combine("Temp", "3DPhotoMakerStereogram.jpg"), System.IO.FileMode.Open, FileAccess.Read))
                        {
                            MediaLibrary mediaLibrary = new MediaLibrary();
                            mediaLibrary.SavePicture("3DPhotoMaker" + count + ".jpg", stream);
                        }
                    }
                    MessageBox.Show("您的3D图片已经保存到相册的 保存的图片里");
                }
            }
        }

        /// <summary>
        /// Handles ImageOpened for the sample images only. The first call comes from the left image
        /// and requests the right one; the second, with both sized, finishes whichever render was
        /// waiting.
        /// </summary>
        private void ImageOpened(object sender, RoutedEventArgs e)
        {
            if (LeftImage.PixelWidth != 0 && RightImage.PixelWidth != 0)
                {
                // If both flags are set the anaglyph wins, and the stereogram is not rendered
                // here.
                if (isAnaglyphWaiting)
                {
                    Anaglyph3DPhoto();
                }
                else if (isStereogramWaiting)
                {
                    Stereogram3DPhoto();
                }
            }
            else if (LeftImage.PixelWidth != 0)
            {
                // The right sample is requested only after the left has opened, with the same
                // immediate-load option and the same handler.
                RightImage = new BitmapImage(new Uri("Samples/sample" + count + "Right.jpg", UriKind.Relative));

                RightImage.CreateOptions = BitmapCreateOptions.None;
                RightImage.ImageOpened += new EventHandler<RoutedEventArgs>(ImageOpened);

                // Shows the right image while it loads; a finished anaglyph or stereogram replaces
                // it in the view.
                Photo.Source = RightImage;
            }
        }
    }
}
