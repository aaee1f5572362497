/*
 * Lets the user pick a left and a right photo from the phone library, trims each to a centered 3:4
 * portrait, and saves them as a numbered pair with a square thumbnail in isolated storage. One
 * shared PhotoChooserTask serves both picks, and the isLeftImage flag set by the button handlers
 * tells photoSelectionCompleted which bitmap and preview to fill. The save button stays disabled
 * until both picks succeed, so Make3DPhoto_Click can rely on wbmpLeft and wbmpRight being set.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;

namespace _3DPhotoMaker
{
    public partial class Album : PhoneApplicationPage
    {
        PhotoChooserTask photoChooserTask;
        BitmapImage bmp;
        WriteableBitmap wbmpLeft;
        WriteableBitmap wbmpRight;
        /// <summary>
        /// isLeftImage must be set before the chooser opens, and the OK flags are never reset on
        /// this page.
        /// </summary>
        bool isLeftImage, leftImageOK, rightImageOK;
        public Album()
        {
            InitializeComponent();
            photoChooserTask = new PhotoChooserTask();
            photoChooserTask.Completed += new EventHandler<PhotoResult>(photoSelectionCompleted);
            // Stays off until photoSelectionCompleted has accepted both images.
            Make3DPhoto.IsEnabled = false;
        }

        private void LeftImage_Click(object sender, RoutedEventArgs e)
        {
            isLeftImage = true;
            photoChooserTask.Show();
        }

        private void RIghtImage_Click(object sender, RoutedEventArgs e)
        {
            isLeftImage = false;
            photoChooserTask.Show();
        }

        private void Make3DPhoto_Click(object sender, RoutedEventArgs e)
        {

            using (IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!ISF.DirectoryExists(Path.Combine("Thumbnails", "My 3D Photos")))
                {
                    ISF.CreateDirectory(Path.Combine("Thumbnails", "My 3D Photos"));
                }
                // count names this pair's files and is read but not changed here, so a later save
                // with the same value overwrites them, because FileMode.Create truncates existing
                // files.
                int count;
                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                if (!settings.Contains("countPhotos"))
                {
                    settings.Add("countPhotos", 0);
                    count = 0;
                }
                else
                    count = (int)settings["countPhotos"];
                WriteableBitmap thumbnail;
                // For a 480x640 portrait, rotating 270 gives 640x480, resizing to height 130 gives
                // 173x130 (the width is truncated), the crop from x=(173-130)/2=21 keeps the
                // centered 130x130 square, and rotating 90 turns it back.
                thumbnail = wbmpLeft.Rotate(270);
                thumbnail = thumbnail.Resize((thumbnail.PixelWidth * 130 / thumbnail.PixelHeight), 130, WriteableBitmapExtensions.Interpolation.Bilinear);
                thumbnail = thumbnail.Crop((thumbnail.PixelWidth * 130 / thumbnail.PixelHeight - 130) / 2, 0, 130, 130);
                thumbnail = thumbnail.Rotate(90);
                using (IsolatedStorageFileStream ISFS = ISF.OpenFile(Path.Combine(Path.Combine("Thumbnails", "My 3D Photos"), "3DPhotoMakerThumbnail" + count + ".jpg"), FileMode.Create))
                {
                    thumbnail.SaveJpeg(ISFS, thumbnail.PixelWidth, thumbnail.PixelHeight, 0, 100);
                }

                if (!ISF.DirectoryExists(Path.Combine("Photos", "My 3D Photos")))
                {
                    ISF.CreateDirectory(Path.Combine("Photos", "My 3D Photos"));
                }

                // lastSaved is reset to false and the settings are persisted before the full-size
                // images are written.
                if (!settings.Contains("lastSaved"))
                {
                    settings.Add("lastSaved", false);
                }
                else
                    settings["lastSaved"] = false;

                settings.Save();
                using (IsolatedStorageFileStream ISFS = ISF.OpenFile(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerLeft" + count + ".jpg"), FileMode.Create))
                {
                    wbmpLeft.SaveJpeg(ISFS, wbmpLeft.PixelWidth, wbmpLeft.PixelHeight, 0, 100);
                }
                using (IsolatedStorageFileStream ISFS = ISF.OpenFile(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerRight" + count + ".jpg"), FileMode.Create))
                {
                    wbmpRight.SaveJpeg(ISFS, wbmpRight.PixelWidth, wbmpRight.PixelHeight, 0, 100);
                }
                // MainPage receives the stored setting value, which is the same number used in the
                // file names above.
                NavigationService.Navigate(new Uri("/MainPage.xaml?count=" + settings["countPhotos"], UriKind.RelativeOrAbsolute));
            }

        }

        void photoSelectionCompleted(object sender, PhotoResult e)
        {
            // A cancelled or failed pick leaves the earlier image and its flag as they were.
            if (e.TaskResult == TaskResult.OK)
            {
                bmp = new BitmapImage();
                bmp.SetSource(e.ChosenPhoto);
                // The stream can be disposed here because SetSource has already decoded it into
                // bmp.
                e.ChosenPhoto.Dispose();
                
                if (isLeftImage)
                {

                    wbmpLeft = new WriteableBitmap(bmp);
                    // A landscape photo is turned a quarter turn, so every image is portrait
                    // before cropping.
                    if (bmp.PixelHeight < bmp.PixelWidth)
                    {
                        wbmpLeft = wbmpLeft.Rotate(90);
                    }
                    // Crops to a centered 3:4 width-to-height ratio. A 1000x1000 image is too
                    // wide, so it keeps width 1000*480/640=750 from x=125. A 600x1000 image is too
                    // tall, so it keeps height 600*640/480=800 from y=100. An exact 0.75 is left
                    // uncropped.
                    if ((float)wbmpLeft.PixelWidth / wbmpLeft.PixelHeight > 0.75f)
                    {
                        wbmpLeft = wbmpLeft.Crop((wbmpLeft.PixelWidth - wbmpLeft.PixelHeight * 480 / 640) / 2, 0, wbmpLeft.PixelHeight * 480 / 640, wbmpLeft.PixelHeight);
                    }
                    else
                        if ((float)wbmpLeft.PixelWidth / wbmpLeft.PixelHeight < 0.75f)
                        {
                            wbmpLeft = wbmpLeft.Crop(0, (wbmpLeft.PixelHeight - wbmpLeft.PixelWidth * 640 / 480) / 2, wbmpLeft.PixelWidth, wbmpLeft.PixelWidth * 640 / 480);
                        }
                    Image1.Source = wbmpLeft;
                    leftImageOK = true;
                }
                else
                {
                    wbmpRight = new WriteableBitmap(bmp);
                    // Uses the same rotation and centered 3:4 crop as the left image.
                    if (bmp.PixelHeight < bmp.PixelWidth)
                    {
                        wbmpRight = wbmpRight.Rotate(90);
                    }
                    if ((float)wbmpRight.PixelWidth / wbmpRight.PixelHeight > 0.75f)
                    {
                        wbmpRight = wbmpRight.Crop((wbmpRight.PixelWidth - wbmpRight.PixelHeight * 480 / 640) / 2, 0, wbmpRight.PixelHeight * 480 / 640, wbmpRight.PixelHeight);
                    }
                    else
                        if ((float)wbmpRight.PixelWidth / wbmpRight.PixelHeight < 0.75f)
                        {
                            wbmpRight = wbmpRight.Crop(0, (wbmpRight.PixelHeight - wbmpRight.PixelWidth * 640 / 480) / 2, wbmpRight.PixelWidth, wbmpRight.PixelWidth * 640 / 480);
                        }
                    Image2.Source = wbmpRight;
                    rightImageOK = true;
                }
                // The button turns on once both picks have succeeded, in either order.
                if (leftImageOK && rightImageOK)
                {
                    Make3DPhoto.IsEnabled = true;
                }
            }
        }
    }

}
