/*
 * Four tests of the main page's jobs and one value converter, each run through the Phone helpers
 * that start the app against the local music service. The delete test shares the isolated store
 * and the static App.ViewModel with the other tests, so it empties the store before it adds songs.
 * It builds a second App at the end to check that the deletions were saved. The focus test depends
 * on the order of swipes, search, pick and back navigation. The converter test traces one value
 * each way.
 */
using System;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using RingTone.Extensions;
using RingTone.Models;
using RingTone.Settings;
using Xunit;

namespace RingTone.Tests
{
    public class MainPageJobsTests
    {
        [Fact]
        public void DeleteFromTheHistoryMenuRemovesTheSongItsFileAndShowsAToast()
        {
            // The store is emptied first so the history holds only the two songs added here; rows
            // left by other tests would upset the row lookups and the final Assert.Empty.
            Phone.EmptyIsolatedStore();
            new App();
            App.ViewModel.AddSongInfo(new SongInfo { MusicId = 101, MusicName = "晴天", AuthorName = "周杰伦", LocalFileName = "101.mp3" });
            App.ViewModel.AddSongInfo(new SongInfo { MusicId = 102, MusicName = "童话", AuthorName = "光良", LocalFileName = "102.mp3" });
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Only the first song gets a real file, so the second deletion runs with no file
                // to remove and is still expected to drop the row and show a toast.
                store.CreateFile("101.mp3").Dispose();
            }
            App app;
            ListBox history = (ListBox)Phone.Start(out app).FindName("HistoryListBox");

            foreach (string row in new[] { "晴天 周杰伦", "童话 光良" })
            {
                // The delete item is looked up among that row's own elements, and Single fails if
                // the row's menu has none or more than one.
                RowElements(history, row).OfType<MenuItem>().Single(item => (string)item.Header == "刪除").Tap();
                Assert.DoesNotContain(row, Phone.Rows(history));
                // The song name is the text before the space in the row, and Last is used because
                // toasts pile up over the loop.
                Assert.Equal(string.Format("{0} 已經從你的記錄中移除", row.Split(' ')[0]), ToastPrompt.Shown.Last().Message);
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.False(store.FileExists("101.mp3"));
            }
            // A fresh App reloads the history from storage, so an empty list shows the deletions
            // were saved and not just taken off the screen.
            new App();
            Assert.Empty(App.ViewModel.HistoryListItems);
        }

        /// <summary>
        /// The row is found by its shown text; if two rows showed the same text, IndexOf would pick
        /// the first.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<System.Windows.FrameworkElement> RowElements(ListBox list, string row)
        {
            return Phone.Descendants(list.Children[Array.IndexOf(Phone.Rows(list), row)]);
        }

        [Fact]
        public void WebsiteLinkOpensTheCompanyUrl()
        {
            App app;
            MainPage page = Phone.Start(out app);
            Phone.Descendants(page).OfType<HyperlinkButton>().Single(link => (string)link.Content == "官方網站").Tap();
            // WebBrowserTask.Shown records every opened address, and the last one must be the
            // company URL.
            Assert.Equal(new Uri(GlobalSettings.COMPANY_URL), WebBrowserTask.Shown.Last());
        }

        [Fact]
        public void SwipingFocusesAnEmptySearchBoxAndComingBackClearsTheSelections()
        {
            App app;
            MainPage page = Phone.Start(out app);
            Panorama panorama = (Panorama)page.FindName("MainPano");
            TextBox searchBox = (TextBox)page.FindName("SearchTextBox");

            // Reaching the second panorama item with an empty search box moves focus into the box,
            // and moving on to the third item hands focus back to the panorama.
            panorama.SwipeTo(1);
            Assert.Same(searchBox, FocusManager.GetFocusedElement());
            panorama.SwipeTo(2);
            Assert.Same(panorama, FocusManager.GetFocusedElement());

            // Back from a song found by search, the box holds text and the focus is left alone.
            panorama.SwipeTo(1);
            searchBox.Type("童話");
            searchBox.ReleaseKey(Key.Enter);
            ListBox searchList = (ListBox)page.FindName("SearchListBox");
            // The wait covers both the search reply arriving and focus moving to the results list.
            Phone.WaitFor(() => Phone.Rows(searchList).Length == 1 && FocusManager.GetFocusedElement() == searchList);
            searchList.Pick(0);
            Assert.IsType<SongInfoDetailPage>(app.RootFrame.Content);
            app.RootFrame.GoBack();
            Assert.Same(page, app.RootFrame.Content);
            Assert.Same(searchList, FocusManager.GetFocusedElement());
            // After coming back, all three lists must show no selection.
            Assert.All(new[] { "RandomListBox", "SearchListBox", "HistoryListBox" }, name => Assert.Equal(-1, ((ListBox)page.FindName(name)).SelectedIndex));
        }

        [Fact]
        public void TimeConverterTurnsMillisecondsIntoMinutesAndBack()
        {
            IntToTimeSpanConverter converter = new IntToTimeSpanConverter();
            // 83500 ms is 1 minute and 23.5 seconds, which gives "01:23.50"; ConvertBack turns the
            // same TimeSpan back into 83500.
            Assert.Equal("01:23.50", converter.Convert(83500, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(83500, converter.ConvertBack(TimeSpan.FromMilliseconds(83500), typeof(int), null, CultureInfo.InvariantCulture));
        }
    }
}
