// Stand-in for the Windows Phone SDK's launchers and choosers, XNA's media library and the
// marketplace. A launcher prints what the phone would open; the photo chooser takes the path of the
// chosen picture from the console; the marketplace answers unpaid.
using System;
using System.IO;
using System.Windows;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }
    }

    public class PhotoChooserTask
    {
        public event EventHandler<PhotoResult> Completed;

        /// <summary>
        /// Takes the next input line as the chosen picture's path; empty or "cancel" cancels.
        /// Completed comes on the dispatcher, once the app is back.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("[PhotoChooser] path of the picture (empty or cancel cancels):");
            string path = (Console.ReadLine() ?? "").Trim();
            PhotoResult result = new PhotoResult { TaskResult = TaskResult.Cancel };
            if (path != "" && path != "cancel")
            {
                result.TaskResult = TaskResult.OK;
                result.ChosenPhoto = new MemoryStream(File.ReadAllBytes(path));
            }
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (Completed != null)
                {
                    Completed(this, result);
                }
            });
        }
    }

    public class MarketplaceDetailTask
    {
        public void Show()
        {
            Console.WriteLine("[Marketplace] details of this app");
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("[Marketplace] rate and review this app");
        }
    }

    public class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }

        public void Show()
        {
            Console.WriteLine("[Marketplace] search: " + SearchTerms);
        }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }

        public string Subject { get; set; }

        public void Show()
        {
            Console.WriteLine("[Email] to: " + To + ", subject: " + Subject);
        }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// The marketplace's answer: unpaid. Only a test sets it otherwise; a new App sets it back.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary
    {
        /// <summary>
        /// Writes the picture to "Saved Pictures" in the user's Pictures folder.
        /// </summary>
        public void SavePicture(string name, Stream source)
        {
            string pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (pictures == "")
            {
                pictures = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Pictures");
            }
            string path = Path.Combine(pictures, "Saved Pictures", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
            {
                source.CopyTo(file);
            }
            Console.WriteLine("[MediaLibrary] saved " + path);
        }
    }
}
