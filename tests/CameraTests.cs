/*
 * Tests the camera path: the first start's probe of the camera and the resolutions and flash modes
 * it stores in the settings, pairs taken by tap, hold and the camera key, and the settings page
 * whose choices the next capture uses. Console output returned by Host.Run is matched to count
 * captures and read message boxes, and private fields are read by reflection to reach the pages'
 * camera objects.
 */
using System;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using _3DPhotoMaker;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using PhoneHost;
using Xunit;

namespace Tests
{
    public class CameraTests
    {
        private static readonly Color RedTop = Phone.Rgb(200, 40, 40);
        private static readonly Color GreenBottom = Phone.Rgb(90, 200, 90);
        private static readonly Color BlueTop = Phone.Rgb(30, 120, 200);
        private static readonly Color DarkBottom = Phone.Rgb(10, 60, 100);

        /// <summary>
        /// Reads MainPage's private _camera field by reflection; if that field is renamed, GetField
        /// gives null and this throws instead of returning.
        /// </summary>
        private static object ProbeCamera(Host host)
        {
            return typeof(MainPage).GetField("_camera", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Page);
        }

        [Fact]
        public void TheFirstStartProbesTheCameraAndALaterStartOpensNone()
        {
            Phone.Install();
            Host host = Phone.Start();
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // Each stored list ends in a space, one after each entry, and Resolution 1 picks the
            // second entry, 1280x960.
            Assert.Equal("640x480 1280x960 2048x1536 ", settings["SupportedResolutions"]);
            Assert.Equal("Off On Auto RedEyeReduction ", settings["SupportedFlashModes"]);
            Assert.Equal(1, settings["Resolution"]);
            Assert.Equal(0, settings["FlashMode"]);
            Assert.NotNull(ProbeCamera(host));
            host.Close();
            // After Close, a new start must leave _camera null: only the first start probes.
            Assert.Null(ProbeCamera(Phone.Start()));
        }

        [Fact]
        public void TwoTapsTakeAnUprightPairAndShowItsAnaglyph()
        {
            Phone.Install();
            Host host = Phone.Start();
            PhotoCamera.Scene = Phone.Picture("sceneA", 480, 640, RedTop, GreenBottom);
            host.Run("tap camera");
            // A tap while the capture is in progress takes no picture.
            PhotoCamera camera = (PhotoCamera)typeof(Camera).GetField("camera", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Page);
            // The handler removes itself before tapping, so it taps once, during the first
            // capture, and is not left to tap on the later one.
            EventHandler<ContentReadyEventArgs> tapAgain = null;
            tapAgain = (sender, e) =>
            {
                camera.CaptureThumbnailAvailable -= tapAgain;
                GestureService.GetGestureListener((UIElement)host.Page.FindName("cameraView")).RaiseTap();
            };
            camera.CaptureThumbnailAvailable += tapAgain;
            // Exactly one capture line in the output shows that the tap made while capturing took
            // no picture.
            Assert.Single(Regex.Matches(host.Run("tap cameraView"), "Camera\\] capture"));
            Assert.Equal("Right Image", ((TextBlock)host.Page.FindName("ImageSide")).Text);
            Assert.NotNull(((Image)host.Page.FindName("Ghost")).Source);
            WriteableBitmap thumbnail = Phone.Stored("Thumbnails/My 3D Photos/3DPhotoMakerThumbnail0.jpg");
            Assert.Equal(130, thumbnail.PixelWidth);
            Assert.Equal(130, thumbnail.PixelHeight);

            PhotoCamera.Scene = Phone.Picture("sceneB", 480, 640, BlueTop, DarkBottom);
            host.Run("tap cameraView");
            Assert.IsType<MainPage>(host.Page);
            Assert.Equal("0", host.Page.NavigationContext.QueryString["count"]);
            WriteableBitmap left = Phone.Stored("Photos/My 3D Photos/3DPhotoMakerLeft0.jpg");
            WriteableBitmap right = Phone.Stored("Photos/My 3D Photos/3DPhotoMakerRight0.jpg");
            // 960x1280 matches the default 1280x960 resolution turned upright, so rows 100 and
            // 1200 fall in the scene's top and bottom colours.
            Assert.Equal(960, left.PixelWidth);
            Assert.Equal(1280, left.PixelHeight);
            Phone.Near(RedTop, left.GetPixel(480, 100));
            Phone.Near(GreenBottom, left.GetPixel(480, 1200));
            Phone.Near(DarkBottom, right.GetPixel(480, 1200));
            WriteableBitmap anaglyph = host.Shown("Photo");
            // Red comes from the left picture, green and blue from the right one, at the same
            // points.
            Phone.Near(Phone.Rgb(RedTop.R, BlueTop.G, BlueTop.B), anaglyph.GetPixel(480, 100));
            Phone.Near(Phone.Rgb(GreenBottom.R, DarkBottom.G, DarkBottom.B), anaglyph.GetPixel(480, 1200));
        }

        [Fact]
        public void AHoldAndTheCameraKeyTakePicturesAndAHalfPressOnlyFocuses()
        {
            Phone.Install();
            Host host = Phone.Start();
            // With no scene set, only the page flow and the side label are checked here, not
            // pixels.
            PhotoCamera.Scene = null;
            // A hold on cameraView takes the left picture, shown by the label turning to Right
            // Image.
            host.Run("tap camera", "hold cameraView");
            Assert.Equal("Right Image", ((TextBlock)host.Page.FindName("ImageSide")).Text);
            host.Run("shutter full");
            Assert.IsType<MainPage>(host.Page);

            // The first Camera page has let go of the camera key: its disposed camera is not reached.
            host.Run("tap camera", "shutter half", "shutter release");
            Assert.Equal("Left Image", ((TextBlock)host.Page.FindName("ImageSide")).Text);
            host.Run("shutter full", "shutter release");
            Assert.Equal("Right Image", ((TextBlock)host.Page.FindName("ImageSide")).Text);
            // A half press then a full press takes the right picture and goes back to MainPage.
            host.Run("shutter half", "shutter full");
            Assert.IsType<MainPage>(host.Page);
        }

        [Fact]
        public void SettingsStoreAChoiceOnlyAfterATapAndTheCameraAppliesIt()
        {
            Phone.Install();
            Host host = Phone.Start();
            string shown = host.Run("tap settings", "show");
            Assert.Contains("list Resolutions: 3 items, selected 1 640x480, 1280x960, 2048x1536", shown);
            Assert.Contains("list FlashModes: 4 items, selected 0 Off, On, Auto, RedEyeReduction", shown);
            // A selection made before any tap on the list is not stored: Resolution stays 1.
            host.Run("select Resolutions 0");
            Assert.Equal(1, IsolatedStorageSettings.ApplicationSettings["Resolution"]);

            Assert.Contains("[MessageBox] Higher resolutions will take longer to generate a 3D Photo", host.Run("tap Resolutions", "select Resolutions 2"));
            // After the tap on Resolutions, this selection is stored too, with no tap on
            // FlashModes of its own.
            host.Run("select FlashModes 3");
            Assert.Equal(2, IsolatedStorageSettings.ApplicationSettings["Resolution"]);
            Assert.Equal(3, IsolatedStorageSettings.ApplicationSettings["FlashMode"]);

            // Index 2 of Resolutions and index 3 of FlashModes, as the list lines above show, are
            // the 2048x1536 and RedEyeReduction that the capture reports.
            Assert.Contains("[Camera] capture at 2048x1536, flash RedEyeReduction", host.Run("back", "tap camera", "tap cameraView"));
        }
    }
}
