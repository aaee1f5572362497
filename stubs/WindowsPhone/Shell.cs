// Stand-in for the Windows Phone SDK: the application service with its lifetime events, the
// application bar, and the app's settings, kept in a file of its isolated store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// Host action: the app is started from Start.
        /// </summary>
        public void RaiseLaunching()
        {
            if (Launching != null)
            {
                Launching(this, new LaunchingEventArgs());
            }
        }

        /// <summary>
        /// Host action: the app closes, and its settings are written.
        /// </summary>
        public void RaiseClosing()
        {
            if (Closing != null)
            {
                Closing(this, new ClosingEventArgs());
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }

    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();

        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }

        public bool IsEnabled { get; set; } = true;

        public event EventHandler Click;

        /// <summary>
        /// Host action: a touch on the item; a disabled one takes none.
        /// </summary>
        public void RaiseClick()
        {
            if (IsEnabled && Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Keeps int, bool and string values with their types, one a line, in a file of the app's store.
    /// </summary>
    public class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";

        private static IsolatedStorageSettings applicationSettings;

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    applicationSettings.Load();
                }
                return applicationSettings;
            }
        }

        public object this[string key]
        {
            get
            {
                return values[key];
            }
            set
            {
                values[key] = value;
            }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create)))
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    string type = pair.Value is int ? "int" : pair.Value is bool ? "bool" : "string";
                    writer.WriteLine(type + "\t" + pair.Key + "\t" + pair.Value);
                }
            }
        }

        /// <summary>
        /// Read afresh at the next use, as by a new start of the program.
        /// </summary>
        internal static void Reset()
        {
            applicationSettings = null;
        }

        private void Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return;
                }
                using (StreamReader reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] parts = line.Split('\t', 3);
                        values[parts[1]] = parts[0] == "int" ? int.Parse(parts[2]) : parts[0] == "bool" ? bool.Parse(parts[2]) : (object)parts[2];
                    }
                }
            }
        }
    }
}
