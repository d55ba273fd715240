using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.MediaCenter.Hosting;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelleDex.Tests {
    /// Starts the add-in as Media Center does, with the registry in a folder of the tests' own.
    internal static class Launcher {
        internal const string MailKey = @"SOFTWARE\CALREBEX\EmmMail";

        static Launcher() {
            string registry = Path.Combine(Path.GetTempPath(), "VelleDex.Tests.registry");
            if (Directory.Exists(registry)) {
                Directory.Delete(registry, true);
            }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        /// Removes every stored mail.
        internal static void ClearMails() {
            Registry.LocalMachine.DeleteSubKeyTree(MailKey, false);
        }

        /// Initializes and launches MyAddIn; returns the page's address, markup and properties.
        internal static Tuple<string, string, IDictionary<string, object>> Launch(AddInHost host) {
            Tuple<string, string, IDictionary<string, object>> page = null;
            Action<string, string, IDictionary<string, object>> shown =
                delegate(string source, string markup, IDictionary<string, object> properties) {
                    page = Tuple.Create(source, markup, properties);
                };
            HistoryOrientedPageSession.PageShown += shown;
            try {
                MyAddIn addIn = new MyAddIn();
                addIn.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
                addIn.Launch(host);
            }
            finally {
                HistoryOrientedPageSession.PageShown -= shown;
            }
            return page;
        }

        /// Launches the add-in and returns the application that the page is handed.
        internal static EmmMailApplication Start(AddInHost host) {
            return (EmmMailApplication)Launch(host).Item3["EmmMailApplication"];
        }
    }
}
