/*
 * Drives the primary camera to take two shots in a row, a left image and a right image, and saves
 * them as a numbered pair with a thumbnail. Page_Loaded creates the camera and wires its events,
 * the preview gestures and the hardware shutter keys. Camera_Initialized applies the stored
 * resolution and flash choices and only then enables input. Tap, hold and shutter handlers start
 * focus or capture, and isCaptureCompleted keeps taps and holds from starting a second capture.
 * The first shot is shown rotated as a guide, and the second disposes the camera, writes both
 * rotated images under the countPhotos number, and navigates to MainPage with that number.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Devices;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Media;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using Microsoft.Xna.Framework;
using System.Windows.Navigation;
using System.Windows.Interop;

namespace _3DPhotoMaker
{
    public partial class Camera : PhoneApplicationPage
    {

        /// <summary>
        /// Created in Page_Loaded and disposed as soon as the right image arrives.
        /// </summary>
        private PhotoCamera camera;

        /// <summary>
        /// Stays false until Camera_Initialized has applied the stored settings, and every input
        /// handler does nothing while it is false.
        /// </summary>
        private bool cameraInitialized;

        /// <summary>
        /// Set to true by tap or hold so that Camera_AutoFocusCompleted takes the picture, and set
        /// to false by a half-press, which only focuses.
        /// </summary>
        private bool capture;

        /// <summary>
        /// Starts true and is false from each CaptureImage call until CaptureCompleted fires. Only
        /// tap and hold check it, and the shutter key does not.
        /// </summary>
        private bool isCaptureCompleted;

        /// <summary>
        /// True while a focus started here is pending, so the shutter press and release know to
        /// cancel it.
        /// </summary>
        private bool isFocus;

        /// <summary>
        /// Holds the first shot unrotated until the second shot arrives, then is rotated and saved
        /// as the left file.
        /// </summary>
        private BitmapImage LeftImage;

        private BitmapImage RightImage;

        /// <summary>
        /// While true, an arriving full image is treated as the left image and an arriving
        /// thumbnail is saved. It stays true until both have been handled for the first shot.
        /// </summary>
        private Boolean isFirstImage;

        /// <summary>
        /// This flag and isLeftImageCaptured are set by the two first-shot handlers, which can run
        /// in either order, and whichever runs second clears isFirstImage.
        /// </summary>
        private Boolean isThumbnailCaptured;

        private Boolean isLeftImageCaptured;

        // Constructor
        public Camera()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(Page_Loaded);
            // The focus indicator stays hidden until a focus actually starts.
            Focus.Visibility = System.Windows.Visibility.Collapsed;


        }



        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            this.camera = new Microsoft.Devices.PhotoCamera(Microsoft.Devices.CameraType.Primary);

            this.cameraInitialized = false;

            this.capture = false;

            this.isCaptureCompleted = true;

            this.isFocus = false;

            this.camera.Initialized += Camera_Initialized;

            this.camera.CaptureImageAvailable += Camera_CaptureImageAvailable;

            this.camera.CaptureThumbnailAvailable += Camera_CaptureThumbnailAvailable;


            this.camera.AutoFocusCompleted += Camera_AutoFocusCompleted;

            this.camera.CaptureCompleted += camera_CaptureCompleted;

            // Shows the live camera feed through the page's video brush.
            cameraViewBrush.SetSource(camera);




            // The preview is turned by the same 90 degrees that Rotate(90) later applies to the
            // saved images, so what is saved matches what was framed.
            this.cameraViewBrushTransform.Rotation = 90d;

            // Tap and hold on the preview both run the same focus-then-capture logic.
            GestureListener listener = GestureService.GetGestureListener(cameraView);

            listener.Tap += new EventHandler<GestureEventArgs>(listener_Tap);

            listener.Hold += new EventHandler<GestureEventArgs>(listener_Hold);

            // These are static events. OnNavigatedFrom removes them when the page is left.
            Microsoft.Devices.CameraButtons.ShutterKeyHalfPressed += this.CameraButtons_ShutterKeyHalfPressed;

            Microsoft.Devices.CameraButtons.ShutterKeyPressed += this.CameraButtons_ShutterKeyPressed;

            Microsoft.Devices.CameraButtons.ShutterKeyReleased += this.CameraButtons_ShutterKeyReleased;

            this.LeftImage = new BitmapImage();
            this.RightImage = new BitmapImage();

            // Resets the sequence so that the next image taken is the left one.
            isFirstImage = true;
            isThumbnailCaptured = false;
            isLeftImageCaptured = false;

        }

        private void Camera_Initialized(object sender, CameraOperationCompletedEventArgs e)
        {

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

            // The stored Resolution is an index into AvailableResolutions, and ElementAt throws if
            // the index is out of range for this camera.
            if (settings.Contains("Resolution"))
            {
                camera.Resolution = camera.AvailableResolutions.ElementAt((int)settings["Resolution"]);
            }

            // The stored FlashMode is an index into the supported modes only, counted in the order
            // Off, On, Auto, RedEyeReduction. For example, if On is unsupported, a stored 1
            // selects Auto. If no supported mode matches the index, the flash mode is left
            // unchanged.
            if (settings.Contains("FlashMode"))
            {
                int ct = 0;

                if (camera.IsFlashModeSupported(FlashMode.Off))
                {
                    if (ct == (int)settings["FlashMode"])
                    {
                        camera.FlashMode = FlashMode.Off;
                    }
                    ct++;
                }
                if (camera.IsFlashModeSupported(FlashMode.On))
                {
                    if (ct == (int)settings["FlashMode"])
                    {
                        camera.FlashMode = FlashMode.On;
                    }
                    ct++;
                }
                if (camera.IsFlashModeSupported(FlashMode.Auto))
                {
                    if (ct == (int)settings["FlashMode"])
                    {
                        camera.FlashMode = FlashMode.Auto;
                    }
                    ct++;

                }
                if (camera.IsFlashModeSupported(FlashMode.RedEyeReduction))
                {
                    if (ct == (int)settings["FlashMode"])
                    {
                        camera.FlashMode = FlashMode.RedEyeReduction;
                    }
                }

            }



            // Set last, so no tap or key press can capture before the settings above are applied.
            cameraInitialized = true;
        }


        private void Camera_CaptureImageAvailable(object sender, ContentReadyEventArgs e)
        {

            // Bitmaps and page controls can only be touched on the UI thread, so all of the work
            // is queued to the dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                Focus.Visibility = System.Windows.Visibility.Collapsed;
                if (isFirstImage)
                {
                    LeftImage.SetSource(e.ImageStream);

                    // Prompts the user for the second shot.
                    ImageSide.Text = "Right Image";

                    WriteableBitmap BMP;
                    // A second bitmap is decoded from the same stream, read again from its
                    // start, to make the rotated guide image. LeftImage is kept unrotated until it
                    // is saved.
                    BitmapImage tmpLeftImage = new BitmapImage();
                    e.ImageStream.Seek(0, SeekOrigin.Begin);
                    tmpLeftImage.SetSource(e.ImageStream);
                    BMP = new WriteableBitmap(tmpLeftImage);


                    // The rotated copy goes into Ghost, which shows the left shot as a guide for
                    // framing the right one.
                    BMP = BMP.Rotate(90);
                    Ghost.Source = BMP;

                    isLeftImageCaptured = true;

                    // If the thumbnail has not been handled yet, its handler clears isFirstImage
                    // instead, so a thumbnail always gets saved for the pair.
                    if (isThumbnailCaptured)
                    {
                        isFirstImage = false;
                    }
                }
                else
                {

                    // The camera is released before saving, so no further captures happen on this
                    // page.
                    camera.Dispose();
                    ImageSide.Text = "Loading ...";


                    RightImage.SetSource(e.ImageStream);

                    using (IsolatedStorageFile isStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!isStore.DirectoryExists(Path.Combine("Photos", "My 3D Photos")))
                        {
                            isStore.CreateDirectory(Path.Combine("Photos", "My 3D Photos"));
                        }



                        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

                        // countPhotos is read here but not changed. Its value names the left file,
                        // the right file and the thumbnail.
                        if (!settings.Contains("countPhotos"))
                        {
                            settings.Add("countPhotos", 0);
                        }

                        // While lastSaved is false, Photos treats the newest thumbnail as a pair
                        // still being written. App's launch handler sets an existing flag back to
                        // true.
                        if (!settings.Contains("lastSaved"))
                        {
                            settings.Add("lastSaved", false);
                        }
                        else
                        {
                            settings["lastSaved"] = false;
                        }

                        // Saving now makes the false flag persist even if the app stops before
                        // both files are written.
                        settings.Save();

                        WriteableBitmap BMP;
                        // This is the same number the thumbnail handler used, so with countPhotos
                        // 3 the files are 3DPhotoMakerLeft3.jpg, 3DPhotoMakerRight3.jpg and
                        // 3DPhotoMakerThumbnail3.jpg.
                        int c=(int)settings["countPhotos"];


                        BMP = new WriteableBitmap(LeftImage);

                        // Rotated before saving so the stored orientation matches the rotated
                        // preview.
                        BMP = BMP.Rotate(90);

                        using (var ImageStream = isStore.OpenFile(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerLeft" + c + ".jpg"), FileMode.Create))
                        {
                            // Written at the full rotated size with orientation 0 and quality 100.
                            BMP.SaveJpeg(ImageStream, BMP.PixelWidth, BMP.PixelHeight, 0, 100);
                        }



                        BMP = new WriteableBitmap(RightImage);

                        BMP = BMP.Rotate(90);

                        using (var ImageStream = isStore.OpenFile(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerRight" + c + ".jpg"), FileMode.Create))
                        {
                            BMP.SaveJpeg(ImageStream, BMP.PixelWidth, BMP.PixelHeight, 0, 100);
                        }


                        // MainPage receives the pair's number in the count query value.
                        NavigationService.Navigate(new Uri("/MainPage.xaml?count="+settings["countPhotos"], UriKind.Relative));

                    }
                }
                // The stream is disposed after either branch.
                e.ImageStream.Dispose();
            });

        }

        private void Camera_CaptureThumbnailAvailable(object sender, ContentReadyEventArgs e)
        {


            // Thumbnails of the second shot skip the save, because isFirstImage is already false,
            // but their stream is still disposed.
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {

                if (isFirstImage)
                {

                    using (IsolatedStorageFile isStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!isStore.DirectoryExists(Path.Combine("Thumbnails", "My 3D Photos")))
                        {
                            isStore.CreateDirectory(Path.Combine("Thumbnails", "My 3D Photos"));
                        }

                        int c;

                        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

                        // A missing countPhotos counts as 0, which matches the value the image
                        // handler adds later.
                        if (settings.Contains("countPhotos"))
                        {
                            c = (int)settings["countPhotos"];
                        }
                        else
                        {
                            c = 0;
                        }



                        WriteableBitmap BMP;

                        BitmapImage tmpThumb = new BitmapImage();

                        tmpThumb.SetSource(e.ImageStream);

                        BMP = new WriteableBitmap(tmpThumb);



                        // Scales to a height of 130 and keeps the aspect ratio with integer
                        // division. For example, 640x480 becomes 640*130/480 = 173 wide by 130
                        // high.
                        BMP = BMP.Resize(tmpThumb.PixelWidth * 130 / tmpThumb.PixelHeight, 130, WriteableBitmapExtensions.Interpolation.Bilinear);

                        // Cuts a centred 130x130 square. For the 173-wide example, x = (173-130)/2
                        // = 21.
                        BMP = BMP.Crop((tmpThumb.PixelWidth * 130 / tmpThumb.PixelHeight - 130) / 2, 0, 130, 130);

                        BMP = BMP.Rotate(90);




                        // The number in the name is what Photos parses to sort the thumbnails and
                        // find the matching pair.
                        using (var ImageStream = isStore.OpenFile(Path.Combine(Path.Combine("Thumbnails", "My 3D Photos"), "3DPhotoMakerThumbnail" + c + ".jpg"), FileMode.Create))
                        {
                            BMP.SaveJpeg(ImageStream, BMP.PixelWidth, BMP.PixelHeight, 0, 100);
                        }

                        isThumbnailCaptured = true;

                        if (isLeftImageCaptured)
                        {
                            isFirstImage = false;
                        }
                    }
                }
                e.ImageStream.Dispose();
            });
        }




        private void Camera_AutoFocusCompleted(object sender, CameraOperationCompletedEventArgs e)
        {

            // capture is true only when a tap or hold started this focus. A half-press focus ends
            // here without a picture.
            if (capture)
            {

                camera.CaptureImage();
                // Stays false until CaptureCompleted. While it is false, a tap or hold does
                // nothing.
                isCaptureCompleted = false;


            }

            // Clearing it stops the shutter press or release from cancelling a focus that has
            // already finished.
            isFocus = false;
        }



        void listener_Tap(Object sender, GestureEventArgs e)
        {
            if (cameraInitialized)
            {
                // Focus is skipped when it is not supported, and the picture is taken at once. A
                // tap while a capture is still in progress does nothing.
                if ((camera.IsFocusSupported) && ((isCaptureCompleted)))
                {
                    camera.Focus();
                    isFocus = true;
                    Focus.Visibility = System.Windows.Visibility.Visible;
                    capture = true;


                }
                else if (isCaptureCompleted)
                {
                    camera.CaptureImage();
                    isCaptureCompleted = false;
                }
            }
        }


        /// <summary>
        /// Behaves exactly like a tap.
        /// </summary>
        void listener_Hold(Object sender, GestureEventArgs e)
        {
            if (cameraInitialized)
            {
                if ((camera.IsFocusSupported) && (isCaptureCompleted))
                {
                    camera.Focus();
                    isFocus = true;
                    Focus.Visibility = System.Windows.Visibility.Visible;
                    capture = true;
                }

                else if (isCaptureCompleted)
                {
                    camera.CaptureImage();
                    isCaptureCompleted = false;
                }

            }
        }

        /// <summary>
        /// Focuses only, with capture false, so completing the focus does not take a picture, and
        /// nothing happens on cameras without focus support.
        /// </summary>
        private void CameraButtons_ShutterKeyHalfPressed(object sender, EventArgs e)
        {
            if (cameraInitialized)
            {
                if (camera.IsFocusSupported)
                {
                    camera.Focus();

                    isFocus = true;
                    Focus.Visibility = System.Windows.Visibility.Visible;
                    capture = false;
                }

            }
        }

        /// <summary>
        /// A full press captures without checking isCaptureCompleted.
        /// </summary>
        private void CameraButtons_ShutterKeyPressed(object sender, EventArgs e)
        {

            if (cameraInitialized)
            {
                Focus.Visibility = System.Windows.Visibility.Collapsed;
                // isFocus is cleared when autofocus completes. A half-press that is still focusing
                // is cancelled before the capture.
                if (isFocus)
                {
                    camera.CancelFocus();
                    isFocus = false;

                }
                camera.CaptureImage();
                isCaptureCompleted = false;
            }

        }

        /// <summary>
        /// Releasing without a full press cancels any pending focus and takes no picture.
        /// </summary>
        private void CameraButtons_ShutterKeyReleased(object sender, EventArgs e)
        {

            if (cameraInitialized)
            {
                Focus.Visibility = System.Windows.Visibility.Collapsed;
                if (isFocus)
                {
                    camera.CancelFocus();
                    isFocus = false;

                }
            }

        }
        /// <summary>
        /// Re-enables tap and hold captures.
        /// </summary>
        private void camera_CaptureCompleted(object sender, CameraOperationCompletedEventArgs e)
        {
            isCaptureCompleted = true;
        }

        /// <summary>
        /// CameraButtons events are static, so without detaching them they would keep referencing
        /// this page and keep calling its handlers after it is left.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            Microsoft.Devices.CameraButtons.ShutterKeyHalfPressed -= this.CameraButtons_ShutterKeyHalfPressed;

            Microsoft.Devices.CameraButtons.ShutterKeyPressed -= this.CameraButtons_ShutterKeyPressed;

            Microsoft.Devices.CameraButtons.ShutterKeyReleased -= this.CameraButtons_ShutterKeyReleased;
        }




    }
}
