// Stand-in for the Windows Phone SDK (Silverlight for Windows Phone 7.1): System.Windows, the
// application, its elements and the phone's message box, which reads its answer from the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using Microsoft.Devices;
using Microsoft.Xna.Framework.GamerServices;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            // A new App is a new start of the program: nothing of the phone's state in memory stays.
            Current = this;
            Deployment.Current = new Deployment();
            IsolatedStorageSettings.Reset();
            CameraButtons.Reset();
            Guide.IsTrialMode = true;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>
        /// Host action: hands an exception that app code let out to the app. True when it handled it.
        /// </summary>
        public bool RaiseUnhandledException(Exception exception)
        {
            // The exception passed in reaches no handler: these args carry no ExceptionObject,
            // unlike Silverlight's, which hand the exception to the UnhandledException handler.
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs();
            if (UnhandledException != null)
            {
                UnhandledException(this, args);
            }
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; internal set; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { OK, Cancel }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        /// <summary>
        /// Prints the box; with OK and Cancel the next input line answers it: "ok" is OK, anything else Cancel.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[MessageBox] " + (caption == "" ? "" : caption + ": ") + messageBoxText);
            if (button == MessageBoxButton.OK)
            {
                return MessageBoxResult.OK;
            }
            Console.WriteLine("[MessageBox] ok or cancel?");
            string answer = Console.ReadLine();
            return answer != null && answer.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }

    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public struct Size
    {
        /// <summary>
        /// A negative width or height is kept as given here, where Silverlight's Size throws an
        /// ArgumentException.
        /// </summary>
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// A negative width or height is kept here too, where Silverlight's Rect throws an
        /// ArgumentException.
        /// </summary>
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap;

        /// <summary>
        /// Host action: a tap on the element. False when nothing listens for it.
        /// </summary>
        public bool RaiseTap()
        {
            if (Tap == null)
            {
                return false;
            }
            Tap(this, new System.Windows.Input.GestureEventArgs());
            return true;
        }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> names = new Dictionary<string, object>();

        internal bool loaded;

        public string Name { get; set; }

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            object element;
            names.TryGetValue(name, out element);
            return element;
        }

        internal void RaiseLoaded()
        {
            loaded = true;
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs());
            }
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class Button : Control
    {
        public object Content { get; set; }

        public event RoutedEventHandler Click;

        /// <summary>
        /// Host action: a touch on the button; a disabled button takes none.
        /// </summary>
        public void RaiseClick()
        {
            if (IsEnabled && Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public System.Windows.Media.ImageSource Source { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Border : FrameworkElement
    {
        public System.Windows.Media.Brush Background { get; set; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// A list of items with one selected; SelectionChanged is raised when SelectedIndex changes.
    /// </summary>
    public class ItemsControl : Control
    {
        private int selectedIndex = -1;

        public List<object> Items { get; } = new List<object>();

        /// <summary>
        /// SelectedIndex sits on ItemsControl in this stub; in Silverlight it belongs to Selector,
        /// the base of ListBox, and ItemsControl has none.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                if (value != selectedIndex)
                {
                    selectedIndex = value;
                    if (SelectionChanged != null)
                    {
                        // These args are empty, where Silverlight's list the AddedItems and
                        // RemovedItems of the change.
                        SelectionChanged(this, new SelectionChangedEventArgs());
                    }
                }
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }

    public class ListBox : ItemsControl
    {
    }
}
