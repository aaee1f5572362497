/*
 * Fills two lists when the page is built: the user's saved 3D photos, taken from the thumbnail
 * folder, and five bundled samples. A thumbnail is listed only when both its left and right images
 * exist. Otherwise the thumbnail and any remaining half of the pair are deleted. ShownFileNames
 * follows PhotoList's item order, so a selected index maps back to a photo number that is passed
 * to MainPage as count. Samples pass their index plus isSample.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace _3DPhotoMaker
{
    public partial class Photos : PhoneApplicationPage
    {

        /// <summary>
        /// Every thumbnail name in the folder, sorted numerically by the number GetFileNumber
        /// extracts. int.Parse throws if that remainder is not a number.
        /// </summary>
        string[] FileNames;

        /// <summary>
        /// Holds one entry per PhotoList item, in the same order, so item i's file is entry i.
        /// </summary>
        List<string> ShownFileNames = new List<string>();

        // Constructor
        public Photos()
        {
            InitializeComponent();
            // Queued to the dispatcher, so the store is read after the constructor has returned.
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                using (IsolatedStorageFile isStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isStore.DirectoryExists(Path.Combine("Thumbnails", "My 3D Photos")))
                    {


                        // Numeric ordering puts Thumbnail10 after Thumbnail9, which string
                        // ordering would not.
                        FileNames = isStore.GetFileNames(Path.Combine(Path.Combine("Thumbnails", "My 3D Photos"), "*.*")).OrderBy(fileName => int.Parse(GetFileNumber(fileName))).ToArray();
                        
                        
                        int ct = FileNames.Count();
                        
                        
                        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

                        // While lastSaved is false a pair is being written, and the newest
                        // thumbnail is skipped. The names are ordered by their number, which puts
                        // that file last. With no files the count becomes -1, and the loop does
                        // not run.
                        if ((settings.Contains("lastSaved")) && !(bool)(settings["lastSaved"]))
                        {
                            ct = FileNames.Count()-1;
                        }




                        for (int i = 0; i < ct; i++)
                        {

                            string fileNumber = GetFileNumber(FileNames[i]);

                            // A thumbnail is shown only when both halves of its pair exist.
                            if (isStore.FileExists(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerLeft" + fileNumber + ".jpg")) && (isStore.FileExists(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerRight" + fileNumber + ".jpg"))))
                            {
                                using (var stream = isStore.OpenFile(Path.Combine(Path.Combine("Thumbnails", "My 3D Photos"), FileNames[i]), FileMode.Open))
                                {
                                    BitmapImage thumb = new BitmapImage();
                                    thumb.SetSource(stream);


                                    PhotoList.Items.Add(thumb);
                                    ShownFileNames.Add(FileNames[i]);
                                }
                            }
                            else
                            {
                                // An incomplete pair is removed entirely: the thumbnail here and
                                // whichever image half remains below.
                                isStore.DeleteFile(Path.Combine(Path.Combine("Thumbnails", "My 3D Photos"), FileNames[i]));
                                
                                
                                if (isStore.FileExists(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerLeft" + fileNumber + ".jpg")))
                                {
                                    isStore.DeleteFile(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerLeft" + fileNumber + ".jpg"));
                                }
                                if (isStore.FileExists(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerRight" + fileNumber + ".jpg")))
                                {
                                    isStore.DeleteFile(Path.Combine(Path.Combine("Photos", "My 3D Photos"), "3DPhotoMakerRight" + fileNumber + ".jpg"));
                                }

                                
                            }
                        }
                    }
                }

                // Sample thumbnails sample0 to sample4 are loaded from the app package, not from
                // isolated storage.
                for (int i = 0; i < 5; i++)
                {
                    BitmapImage thumb = new BitmapImage(new Uri("Samples/sample" + i + "Thumbnail.jpg", UriKind.Relative));
                    SampleList.Items.Add(thumb);
                }

            });
        }

        /// <summary>
        /// Strips the thumbnail prefix, then TrimEnd removes any trailing '.', 'j', 'p' or 'g'
        /// characters. Digits are never trimmed, so 3DPhotoMakerThumbnail12.jpg gives "12".
        /// </summary>
        private static string GetFileNumber(string fileName)
        {
            if (fileName.StartsWith("3DPhotoMakerThumbnail"))
            {
                fileName = fileName.Substring("3DPhotoMakerThumbnail".Length);
            }
            return fileName.TrimEnd(".jpg".ToCharArray());
        }

        private void PhotoList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex indexes ShownFileNames, whose order matches PhotoList.
            string fileNumber = GetFileNumber(ShownFileNames[PhotoList.SelectedIndex]);
            NavigationService.Navigate(new Uri("/MainPage.xaml?count=" + fileNumber, UriKind.Relative));
        }

        private void SampleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sample's list index, 0 to 4, is passed as count together with isSample=true.
            string fileNumber = SampleList.SelectedIndex.ToString();
            NavigationService.Navigate(new Uri("/MainPage.xaml?count=" + fileNumber + "&isSample=true", UriKind.Relative));
        }

    }
}
