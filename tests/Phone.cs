using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the app as PhoneHost does, with the console captured: the output is read back, and the
    /// answers given are the input lines that the phone's dialogs read.
    /// </summary>
    public static class Phone
    {
        private static StringWriter output = new StringWriter();

        /// <summary>
        /// What the phone printed since the last start.
        /// </summary>
        public static string Output
        {
            get
            {
                return output.ToString();
            }
        }

        /// <summary>
        /// Empties the app's isolated store: the app as just installed.
        /// </summary>
        public static void Install()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.Remove();
            }
        }

        public static Host Start(params string[] answers)
        {
            output = new StringWriter();
            Console.SetOut(output);
            Answer(answers);
            return new Host();
        }

        /// <summary>
        /// The next input lines that the phone's dialogs read.
        /// </summary>
        public static void Answer(params string[] answers)
        {
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
        }

        /// <summary>
        /// Makes a pair of the two pictures on the album page; MainPage then shows it.
        /// </summary>
        public static void MakePair(this Host host, string left, string right)
        {
            Answer(left, right);
            host.Run("tap album", "tap LeftImage", "tap RIghtImage", "tap Make3DPhoto");
        }

        /// <summary>
        /// Runs the commands; returns what they printed.
        /// </summary>
        public static string Run(this Host host, params string[] commands)
        {
            int start = output.GetStringBuilder().Length;
            foreach (string command in commands)
            {
                host.Command(command);
            }
            return Output.Substring(start);
        }
    
        public static Color Rgb(byte r, byte g, byte b)
        {
            return new Color { A = 255, R = r, G = g, B = b };
        }

        /// <summary>
        /// Writes a JPEG whose top half is one colour and bottom half another; returns its path.
        /// </summary>
        public static string Picture(string name, int width, int height, Color top, Color bottom)
        {
            WriteableBitmap bitmap = new WriteableBitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    bitmap.SetPixel(x, y, y < height / 2 ? top : bottom);
                }
            }
            string path = Path.Combine(Path.GetTempPath(), name + ".jpg");
            using (FileStream file = File.Create(path))
            {
                bitmap.SaveJpeg(file, width, height, 0, 100);
            }
            return path;
        }

        /// <summary>
        /// The picture stored under that path of the app's isolated store.
        /// </summary>
        public static WriteableBitmap Stored(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(path, FileMode.Open))
            {
                BitmapImage image = new BitmapImage();
                image.SetSource(stream);
                return new WriteableBitmap(image);
            }
        }

        /// <summary>
        /// The picture that the named image of the page shown shows.
        /// </summary>
        public static WriteableBitmap Shown(this Host host, string image)
        {
            return new WriteableBitmap((BitmapSource)((Image)host.Page.FindName(image)).Source);
        }

        /// <summary>
        /// The colours match, within what JPEG changes.
        /// </summary>
        public static void Near(Color expected, Color actual)
        {
            Assert.InRange(actual.R, expected.R - 12, expected.R + 12);
            Assert.InRange(actual.G, expected.G - 12, expected.G + 12);
            Assert.InRange(actual.B, expected.B - 12, expected.B + 12);
        }
    }
}
