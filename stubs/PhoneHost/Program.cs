// The start, in the phone's place: creates the app, launches it, opens the page that the manifest
// names, waits until its random list has loaded, prints each row's text, then closes the app.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            RingTone.App app = new RingTone.App();
            PhoneApplicationService.Current.RaiseLaunching();
            string page = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml")).Descendants("DefaultTask").Single().Attribute("NavigationPage").Value;
            app.RootFrame.Navigate(new Uri("/" + page, UriKind.Relative));

            // Loaded once the list has rows and the next look finds as many.
            ListBox list = (ListBox)((FrameworkElement)app.RootFrame.Content).FindName("RandomListBox");
            int seen = 0;
            Stopwatch watch = Stopwatch.StartNew();
            while ((seen == 0 || seen != list.Children.Count) && watch.Elapsed.TotalSeconds < 20)
            {
                seen = list.Children.Count;
                Thread.Sleep(200);
            }
            foreach (FrameworkElement row in list.Children)
            {
                Console.WriteLine(string.Join(" - ", Descendants(row).OfType<TextBlock>().Select(text => text.Text)));
            }
            PhoneApplicationService.Current.RaiseClosing();
        }

        private static System.Collections.Generic.IEnumerable<FrameworkElement> Descendants(FrameworkElement element)
        {
            return element.Children.SelectMany(child => new[] { child }.Concat(Descendants(child)));
        }
    }
}
