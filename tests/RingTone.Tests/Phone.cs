using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using MusicService;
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

        // The music service, on a free port of this machine, for the whole run.
        public static readonly MusicServer Service = new MusicServer(0);

        // What the rows of a list show for each song of the service's catalogue.
        public static readonly string[] Catalogue = { "后来 刘若英", "红豆 王菲", "晴天 周杰伦", "童话 光良", "爱情转移 陈奕迅" };

        // Starts the app with the music service as its proxy and opens the page that the manifest
        // names, as the phone does; returns once its random list has loaded.
        public static MainPage Start(out App app)
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Service.Port);
            app = new App();
            string page = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml")).Descendants("DefaultTask").Single().Attribute("NavigationPage").Value;
            app.RootFrame.Navigate(new Uri("/" + page, UriKind.Relative));
            ListBox randomList = (ListBox)((MainPage)app.RootFrame.Content).FindName("RandomListBox");
            WaitFor(() => Rows(randomList).OrderBy(row => row).SequenceEqual(Catalogue.OrderBy(row => row)));
            return (MainPage)app.RootFrame.Content;
        }

        // The requests that the music service has had whose host and path start so.
        public static int Requests(string start)
        {
            return Service.Requests.Count(request => request.StartsWith(start));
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
            Assert.True(SpinWait.SpinUntil(() => Holds(condition), TimeSpan.FromSeconds(seconds)), "timed out waiting");
        }

        private static bool Holds(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
