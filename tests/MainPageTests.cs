/*
 * Drives the main page through PhoneHost under xunit. Each test empties the isolated store, starts
 * the app and builds a pair from two generated JPEGs on the album page. It then taps, waits or
 * answers dialogs and checks the picture shown, the application bar's enabled states, the stored
 * settings and files, and the printed output. Dialog answers must be queued with Phone.Answer
 * before the command that opens the dialog and after any MakePair, because MakePair replaces the
 * console input with the two picture paths. Tests share static state such as Guide.IsTrialMode and
 * the temp JPEGs, which works because the assembly turns off parallel test runs.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.GamerServices;
using PhoneHost;
using Xunit;

namespace Tests
{
    public class MainPageTests
    {
        /// <summary>
        /// Each pair of these colours differs by far more than the 12 that Phone.Near allows in at
        /// least one channel, so a check can tell which picture and which half a pixel came from.
        /// </summary>
        private static readonly Color Red = Phone.Rgb(200, 40, 40);
        private static readonly Color Green = Phone.Rgb(90, 200, 90);
        private static readonly Color Blue = Phone.Rgb(30, 120, 200);
        private static readonly Color Dark = Phone.Rgb(10, 60, 100);

        /// <summary>
        /// Both pictures are 480 by 640, split at row 320, so y = 100 lies in the top colour, where
        /// the left (Red) and right (Blue) pictures differ; static readonly fields write the files
        /// once per class.
        /// </summary>
        private static readonly string Left = Phone.Picture("left", 480, 640, Red, Green);
        private static readonly string Right = Phone.Picture("right", 480, 640, Blue, Dark);

        /// <summary>
        /// Opens and disposes a store handle on each call, so every check reads the store as it is
        /// at that moment.
        /// </summary>
        private static bool Exists(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(path);
            }
        }

        /// <summary>
        /// The cast throws if the bar holds another item type at that index.
        /// </summary>
        private static ApplicationBarMenuItem MenuItem(Host host, int index)
        {
            return (ApplicationBarMenuItem)host.Page.ApplicationBar.MenuItems[index];
        }

        [Fact]
        public void TheStereogramStacksBothPicturesTurnedAndTheViewChosenIsKept()
        {
            Phone.Install();
            Host host = Phone.Start();
            host.MakePair(Left, Right);
            host.Run("tap Stereogram");
            // Each 480 by 640 picture turned a quarter turn is 640 wide; the shown image must be
            // 640 by 853, and the samples sit at x = 100 and 540 on either side of the middle and
            // at y = 200 and 650 in the upper and lower parts.
            WriteableBitmap stereogram = host.Shown("Photo");
            Assert.Equal(640, stereogram.PixelWidth);
            Assert.Equal(853, stereogram.PixelHeight);
            // Turned clockwise, each picture's top is on the right: the left above, the right below.
            Phone.Near(Green, stereogram.GetPixel(100, 200));
            Phone.Near(Red, stereogram.GetPixel(540, 200));
            Phone.Near(Dark, stereogram.GetPixel(100, 650));
            Phone.Near(Blue, stereogram.GetPixel(540, 650));
            host.Close();

            // A second launch with the same pair must open straight in the stereogram: its button
            // is already disabled and the height is again 853, so the chosen view is kept across
            // launches.
            host = Phone.Start();
            host.MakePair(Left, Right);
            Assert.False(((Button)host.Page.FindName("Stereogram")).IsEnabled);
            Assert.Equal(853, host.Shown("Photo").PixelHeight);
        }

        [Fact]
        public void TheWigglegramAlternatesUntilAnotherViewIsChosen()
        {
            Phone.Install();
            Host host = Phone.Start();
            host.MakePair(Left, Right);
            host.Run("tap Wigglegram");
            // While the wigglegram runs, menu item 1 is disabled; the export test clicks that same
            // item to export.
            Assert.False(MenuItem(host, 1).IsEnabled);
            // At (240, 100) the left top is Red and the right top is Blue, so each 175 ms wait
            // flips the frame: Red, Blue, then Red again.
            Phone.Near(Red, host.Shown("Photo").GetPixel(240, 100));
            host.Run("wait 175");
            Phone.Near(Blue, host.Shown("Photo").GetPixel(240, 100));
            host.Run("wait 175");
            Phone.Near(Red, host.Shown("Photo").GetPixel(240, 100));

            // The 400 ms wait spans more than two flips, so an alternation still running would
            // show a wiggle frame; the anaglyph takes red from the left (200) and green and blue
            // from the right (120, 200).
            host.Run("tap Anaglyph", "wait 400");
            Phone.Near(Phone.Rgb(Red.R, Blue.G, Blue.B), host.Shown("Photo").GetPixel(240, 100));
            Assert.True(MenuItem(host, 1).IsEnabled);
        }

        [Fact]
        public void SaveKeepsTheNewestPairAndIsRefusedInTrialPastThreePhotos()
        {
            Phone.Install();
            Host host = Phone.Start();
            host.MakePair(Left, Right);
            // Before any save, menu item 0 is disabled; after a save it is enabled and icon button
            // 1 is disabled for the pair just saved.
            Assert.False(MenuItem(host, 0).IsEnabled);
            Assert.Contains("您的3D图片已经保存到我的图片里", host.Run("tap save"));
            Assert.Equal(1, IsolatedStorageSettings.ApplicationSettings["countPhotos"]);
            Assert.True((bool)IsolatedStorageSettings.ApplicationSettings["lastSaved"]);
            Assert.False(((ApplicationBarIconButton)host.Page.ApplicationBar.Buttons[1]).IsEnabled);
            Assert.True(MenuItem(host, 0).IsEnabled);

            // Each new pair can be saved again; the second and third saves bring countPhotos to 3.
            host.MakePair(Left, Right);
            host.Run("tap save");
            host.MakePair(Left, Right);
            host.Run("tap save");
            host.MakePair(Left, Right);
            // Answering ok to the trial refusal opens the Marketplace details page, and the count
            // stays at 3 because the fourth pair is not saved.
            Phone.Answer("ok");
            string refused = host.Run("tap save");
            Assert.Contains("[MessageBox] Buy Full Version: In trial version you can save only 3 Photos", refused);
            Assert.Contains("[Marketplace] details of this app", refused);
            Assert.Equal(3, IsolatedStorageSettings.ApplicationSettings["countPhotos"]);
        }

        [Fact]
        public void ExportIsRefusedInTrialAndOtherwiseWritesTheViewToTheLibrary()
        {
            Phone.Install();
            // A 960 by 1280 picture makes the first export larger than the later one from the 480
            // by 640 pair, which the overwrite check relies on.
            string large = Phone.Picture("large", 960, 1280, Red, Green);
            Host host = Phone.Start();
            host.MakePair(large, large);
            // In trial the export is refused; with cancel queued the dialog closes and nothing is
            // written to the media library.
            Phone.Answer("cancel");
            string refused = host.Run("tap 导出");
            Assert.Contains("[MessageBox] Buy Full Version: In trial version you can not export Photos", refused);
            Assert.DoesNotContain("[MediaLibrary]", refused);

            // Guide.IsTrialMode is static, so setting it false makes the next tap run as the full
            // version.
            Guide.IsTrialMode = false;
            string exported = host.Run("tap 导出");
            Assert.Contains("您的3D图片已经保存到相册的 保存的图片里", exported);
            // The path is the text after "saved " (six characters) up to the end of that output
            // line; the first export carries the number 0.
            string path = exported.Substring(exported.IndexOf("saved ") + 6).Split('\n')[0];
            Assert.EndsWith(Path.Combine("Saved Pictures", "3DPhotoMaker0.jpg"), path);
            long largeLength = new FileInfo(path).Length;

            // A smaller export after a larger one keeps no tail of the older file.
            host.MakePair(Left, Right);
            Guide.IsTrialMode = false;
            host.Run("tap 导出");
            // Reading the same path shows the second export replaced the first: the file is
            // shorter, and its pixel at (240, 100) is the anaglyph colour (200, 120, 200), as no
            // other view was chosen in this test.
            BitmapImage picture = new BitmapImage();
            using (FileStream file = File.OpenRead(path))
            {
                Assert.True(file.Length < largeLength);
                picture.SetSource(file);
            }
            Phone.Near(Phone.Rgb(Red.R, Blue.G, Blue.B), new WriteableBitmap(picture).GetPixel(240, 100));
            // Removing the file lets the last check prove that the sample export creates none.
            File.Delete(path);

            // Export tapped while a sample still loads writes nothing.
            host.Run("tap photos");
            // The handler clicks menu item 1 as soon as the main page is navigated to, before the
            // sample has loaded; it stays attached for the rest of the test.
            host.App.RootFrame.Navigated += (sender, e) => MenuItem(host, 1).RaiseClick();
            Assert.DoesNotContain("您的3D图片已经保存到相册的 保存的图片里", host.Run("select SampleList 0"));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void DeleteAfterOkRemovesThePairAndCancelKeepsIt()
        {
            Phone.Install();
            Host host = Phone.Start();
            host.MakePair(Left, Right);
            host.Run("tap save");
            // Cancel on the delete confirmation leaves the saved pair's left file and the shown
            // photo in place.
            Phone.Answer("cancel");
            host.Run("tap 删除");
            Assert.True(Exists("Photos/My 3D Photos/3DPhotoMakerLeft0.jpg"));
            Assert.NotNull(((Image)host.Page.FindName("Photo")).Source);

            // With ok, both pictures and the thumbnail numbered 0 are removed, the image is
            // cleared and the bar keeps three menu items.
            Phone.Answer("ok");
            host.Run("tap 删除");
            Assert.False(Exists("Photos/My 3D Photos/3DPhotoMakerLeft0.jpg"));
            Assert.False(Exists("Photos/My 3D Photos/3DPhotoMakerRight0.jpg"));
            Assert.False(Exists("Thumbnails/My 3D Photos/3DPhotoMakerThumbnail0.jpg"));
            Assert.Null(((Image)host.Page.FindName("Photo")).Source);
            Assert.Equal(3, host.Page.ApplicationBar.MenuItems.Count);
        }

        [Fact]
        public void TheFirstBackClearsThePairAndTheNextClosesTheApp()
        {
            Phone.Install();
            Host host = Phone.Start();
            host.MakePair(Left, Right);
            // The first back press only clears the pair, leaving the app open with an empty image
            // and three menu items; the second press closes the app.
            host.Run("back");
            Assert.False(host.Closed);
            Assert.Null(((Image)host.Page.FindName("Photo")).Source);
            Assert.Equal(3, host.Page.ApplicationBar.MenuItems.Count);
            host.Run("back");
            Assert.True(host.Closed);
        }
    }
}
