/*
 * Builds a settings page listing camera resolutions and flash modes, read as space-separated
 * strings from isolated application settings, and stores the chosen index for each back into those
 * settings. The constructor fills both lists and restores saved selections. The two selection
 * handlers save a new index only after a tap has set the shared tapped flag, so selections made
 * during construction are not written back.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace _3DPhotoMaker
{
    public partial class Settings : PhoneApplicationPage
    {
        public Settings()
        {
            this.InitializeComponent();

            IsolatedStorageSettings isoSettings = IsolatedStorageSettings.ApplicationSettings;

            if (isoSettings.Contains("SupportedResolutions"))
            {
                // The last entry is removed below, so a value like "640x480 1280x720 " gives two
                // items once its trailing empty entry is dropped.
                string[] resolutions = isoSettings["SupportedResolutions"].ToString().Split(' ');
                foreach (string resolution in resolutions)
                {
                    Resolutions.Items.Add(resolution);
                }
                Resolutions.Items.RemoveAt(Resolutions.Items.Count - 1);

                if (isoSettings.Contains("Resolution"))
                {
                    // Setting SelectedIndex raises Resolutions_SelectionChanged, but tapped is
                    // still false, so nothing is written back.
                    Resolutions.SelectedIndex = (int)isoSettings["Resolution"];
                }

                isoSettings.Save();
            }

            if (isoSettings.Contains("SupportedFlashModes"))
            {
                string[] flashModes = isoSettings["SupportedFlashModes"].ToString().Split(' ');
                foreach (string flashMode in flashModes)
                {
                    FlashModes.Items.Add(flashMode);
                }
                FlashModes.Items.RemoveAt(FlashModes.Items.Count - 1);

                if (isoSettings.Contains("FlashMode"))
                {
                    FlashModes.SelectedIndex = (int)isoSettings["FlashMode"];
                }

                isoSettings.Save();
            }
        }

        private void Resolutions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tapped)
            {
                IsolatedStorageSettings isoSettings = IsolatedStorageSettings.ApplicationSettings;

                // Only an existing key is updated; if "Resolution" was never stored, the choice is
                // not kept, though Save still runs.
                if (isoSettings.Contains("Resolution"))
                {
                    isoSettings["Resolution"] = Resolutions.SelectedIndex;
                }

                isoSettings.Save();

                // Index 2 and above, the third entry onward, triggers the slow-generation warning.
                if (Resolutions.SelectedIndex > 1)
                {
                    MessageBox.Show("Higher resolutions will take longer to generate a 3D Photo");
                }
            }
        }

        private void FlashModes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tapped)
            {
                IsolatedStorageSettings isoSettings = IsolatedStorageSettings.ApplicationSettings;

                if (isoSettings.Contains("FlashMode"))
                {
                    isoSettings["FlashMode"] = FlashModes.SelectedIndex;
                }

                isoSettings.Save();
            }
        }

        /// <summary>
        /// Tap sets this to true and nothing resets it, so it stays true for the rest of the page's
        /// life.
        /// </summary>
        private bool tapped = false;
        private void Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            tapped = true;
        }
    }
}
