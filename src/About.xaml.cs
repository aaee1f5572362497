/*
 * Handles the about page's buttons, each opening a phone task: the marketplace detail page, the
 * review page, a pre-addressed support e-mail, or a marketplace search. The buy button's caption
 * is chosen in the constructor from the trial-mode flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace _3DPhotoMaker
{
    public partial class About : PhoneApplicationPage
    {
        // Constructor
        public About()
        {
            this.InitializeComponent();

            // The caption is set only here, once per page instance, so it reflects the trial state
            // at the moment the page was built.
            if (Guide.IsTrialMode) {
                Buy.Content = "buy full version";
            } else {
                Buy.Content = "检查更新";
            }
        }

        private void Buy_Click(object sender, RoutedEventArgs e)
        {

            var task = new MarketplaceDetailTask();
            task.Show();
        }

        private void Rate_Click(object sender, RoutedEventArgs e)
        {

            var task = new MarketplaceReviewTask();
            task.Show();
        }

        private void Support_Click(object sender, RoutedEventArgs e)
        {

            // The task only opens a filled-in draft, and the user still decides whether to send
            // it.
            var task = new EmailComposeTask()
            {
                To = "contact@studio.example",
                Subject = "3D Photo Maker",
            };
            task.Show();
        }

        private void More_Click(object sender, RoutedEventArgs e)
        {

            var task = new MarketplaceSearchTask()
            {
                SearchTerms = "Sample Studio",
            };
            task.Show();
        }


    }
}
