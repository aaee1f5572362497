// Stand-in for the Windows Phone SDK: the root frame, its pages, navigation with query strings,
// the back stack and the back key; and the toolkit's ListPicker and gesture listener.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Empty here, so handlers get no Uri, NavigationMode or Content, which the platform's
    /// NavigationEventArgs carries.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get
            {
                return frame.backStack.Count > 0;
            }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        /// <summary>
        /// Returns nothing here, whereas the platform's RemoveBackEntry returns the JournalEntry it
        /// removed.
        /// </summary>
        public void RemoveBackEntry()
        {
            frame.backStack.Pop();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : FrameworkElement
    {
        internal readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        internal readonly NavigationService navigationService;

        public PhoneApplicationFrame()
        {
            navigationService = new NavigationService(this);
        }

        /// <summary>
        /// The page shown.
        /// </summary>
        public object Content { get; private set; }

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// Navigates to "/X.xaml?a=1&amp;b=2" on the dispatcher, after the caller returns.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(source));
            return true;
        }

        /// <summary>
        /// Host action: the back key. False when it closed the app.
        /// </summary>
        public bool PressBackKey()
        {
            PhoneApplicationPage page = (PhoneApplicationPage)Content;
            CancelEventArgs args = new CancelEventArgs();
            page.BackKeyPress(args);
            if (args.Cancel)
            {
                return true;
            }
            if (backStack.Count == 0)
            {
                PhoneApplicationService.Current.RaiseClosing();
                return false;
            }
            page.NavigatedFrom(new NavigationEventArgs());
            Enter(backStack.Pop());
            return true;
        }

        private void Show(Uri source)
        {
            string[] parts = source.OriginalString.Split('?');
            Assembly assembly = Application.Current.GetType().Assembly;
            XElement root = XamlLoader.Read(assembly, parts[0].TrimStart('/'));
            if (root == null)
            {
                if (NavigationFailed != null)
                {
                    NavigationFailed(this, new NavigationFailedEventArgs());
                }
                return;
            }
            PhoneApplicationPage page;
            try
            {
                page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(root.Attribute(XName.Get("Class", XamlLoader.Xaml)).Value));
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            page.frame = this;
            if (parts.Length > 1)
            {
                foreach (string pair in parts[1].Split('&'))
                {
                    string[] keyValue = pair.Split('=', 2);
                    page.NavigationContext.QueryString[keyValue[0]] = Uri.UnescapeDataString(keyValue.Length > 1 ? keyValue[1] : "");
                }
            }
            PhoneApplicationPage current = Content as PhoneApplicationPage;
            if (current != null)
            {
                current.NavigatedFrom(new NavigationEventArgs());
                backStack.Push(current);
            }
            Enter(page);
        }

        private void Enter(PhoneApplicationPage page)
        {
            NavigationEventArgs args = new NavigationEventArgs();
            Content = page;
            page.NavigatedTo(args);
            if (!page.loaded)
            {
                page.RaiseLoaded();
            }
            if (Navigated != null)
            {
                Navigated(this, args);
            }
        }
    }

    public class PhoneApplicationPage : FrameworkElement
    {
        internal PhoneApplicationFrame frame;

        public UIElement Content { get; set; }

        public ApplicationBar ApplicationBar { get; set; }

        public NavigationContext NavigationContext { get; } = new NavigationContext();

        public NavigationService NavigationService
        {
            get
            {
                return frame.navigationService;
            }
        }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void BackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }

    /// <summary>
    /// An ItemsControl with nothing added, so it has none of the toolkit ListPicker's own picker
    /// display or members such as its expansion mode.
    /// </summary>
    public class ListPicker : ItemsControl
    {
    }

    public class GestureEventArgs : EventArgs
    {
    }

    public class GestureListener
    {
        public event EventHandler<GestureEventArgs> Tap;

        public event EventHandler<GestureEventArgs> Hold;

        /// <summary>
        /// Host action: a tap. False when nothing listens for it.
        /// </summary>
        public bool RaiseTap()
        {
            return Raise(Tap);
        }

        /// <summary>
        /// Host action: a touch held. False when nothing listens for it.
        /// </summary>
        public bool RaiseHold()
        {
            return Raise(Hold);
        }

        private bool Raise(EventHandler<GestureEventArgs> gesture)
        {
            if (gesture == null)
            {
                return false;
            }
            gesture(this, new GestureEventArgs());
            return true;
        }
    }

    public static class GestureService
    {
        private static readonly ConditionalWeakTable<UIElement, GestureListener> listeners = new ConditionalWeakTable<UIElement, GestureListener>();

        /// <summary>
        /// The element's one listener, made on first use.
        /// </summary>
        public static GestureListener GetGestureListener(UIElement element)
        {
            return listeners.GetValue(element, e => new GestureListener());
        }
    }
}
