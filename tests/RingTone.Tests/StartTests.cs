/*
 * Checks the start of the app: a new App on an empty store creates the database file, and songs
 * added through App.ViewModel come back from a second App sorted by author. Starting the page then
 * shows it as the frame's content, with the named controls and the history rows in the same order.
 * The assembly attribute turns off xUnit's parallel runs, because every test shares the isolated
 * store, the static App.ViewModel and the one music service.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using RingTone.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RingTone.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewAppCreatesTheDatabaseAndHistoryComesBackSortedByAuthor()
        {
            Phone.EmptyIsolatedStore();

            new App();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.True(store.FileExists("songInfo.sdf"));
            }
            App.ViewModel.AddSongInfo(new SongInfo { MusicId = 11, MusicName = "晴天", AuthorName = "周杰伦" });
            App.ViewModel.AddSongInfo(new SongInfo { MusicId = 12, MusicName = "童话", AuthorName = "光良" });

            new App();
            SongInfo[] history = App.ViewModel.HistoryListItems.ToArray();
            Assert.Equal(new[] { "光良", "周杰伦" }, history.Select(s => s.AuthorName));
            // The test expects ids in the order the songs were added, 1 then 2, so sorting by
            // author reverses them.
            Assert.Equal(new[] { 2, 1 }, history.Select(s => s.SongInfoId));
            Assert.Equal(new[] { 12, 11 }, history.Select(s => s.MusicId));

            App app;
            MainPage page = Phone.Start(out app);
            Assert.Same(page, app.RootFrame.Content);
            Assert.Same(app.RootFrame, app.RootVisual);
            Assert.IsType<ListBox>(page.FindName("RandomListBox"));
            Assert.IsType<ListBox>(page.FindName("SearchListBox"));
            Assert.IsType<TextBox>(page.FindName("SearchTextBox"));
            Assert.IsType<Panorama>(page.FindName("MainPano"));
            Assert.Equal(new[] { "童话 光良", "晴天 周杰伦" }, Phone.Rows((ListBox)page.FindName("HistoryListBox")));
        }
    }
}
