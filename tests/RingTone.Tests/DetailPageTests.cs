/*
 * Tests for the song detail page that act as a user would: each test empties the isolated store,
 * starts the app and picks a list row by its displayed text, then taps buttons, moves sliders and
 * taps the save button. Results are read from isolated-store files, from a fresh
 * SongInfoDataContext over songInfo.sdf, from MessageBox.Shown and from the visibility of named
 * elements. Work that finishes later is awaited with Phone.WaitFor. RootFrame.GoBack returns to
 * the MainPage that the frame kept, so one test can pick several songs. Clip recomputes the page's
 * cut, so the written files can be compared byte for byte.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using RingTone.Models;
using RingTone.Settings;
using Xunit;

namespace RingTone.Tests
{
    public class DetailPageTests
    {
        // Starts the app and picks the song's row in its random list.
        private static SongInfoDetailPage Open(string row)
        {
            App app;
            MainPage page = Phone.Start(out app);
            return Pick(app, page, row, "RandomListBox");
        }

        private static SongInfoDetailPage Pick(App app, MainPage page, string row, string list)
        {
            ListBox listBox = (ListBox)page.FindName(list);
            // Rows are matched by their whole text, the song name and the author joined by a space
            // (for example "后来 刘若英"); a text that is not in the list gives index -1.
            listBox.Pick(Array.IndexOf(Phone.Rows(listBox), row));
            // The frame sets Content before Navigate returns, so the detail page can be read right
            // after the pick without waiting.
            return (SongInfoDetailPage)app.RootFrame.Content;
        }

        private static T Find<T>(FrameworkElement page, string name)
        {
            return (T)page.FindName(name);
        }

        // Taps 下載 and waits until the song is saved in history with its measured duration and the
        // download panel is gone.
        private static SongInfo Download(SongInfoDetailPage page)
        {
            // The selected song is read before the tap, so the wait below can look up its database
            // row by MusicId.
            SongInfo song = App.DetailViewModel.SelectedSongInfo;
            Find<Button>(page, "DownloadButton").Tap();
            // A new SongInfoDataContext is opened on each poll, so the check reads the saved row,
            // whose DurationTicks must equal those of the song in memory.
            Phone.WaitFor(() => Find<Grid>(page, "DownloadGrid").Visibility == Visibility.Collapsed && new SongInfoDataContext("Data Source=isostore:/songInfo.sdf").Items.Single(s => s.MusicId == song.MusicId).DurationTicks == song.DurationTicks);
            return song;
        }

        private static byte[] ReadFile(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.OpenFile(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                MemoryStream bytes = new MemoryStream();
                file.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        private static void WriteFile(string name, byte[] bytes)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.OpenFile(name, FileMode.Create))
            {
                file.Write(bytes, 0, bytes.Length);
            }
        }

        // The bytes that the page cuts for the sliders, from a file that may end in an ID3v1 tag.
        private static byte[] Clip(byte[] mp3, int headerLength, TimeSpan duration, double startMs, double lengthMs)
        {
            // The header is excluded from the rate, but the skip counts from the file's first
            // byte. For example, 660000 bytes with no header over 33 s gives 20000 bytes a second,
            // so a 5000 ms start skips 100000 bytes and a 10000 ms length takes 200000.
            double bytesPerSecond = (mp3.Length - headerLength) / duration.TotalSeconds;
            return mp3.Skip((int)Math.Floor(bytesPerSecond * startMs / 1000)).Take((int)Math.Floor(bytesPerSecond * lengthMs / 1000)).ToArray();
        }

        [Fact]
        public void PickingARowOpensTheSongAndItsStoredCopyWithThePanelsOfItsState()
        {
            Phone.EmptyIsolatedStore();
            SongInfoDetailPage page = Open("晴天 周杰伦");
            Assert.Equal(101, App.DetailViewModel.SelectedSongInfo.MusicId);
            Assert.Equal(Visibility.Visible, Find<Grid>(page, "DownloadGrid").Visibility);
            Assert.Equal(Visibility.Visible, Find<Button>(page, "DownloadButton").Visibility);
            // A song that is not yet downloaded shows only the download panel and its button;
            // analysis and editing stay hidden.
            Assert.Equal(Visibility.Collapsed, Find<Button>(page, "AnalystSongDurationButton").Visibility);
            Assert.Equal(Visibility.Collapsed, Find<Grid>(page, "EditGrid").Visibility);

            // Downloaded but not measured: only 分析歌曲 is offered, for the stored copy.
            SongInfo stored = new SongInfo { MusicId = 103, MusicName = "后来", AuthorName = "刘若英", DownloadProgressPercent = 100 };
            // The song goes into history before going back, so picking its row in the random list
            // yields this very instance, as Assert.Same checks.
            App.ViewModel.AddSongInfo(stored);
            App app = (App)Application.Current;
            app.RootFrame.GoBack();
            page = Pick(app, (MainPage)app.RootFrame.Content, "后来 刘若英", "RandomListBox");
            Assert.Same(stored, App.DetailViewModel.SelectedSongInfo);
            Assert.Equal(Visibility.Visible, Find<Button>(page, "AnalystSongDurationButton").Visibility);
            Assert.Equal(Visibility.Collapsed, Find<Button>(page, "DownloadButton").Visibility);
        }

        [Fact]
        public void DownloadSavesTheMp3AddsItToHistoryAndMeasuresIt()
        {
            Phone.EmptyIsolatedStore();
            SongInfoDetailPage page = Open("后来 刘若英");
            // Song 101 enters history first, so after the download the newer entry, 103, comes
            // before it.
            App.ViewModel.AddSongInfo(new SongInfo { MusicId = 101, MusicName = "晴天", AuthorName = "周杰伦" });
            SongInfo song = Download(page);

            // The download is stored in full under the song's MusicId, here 103.mp3.
            Assert.Equal(660000, ReadFile("103.mp3").Length);
            Assert.Equal("103.mp3", song.LocalFileName);
            Assert.Equal(100, song.DownloadProgressPercent);
            Assert.Equal(TimeSpan.FromSeconds(33), song.Duration);
            Assert.Equal(new[] { "刘若英", "周杰伦" }, App.ViewModel.HistoryListItems.Select(s => s.AuthorName));
            Assert.Same(song, App.ViewModel.HistoryListItems[0]);
            Assert.Contains(MessageBox.Shown, text => text.StartsWith("《鈴聲王》需要分析下載的歌曲"));

            // Another song is picked before a download ends: the file, history and duration stay
            // with the downloaded song, and the other song's page offers no editing.
            App app = (App)Application.Current;
            app.RootFrame.GoBack();
            page = Pick(app, (MainPage)app.RootFrame.Content, "童话 光良", "RandomListBox");
            SongInfo downloaded = App.DetailViewModel.SelectedSongInfo;
            ManualResetEventSlim picked = new ManualResetEventSlim();
            // Each PropertyChanged of the downloading song blocks until picked is set, for at most
            // 10 s, so the download cannot finish before another song has been picked.
            downloaded.PropertyChanged += (sender, e) => picked.Wait(TimeSpan.FromSeconds(10));
            Find<Button>(page, "DownloadButton").Tap();
            app.RootFrame.GoBack();
            page = Pick(app, (MainPage)app.RootFrame.Content, "爱情转移 陈奕迅", "RandomListBox");
            picked.Set();
            // History then holds 103, 101 and the 102 that finished after the switch.
            Phone.WaitFor(() => App.ViewModel.HistoryListItems.Count == 3);
            Assert.Contains(downloaded, App.ViewModel.HistoryListItems);
            Assert.Equal("102.mp3", downloaded.LocalFileName);
            Phone.WaitFor(() => downloaded.DurationTicks != 0);
            // The song picked during the download has no file of its own.
            Assert.Null(App.DetailViewModel.SelectedSongInfo.LocalFileName);
            Assert.Equal(Visibility.Collapsed, Find<Grid>(page, "EditGrid").Visibility);
        }

        [Fact]
        public void CancelledConfirmationOffersAnalysisWhichMeasuresTheSong()
        {
            Phone.EmptyIsolatedStore();
            SongInfoDetailPage page = Open("后来 刘若英");
            SongInfo song = App.DetailViewModel.SelectedSongInfo;
            // The download's confirmation is answered with Cancel, so the song is left unmeasured,
            // as the asserts below check.
            MessageBox.NextResult = MessageBoxResult.Cancel;
            Find<Button>(page, "DownloadButton").Tap();
            Phone.WaitFor(() => Find<Button>(page, "AnalystSongDurationButton").Visibility == Visibility.Visible);
            Assert.Equal(Visibility.Collapsed, Find<Border>(page, "DownloadProgress").Visibility);
            Assert.Equal(0, song.DurationTicks);

            // Unmeasured, the song is not cut for a preview.
            Find<Button>(page, "PlayButton").Tap();

            Find<Button>(page, "AnalystSongDurationButton").Tap();
            Assert.Equal(TimeSpan.FromSeconds(33), song.Duration);
            // Single works because the emptied store now holds only this song, whose saved
            // DurationTicks must match the measured ones.
            Assert.Equal(song.DurationTicks, new SongInfoDataContext("Data Source=isostore:/songInfo.sdf").Items.Single().DurationTicks);

            // A stored song whose file cannot be read stays unmeasured once the analysis has
            // hidden the download panel, and is not cut for saving.
            WriteFile("105.mp3", new byte[4096]);
            App.ViewModel.AddSongInfo(new SongInfo { MusicId = 105, MusicName = "爱情转移", AuthorName = "陈奕迅", DownloadProgressPercent = 100, LocalFileName = "105.mp3" });
            App app = (App)Application.Current;
            app.RootFrame.GoBack();
            page = Pick(app, (MainPage)app.RootFrame.Content, "爱情转移 陈奕迅", "RandomListBox");
            Find<Button>(page, "AnalystSongDurationButton").Tap();
            Assert.Equal(Visibility.Collapsed, Find<Grid>(page, "DownloadGrid").Visibility);
            ((ApplicationBarIconButton)page.ApplicationBar.Buttons.Single()).Tap();
            Assert.Equal("請先下載及編輯鈴聲，然後再按這個按鈕保存。", MessageBox.Shown.Last());
        }

        [Fact]
        public void PlayWritesTheClipOfTheSlidersAndPlaysIt()
        {
            Phone.EmptyIsolatedStore();
            SongInfoDetailPage page = Open("晴天 周杰伦");
            SongInfo song = Download(page);
            // Slider values are in milliseconds: the clip starts at 5 s and lasts 10 s.
            Find<Slider>(page, "StartPositionSlider").Move(5000);
            Find<Slider>(page, "DurationSlider").Move(10000);
            Find<Button>(page, "PlayButton").Tap();

            // Song 101's file is cut with a header length of 0, unlike 102 and 104, which are cut
            // with ID3V2_HEADER_LENGTH.
            Assert.Equal(Clip(ReadFile("101.mp3"), 0, song.Duration, 5000, 10000), ReadFile("tempPreview.mp3"));
            Assert.Equal(MediaElementState.Playing, Find<MediaElement>(page, "MediaPlayback").CurrentState);
            // The play button is enabled again once playback has started.
            Assert.True(Find<Button>(page, "PlayButton").IsEnabled);
        }

        [Fact]
        public void SaveRefusesBeforeDownloadAndOverOneMegabyteElseHandsTheClipToTheChooser()
        {
            Phone.EmptyIsolatedStore();
            SongInfoDetailPage page = Open("红豆 王菲");
            ApplicationBarIconButton save = (ApplicationBarIconButton)page.ApplicationBar.Buttons.Single();
            save.Tap();
            Assert.Equal("請先下載及編輯鈴聲，然後再按這個按鈕保存。", MessageBox.Shown.Last());

            SongInfo song = Download(page);
            // A 40 s clip of this song exceeds the 1 MB limit, so the page refuses it and reports
            // the size it computed.
            Find<Slider>(page, "DurationSlider").Move(40000);
            save.Tap();
            Assert.Equal("由於這首歌的音質太高，所以檔案超過了 1MB（現在是1.53MB），請縮短鈴聲的長度後再試。", MessageBox.Shown.Last());

            Find<Slider>(page, "StartPositionSlider").Move(2000);
            Find<Slider>(page, "DurationSlider").Move(20000);
            // The shorter clip is written to tempOutput.mp3; because that file exists, the chooser
            // completes with OK and the success text is shown.
            save.Tap();
            Assert.Equal("鈴聲已經成功保存！", MessageBox.Shown.Last());
            Assert.Equal(Clip(ReadFile("104.mp3"), GlobalSettings.ID3V2_HEADER_LENGTH, song.Duration, 2000, 20000), ReadFile("tempOutput.mp3"));
        }

        [Fact]
        public void MeasuredSongOpensForEditingAndATaggedMp3IsCutWithTheHeaderLength()
        {
            Phone.EmptyIsolatedStore();
            SongInfoDetailPage page = Open("童话 光良");
            SongInfo song = Download(page);
            App app = (App)Application.Current;
            app.RootFrame.GoBack();

            // Once the song is measured, picking it from history opens the page straight to
            // editing, with the download panel hidden.
            page = Pick(app, (MainPage)app.RootFrame.Content, "童话 光良", "HistoryListBox");
            Assert.Equal(Visibility.Collapsed, Find<Grid>(page, "DownloadGrid").Visibility);
            Assert.Equal(Visibility.Visible, Find<Grid>(page, "EditGrid").Visibility);
            Find<Slider>(page, "StartPositionSlider").Move(1000);
            Find<Slider>(page, "DurationSlider").Move(3000);
            Find<Button>(page, "PlayButton").Tap();
            Assert.Equal(Clip(ReadFile("102.mp3"), GlobalSettings.ID3V2_HEADER_LENGTH, song.Duration, 1000, 3000), ReadFile("tempPreview.mp3"));
        }
    }
}
