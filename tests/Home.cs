/*
 * A module initializer runs before any test and sets HOME to a new temporary folder, then creates
 * its Documents folder, whose full path Folder keeps. The assembly attribute runs tests one at a
 * time, since they share process-wide state such as HOME and App.URL.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeltaRen.Tests
{
    /// <summary>The app's Personal folder ($HOME/Documents) lies in a fresh temporary folder.</summary>
    static class Home
    {
        public static string Folder { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            string home = Path.Combine(Path.GetTempPath(), "teltaren-tests-" + Guid.NewGuid().ToString("N"));
            Folder = Directory.CreateDirectory(Path.Combine(home, "Documents")).FullName;
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }
}
