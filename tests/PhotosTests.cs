/*
 * Checks the gallery page. Saved pairs are listed in number order, and a pair with a missing
 * picture is removed from storage when the gallery opens. Samples open on the main page with a
 * "count" query string and in the view chosen earlier. Each pair is opened through Opened, which
 * returns to the gallery so the next selection starts from the list.
 */
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using _3DPhotoMaker;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.GamerServices;
using PhoneHost;
using Xunit;

namespace Tests
{
    public class PhotosTests
    {
        /// <summary>
        /// These are the same file names and colours that MainPageTests writes, so whichever class
        /// runs first leaves identical pictures.
        /// </summary>
        private static readonly string Left = Phone.Picture("left", 480, 640, Phone.Rgb(200, 40, 40), Phone.Rgb(90, 200, 90));
        private static readonly string Right = Phone.Picture("right", 480, 640, Phone.Rgb(30, 120, 200), Phone.Rgb(10, 60, 100));

        /// <summary>
        /// Selecting an entry must land on MainPage; the pair's number is read from the query
        /// string before tapping photos goes back to the list.
        /// </summary>
        private static string Opened(Host host, int index)
        {
            host.Run("select PhotoList " + index);
            Assert.IsType<MainPage>(host.Page);
            string count = host.Page.NavigationContext.QueryString["count"];
            host.Run("tap photos");
            return count;
        }

        [Fact]
        public void TheGalleryListsTheSavedPairsOldestFirstAndOpensTheOneSelected()
        {
            Phone.Install();
            Host host = Phone.Start();
            // The full version lets twelve saves pass the three-photo trial limit; the saved pairs
            // are numbered 0 to 11, and a thirteenth pair, number 12, is made but not saved.
            Guide.IsTrialMode = false;
            for (int i = 0; i < 12; i++)
            {
                host.MakePair(Left, Right);
                host.Run("tap save");
            }
            host.MakePair(Left, Right);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Removing only the right picture of pair 1 leaves that pair incomplete.
                store.DeleteFile("Photos/My 3D Photos/3DPhotoMakerRight1.jpg");
            }

            // Pair 1 is incomplete and goes; pair 12, made but not saved, is left out.
            host.Run("tap photos");
            // The eleven entries are pairs 0 and 2 to 11; pair 12 still has a thumbnail though it
            // was never saved.
            Assert.Equal(11, ((ListBox)host.Page.FindName("PhotoList")).Items.Count);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.False(store.FileExists("Thumbnails/My 3D Photos/3DPhotoMakerThumbnail1.jpg"));
                Assert.False(store.FileExists("Photos/My 3D Photos/3DPhotoMakerLeft1.jpg"));
                Assert.True(store.FileExists("Thumbnails/My 3D Photos/3DPhotoMakerThumbnail12.jpg"));
            }
            // Entry 1 opens pair 2 because pair 1 is gone, and entry 10 opens pair 11.
            Assert.Equal("0", Opened(host, 0));
            Assert.Equal("2", Opened(host, 1));
            Assert.Equal("11", Opened(host, 10));
        }

        [Fact]
        public void ASampleOpensWithoutDeleteOrSaveInTheStoredView()
        {
            Phone.Install();
            Host host = Phone.Start();
            // Pair 0 is made and not saved; sample 0 has its number but is not that pair.
            host.MakePair(Left, Right);
            host.Run("tap photos");
            Assert.Equal(5, ((ListBox)host.Page.FindName("SampleList")).Items.Count);
            // Sample 0 gets count 0, the number of the unsaved pair, yet menu item 0 and icon
            // button 1 stay disabled and the picture is the plain 480 by 640 size.
            host.Run("select SampleList 0");
            Assert.Equal("0", host.Page.NavigationContext.QueryString["count"]);
            Assert.False(((ApplicationBarMenuItem)host.Page.ApplicationBar.MenuItems[0]).IsEnabled);
            Assert.False(((ApplicationBarIconButton)host.Page.ApplicationBar.Buttons[1]).IsEnabled);
            Assert.Equal(480, host.Shown("Photo").PixelWidth);
            Assert.Equal(640, host.Shown("Photo").PixelHeight);

            // After the stereogram is chosen, sample 4 opens at 640 by 853 with the Stereogram
            // button disabled, so the stored view applies to samples too.
            host.Run("tap Stereogram", "tap photos", "select SampleList 4");
            Assert.False(((Button)host.Page.FindName("Stereogram")).IsEnabled);
            Assert.Equal(640, host.Shown("Photo").PixelWidth);
            Assert.Equal(853, host.Shown("Photo").PixelHeight);
        }
    }
}
