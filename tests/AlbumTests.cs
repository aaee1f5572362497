/*
 * Tests the album path from start to end: two pictures are chosen through the photo chooser, made
 * into a pair with Make3DPhoto, and the stored left, right and thumbnail files are read back to
 * check their size, crop and colours. Each test calls Phone.Install, starts the app with
 * Phone.Start and the pictures the chooser is to return, then sends taps by element name through
 * Host.Run.
 */
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using _3DPhotoMaker;
using PhoneHost;
using Xunit;

namespace Tests
{
    public class AlbumTests
    {
        private static readonly Color Yellow = Phone.Rgb(250, 250, 0);
        private static readonly Color Blue = Phone.Rgb(0, 0, 250);
        private static readonly Color Green = Phone.Rgb(0, 200, 0);
        private static readonly Color Purple = Phone.Rgb(200, 0, 200);

        /// <summary>
        /// Length in bytes of a file in the app's store, so a rewritten file can be compared with
        /// the one before it.
        /// </summary>
        private static long StoredLength(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (System.IO.Stream stream = store.OpenFile(path, System.IO.FileMode.Open))
            {
                return stream.Length;
            }
        }

        [Fact]
        public void TwoChosenPicturesAreTurnedCroppedAndMadeIntoAPair()
        {
            Phone.Install();
            string landscape = Phone.Picture("landscape", 1000, 900, Yellow, Blue);
            string narrow = Phone.Picture("narrow", 300, 600, Green, Purple);
            // The second chooser answer is "cancel", so the first tap on RIghtImage below comes
            // back with no picture.
            Host host = Phone.Start(landscape, "cancel", narrow);
            host.Run("tap album", "tap LeftImage", "tap RIghtImage");
            Assert.Null(((Image)host.Page.FindName("Image2")).Source);
            Assert.False(((Button)host.Page.FindName("Make3DPhoto")).IsEnabled);

            host.Run("tap RIghtImage", "tap Make3DPhoto");
            Assert.IsType<MainPage>(host.Page);
            Assert.Equal("0", host.Page.NavigationContext.QueryString["count"]);
            // Turned clockwise, the landscape's top is on the right; then cropped across to 3:4.
            WriteableBitmap left = Phone.Stored("Photos/My 3D Photos/3DPhotoMakerLeft0.jpg");
            // Worked size: 1000x900 turned clockwise is 900 wide and 1000 tall; cropping across to
            // 3:4 of the height gives 1000 × 3 / 4 = 750 wide.
            Assert.Equal(750, left.PixelWidth);
            Assert.Equal(1000, left.PixelHeight);
            Phone.Near(Blue, left.GetPixel(100, 500));
            Phone.Near(Yellow, left.GetPixel(650, 500));
            // The narrow one is cropped down to 3:4, centred.
            WriteableBitmap right = Phone.Stored("Photos/My 3D Photos/3DPhotoMakerRight0.jpg");
            // 300 wide gives 300 × 4 / 3 = 400 rows out of 600, so Green is still seen at row 50
            // and Purple at row 350.
            Assert.Equal(300, right.PixelWidth);
            Assert.Equal(400, right.PixelHeight);
            Phone.Near(Green, right.GetPixel(150, 50));
            Phone.Near(Purple, right.GetPixel(150, 350));
            WriteableBitmap thumbnail = Phone.Stored("Thumbnails/My 3D Photos/3DPhotoMakerThumbnail0.jpg");
            Assert.Equal(130, thumbnail.PixelWidth);
            Assert.Equal(130, thumbnail.PixelHeight);
            // The expected colour takes its red from the left picture and its green and blue from
            // the right one, as in a red and cyan anaglyph.
            Phone.Near(Phone.Rgb(Yellow.R, Green.G, Green.B), host.Shown("Photo").GetPixel(650, 100));
        }

        [Fact]
        public void APairMadeAgainUnderTheSameNumberKeepsNoTailOfTheOlderFiles()
        {
            Phone.Install();
            string large = Phone.Picture("large", 1000, 900, Yellow, Blue);
            string small = Phone.Picture("small", 300, 600, Green, Purple);
            Host host = Phone.Start(large, large, small, small);
            host.Run("tap album", "tap LeftImage", "tap RIghtImage", "tap Make3DPhoto");
            long before = StoredLength("Photos/My 3D Photos/3DPhotoMakerLeft0.jpg");

            host.Run("tap album", "tap LeftImage", "tap RIghtImage", "tap Make3DPhoto");
            // The second pair comes from the 300x600 picture, so its left file is smaller; a
            // rewrite that kept the older file's length would make this fail.
            Assert.True(StoredLength("Photos/My 3D Photos/3DPhotoMakerLeft0.jpg") < before);
            Assert.Equal(300, Phone.Stored("Photos/My 3D Photos/3DPhotoMakerRight0.jpg").PixelWidth);
        }
    }
}
