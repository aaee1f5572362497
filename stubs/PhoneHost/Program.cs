// Stand-in for the phone that starts the app: it creates the App, raises Launching, shows the start
// page of the app's manifest and then plays what a person does, one command a line.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using _3DPhotoMaker;

namespace PhoneHost
{
    public class Host
    {
        public Host()
        {
            App = new App();
            Run(() =>
            {
                PhoneApplicationService.Current.RaiseLaunching();
                App.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            });
        }

        public App App { get; private set; }

        public bool Closed { get; private set; }

        /// <summary>
        /// The page shown.
        /// </summary>
        public PhoneApplicationPage Page
        {
            get
            {
                return (PhoneApplicationPage)App.RootFrame.Content;
            }
        }

        public static int Main()
        {
            try
            {
                Host host = new Host();
                string line;
                while (!host.Closed && (line = Console.ReadLine()) != null)
                {
                    host.Command(line);
                }
                host.Close();
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("The app closed on an unhandled exception: " + e);
                return 1;
            }
        }

        /// <summary>
        /// Runs one command: tap NAME, hold NAME, select NAME N, back, shutter half|full|release,
        /// scene FILE, wait MS, show.
        /// </summary>
        public void Command(string line)
        {
            Console.WriteLine("> " + line);
            string[] words = line.Trim().Split(' ', 2);
            string argument = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "tap":
                    Run(() => Tap(argument));
                    break;
                case "hold":
                    Run(() => Hold(argument));
                    break;
                case "select":
                    string[] parts = argument.Split(' ');
                    Run(() => ((ItemsControl)Page.FindName(parts[0])).SelectedIndex = int.Parse(parts[1]));
                    break;
                case "back":
                    Run(() => Closed = !App.RootFrame.PressBackKey());
                    break;
                case "shutter":
                    Run(argument == "half" ? CameraButtons.RaiseShutterKeyHalfPressed : argument == "full" ? CameraButtons.RaiseShutterKeyPressed : CameraButtons.RaiseShutterKeyReleased);
                    break;
                case "scene":
                    PhotoCamera.Scene = argument;
                    break;
                case "wait":
                    Run(() => Deployment.Current.Dispatcher.Run(TimeSpan.FromMilliseconds(int.Parse(argument))));
                    break;
                case "show":
                    Show();
                    break;
                default:
                    Console.WriteLine("Commands: tap NAME, hold NAME, select NAME N, back, shutter half|full|release, scene FILE, wait MS, show");
                    break;
            }
        }

        /// <summary>
        /// The end of input: the app closes and its settings are saved.
        /// </summary>
        public void Close()
        {
            if (!Closed)
            {
                Closed = true;
                Run(PhoneApplicationService.Current.RaiseClosing);
            }
        }

        /// <summary>
        /// Runs a person's action, then the dispatcher until idle. An exception that the app lets
        /// out goes to Application.UnhandledException; unhandled there, it closes the app.
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action();
                Deployment.Current.Dispatcher.RunUntilIdle();
            }
            catch (Exception e) when (App.RaiseUnhandledException(e))
            {
            }
        }

        private void Tap(string name)
        {
            object element = Page.FindName(name);
            if (element is Button)
            {
                // A disabled button is still clicked here, after the note that Enabled prints; on
                // the phone a disabled button raises no Click.
                Enabled(((Button)element).IsEnabled, name);
                ((Button)element).RaiseClick();
            }
            else if (element is UIElement)
            {
                // Only one of the two taps is raised: the element's own Tap runs just when no
                // gesture listener takes it, while on the phone one tap reaches both.
                if (!GestureService.GetGestureListener((UIElement)element).RaiseTap() && !((UIElement)element).RaiseTap())
                {
                    Console.WriteLine(name + " takes no tap");
                }
            }
            else
            {
                ApplicationBarMenuItem item = AppBarItem(element, name);
                if (item == null)
                {
                    Console.WriteLine("Nothing named " + name + " on " + Page.GetType().Name);
                    return;
                }
                // A disabled app bar button or menu item is likewise still clicked here, where the
                // phone would ignore the tap.
                Enabled(item.IsEnabled, name);
                item.RaiseClick();
            }
        }

        private void Hold(string name)
        {
            UIElement element = Page.FindName(name) as UIElement;
            if (element == null || !GestureService.GetGestureListener(element).RaiseHold())
            {
                Console.WriteLine(name + " takes no hold");
            }
        }

        private static void Enabled(bool enabled, string name)
        {
            if (!enabled)
            {
                Console.WriteLine(name + " is disabled");
            }
        }

        /// <summary>
        /// The app bar button or menu item that is the element, or whose text is the name; or null.
        /// </summary>
        private ApplicationBarMenuItem AppBarItem(object element, string name)
        {
            return Page.ApplicationBar == null ? null : Page.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>()
                .Concat(Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>())
                .FirstOrDefault(i => i == element || i.Text == name);
        }

        /// <summary>
        /// Prints the page shown and writes each image it shows to screen/NAME.png.
        /// </summary>
        private void Show()
        {
            Console.WriteLine("page " + Page.GetType().Name);
            Show(Page.Content);
            if (Page.ApplicationBar != null)
            {
                foreach (ApplicationBarMenuItem item in Page.ApplicationBar.Buttons)
                {
                    Console.WriteLine("  app bar button " + item.Text + (item.IsEnabled ? "" : " (disabled)"));
                }
                foreach (ApplicationBarMenuItem item in Page.ApplicationBar.MenuItems)
                {
                    Console.WriteLine("  menu item " + item.Text + (item.IsEnabled ? "" : " (disabled)"));
                }
            }
        }

        private static void Show(UIElement element)
        {
            if (element == null || element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            string name = ((FrameworkElement)element).Name == null ? "" : " " + ((FrameworkElement)element).Name;
            if (element is Panel)
            {
                foreach (UIElement child in ((Panel)element).Children)
                {
                    Show(child);
                }
            }
            else if (element is TextBlock && !string.IsNullOrEmpty(((TextBlock)element).Text))
            {
                Console.WriteLine("  text" + name + ": " + ((TextBlock)element).Text);
            }
            else if (element is Button)
            {
                Console.WriteLine("  button" + name + ": " + ((Button)element).Content + (((Button)element).IsEnabled ? "" : " (disabled)"));
            }
            else if (element is ItemsControl)
            {
                ItemsControl list = (ItemsControl)element;
                Console.WriteLine("  list" + name + ": " + list.Items.Count + " items, selected " + (list.SelectedIndex + " " + string.Join(", ", list.Items.OfType<string>())).TrimEnd());
            }
            else if (element is Image)
            {
                BitmapSource bitmap = ((Image)element).Source as BitmapSource;
                if (bitmap == null || bitmap.PixelWidth == 0)
                {
                    Console.WriteLine("  image" + name + ": none");
                    return;
                }
                string path = Path.Combine("screen", name.Trim() + ".png");
                Directory.CreateDirectory("screen");
                bitmap.SavePng(path);
                Console.WriteLine("  image" + name + ": " + bitmap.PixelWidth + "x" + bitmap.PixelHeight + ", written to " + path);
            }
        }
    }
}
