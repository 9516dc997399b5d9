using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Xunit;

namespace RingTone.Tests
{
    // What the tests do as the phone and its user.
    public static class Phone
    {
        public static void EmptyIsolatedStore()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.Remove();
            }
        }

        // Starts the app and opens the page that the manifest names, as the phone does.
        public static MainPage Start(out App app)
        {
            app = new App();
            string page = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml")).Descendants("DefaultTask").Single().Attribute("NavigationPage").Value;
            app.RootFrame.Navigate(new Uri("/" + page, UriKind.Relative));
            return (MainPage)app.RootFrame.Content;
        }

        // Every element below this one, in XAML order.
        public static IEnumerable<FrameworkElement> Descendants(FrameworkElement element)
        {
            return element.Children.SelectMany(child => new[] { child }.Concat(Descendants(child)));
        }

        // The text that each row of a list shows.
        public static string[] Rows(ListBox list)
        {
            return list.Children.Select(row => string.Join(" ", Descendants(row).OfType<TextBlock>().Select(t => t.Text))).ToArray();
        }

        // Waits until the condition holds, or fails after the time limit.
        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Holds(condition))
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting");
                System.Threading.Thread.Yield();
            }
        }

        private static bool Holds(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
