using System;
using System.IO;
using System.IO.IsolatedStorage;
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
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
            return new Host();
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
    }
}
