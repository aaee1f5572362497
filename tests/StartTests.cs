/*
 * Checks launch behaviour: a review prompt whose timing depends on how many launches there have
 * been and on the answer given, the lastSaved setting reset on start, and the launchers and text
 * of the About and Help pages. Each launch that counts toward the prompt starts and closes the app
 * with one queued answer line.
 */
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using _3DPhotoMaker;
using PhoneHost;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        /// <summary>
        /// Start queues the answer as the single input line and resets the captured output, so
        /// Phone.Output covers this launch only.
        /// </summary>
        private static string Launch(string answer)
        {
            Host host = Phone.Start(answer);
            host.Close();
            return Phone.Output;
        }

        [Fact]
        public void TheTenthLaunchAsksForAReviewAndOkEndsTheAsking()
        {
            Phone.Install();
            // Launches 1 to 9 get an empty answer line and show no prompt; the tenth, answered ok,
            // prompts and opens the review page, and launches 11 to 20 never prompt again.
            for (int i = 1; i < 10; i++)
            {
                Assert.DoesNotContain("Rate and Review", Launch(""));
            }
            string tenth = Launch("ok");
            Assert.Contains("[MessageBox] Rate and Review: ", tenth);
            Assert.Contains("[Marketplace] rate and review this app", tenth);
            for (int i = 11; i <= 20; i++)
            {
                Assert.DoesNotContain("Rate and Review", Launch("ok"));
            }
        }

        [Fact]
        public void ACancelledReviewIsAskedForAgainAtTheTwentiethLaunch()
        {
            Phone.Install();
            for (int i = 1; i < 10; i++)
            {
                Launch("");
            }
            // With cancel on the tenth launch no Marketplace page opens, and the prompt returns at
            // launch 20, ten launches later.
            string tenth = Launch("cancel");
            Assert.Contains("Rate and Review", tenth);
            Assert.DoesNotContain("[Marketplace]", tenth);
            for (int i = 11; i < 20; i++)
            {
                Assert.DoesNotContain("Rate and Review", Launch(""));
            }
            Assert.Contains("Rate and Review", Launch("cancel"));
        }

        [Fact]
        public void ALaunchSetsAStoredLastSavedBackToTrue()
        {
            Phone.Install();
            Host host = Phone.Start();
            // The setting is changed while the app runs, so only the next start can set it back to
            // true.
            IsolatedStorageSettings.ApplicationSettings["lastSaved"] = false;
            host.Close();
            Phone.Start();
            Assert.True((bool)IsolatedStorageSettings.ApplicationSettings["lastSaved"]);
        }

        [Fact]
        public void AboutShowsEachLauncherWithItsFields()
        {
            Phone.Install();
            Host host = Phone.Start();
            // Each About button prints a line naming the launcher it starts, with its fields.
            host.Run("tap about");
            Assert.IsType<About>(host.Page);
            Assert.Equal("buy full version", ((Button)host.Page.FindName("Buy")).Content);
            Assert.Contains("[Marketplace] details of this app", host.Run("tap Buy"));
            Assert.Contains("[Marketplace] rate and review this app", host.Run("tap Rate"));
            Assert.Contains("[Email] to: contact@studio.example, subject: 3D Photo Maker", host.Run("tap Support"));
            Assert.Contains("[Marketplace] search: Sample Studio", host.Run("tap More"));
        }

        [Fact]
        public void HelpOpensWithItsText()
        {
            Phone.Install();
            Host host = Phone.Start();
            // The show command prints the text of the page that is shown.
            string shown = host.Run("tap help", "show");
            Assert.IsType<Help>(host.Page);
            Assert.Contains("text: Take a 3D photo", shown);
        }
    }
}
