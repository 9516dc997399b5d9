/*
 * Plays and saves slices of a downloaded song as a ringtone. The page reads the selected song from
 * App.DetailViewModel, swaps in the stored history copy when one exists, and lets the user
 * download it through SongInfoController. After the download it measures the song's length by
 * opening the whole file in MediaPlaybackFull. Preview and save both cut a byte range out of the
 * file, sized from the measured duration and the two sliders. Music from the phone's player is
 * paused while the page measures or saves, and resumed afterwards, tracked by
 * resumeMediaPlayerAfterDone.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Coding4Fun.Phone.Controls;
using Coding4Fun.Phone.Controls.Data;
using Microsoft.Phone.Tasks;
using System.Windows.Resources;
using Microsoft.Win32;
using System.Windows.Media;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using RingTone.Models;
using RingTone.Utils;
using RingTone.Controllers;
using RingTone.Settings;
using System.IO.IsolatedStorage;


namespace RingTone
{
    public partial class SongInfoDetailPage : PhoneApplicationPage
    {
        string tempPreviewFileName = "tempPreview.mp3";
        string tempOutputFileName = "tempOutput.mp3";
        /// <summary>
        /// The chooser is created once and reused; its Completed handler resumes any paused music.
        /// </summary>
        SaveRingtoneTask saveRingtoneChooser;
        /// <summary>
        /// Stays 0 unless an ID3 marker is found, after which it keeps the header length for later
        /// slices.
        /// </summary>
        private int songHeaderLength = 0;
        /// <summary>
        /// Largest clip in bytes that is handed to the ringtone chooser: 1048576 bytes, which the
        /// size message shows as 1 MB.
        /// </summary>
        private int allowSongTotalLength = 1048576;


        GameTimer timer;
        SongInfoController Controller = new SongInfoController();
        /// <summary>
        /// Set only when this page paused, or will let the chooser pause, music it does not own,
        /// and cleared once the measure or the chooser is done; every ZuneResume call depends on it.
        /// </summary>
        bool resumeMediaPlayerAfterDone = false;
        /// <summary>
        /// The song this page shows, kept for callbacks that may arrive after another song is
        /// selected.
        /// </summary>
        SongInfo songInfo;
        /// <summary>
        /// The song file that MediaPlaybackFull measures, closed once it has opened.
        /// </summary>
        IsolatedStorageFileStream fullSongFileStream;

        public SongInfoDetailPage()
        {
            InitializeComponent();

            DataContext = App.DetailViewModel;


            saveRingtoneChooser = new SaveRingtoneTask();
            saveRingtoneChooser.Completed += new EventHandler<TaskEventArgs>(saveRingtoneChooser_Completed);

            // Create a timer for this page
            timer = new GameTimer();
            // 333333 ticks of 100 ns is about 33 ms, so the dispatcher is pumped about 30 times a
            // second.
            timer.UpdateInterval = TimeSpan.FromTicks(333333);
            timer.Update += new EventHandler<GameTimerEventArgs>(timer_Update);
            timer.Start();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // This must run before songInfo is captured, so that songInfo holds the history copy
            // when the song was already downloaded.
            CheckSongInfoExist();
            songInfo = App.DetailViewModel.SelectedSongInfo;
            timer.Start();
        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            ZuneResume();
            // Started in the constructor and again on each visit, so the dispatcher is pumped only
            // while the page is shown.
            timer.Stop();
        }

        void timer_Update(object sender, GameTimerEventArgs e)
        {
            // XNA's MediaPlayer, used by the Zune methods, needs FrameworkDispatcher.Update called
            // regularly in a Silverlight app.
            FrameworkDispatcher.Update();
        }

        private void CheckSongInfoExist()
        {
            // A song already in the history replaces the selected instance, so its stored
            // progress, file name and duration are used instead of the fresh one's.
            List<SongInfo> songInfoInHistory = (from song in App.ViewModel.HistoryListItems where song.MusicId == App.DetailViewModel.SelectedSongInfo.MusicId select song).ToList();

            if (songInfoInHistory.Count() > 0)
            {
                App.DetailViewModel.SelectedSongInfo = songInfoInHistory[0];
            }



            // Three states: not fully downloaded shows the download panel; downloaded but
            // unmeasured (DurationTicks 0) shows the analyse button; measured shows the edit
            // panel. The middle branch leaves the panels as they were.
            if (App.DetailViewModel.SelectedSongInfo.DownloadProgressPercent < 100)
            {
                App.DetailViewModel.AnalystSongDurationButtonVisibility = Visibility.Collapsed;
                App.DetailViewModel.DownloadButtonVisibility = Visibility.Visible;
                App.DetailViewModel.DownloadPanelVisibility = Visibility.Visible;
                App.DetailViewModel.EditPanelVisibility = Visibility.Collapsed;
            }
            else if (App.DetailViewModel.SelectedSongInfo.DurationTicks == 0)
            {
                App.DetailViewModel.AnalystSongDurationButtonVisibility = Visibility.Visible;
                App.DetailViewModel.DownloadButtonVisibility = Visibility.Collapsed;
            }
            else
            {
                App.DetailViewModel.DownloadPanelVisibility = Visibility.Collapsed;
                App.DetailViewModel.EditPanelVisibility = Visibility.Visible;
            }
        }


        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // The controller reports back through the two callbacks; the button is hidden at once
            // so a second download cannot be started while one runs.
            Controller.DownloadSongContent(App.DetailViewModel, DownloadSuccessCallback, DownloadFailCallback);
            DownloadButton.Visibility = Visibility.Collapsed;
            DownloadProgress.Visibility = Visibility.Visible;
        }

        private bool DownloadSuccessCallback()
        {
            // songInfo was captured on navigation, so the stored song is the one this page opened
            // with.
            App.ViewModel.AddSongInfo(songInfo);

            ArrayUtils.Sort(App.ViewModel.HistoryListItems, (songInfo) => { return songInfo.AuthorName; });
            // Measuring right after the download lets the edit panel get a duration to slice with.
            GetFullSongDuration();
            return true;
        }

        private void GetFullSongDuration()
        {
            MessageBoxResult result = MessageBox.Show("《鈴聲王》需要分析下載的歌曲，你正在聆聽的音樂將會出現間歇性停頓，要繼續嗎?", "下載完成", MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK)
            {
                // fullSongFileStream is kept outside the using block because the player reads it
                // after this method returns; MediaPlaybackFull_MediaOpened closes it.
                using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storageFile.FileExists(songInfo.LocalFileName))
                    {
                        ZunePause();
                        fullSongFileStream = storageFile.OpenFile(songInfo.LocalFileName, FileMode.Open);
                        MediaPlaybackFull.SetSource(fullSongFileStream);
                        MediaPlaybackFull.Play();
                    }
                }
                // Collapsed on OK even when the file is missing, in which case no measurement
                // starts.
                DownloadGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                // On Cancel the analyse button offers the same measurement later.
                DownloadProgress.Visibility = Visibility.Collapsed;
                AnalystSongDurationButton.Visibility = Visibility.Visible;
            }
        }

        private bool DownloadFailCallback()
        {
            return true;
        }



        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the source means the next check always loads a fresh clip, so slider
            // changes take effect on every press.
            MediaPlayback.Stop();
            MediaPlayback.Source = null;
            // An unmeasured song has no duration to slice with.
            if (App.DetailViewModel.SelectedSongInfo.DurationTicks == 0)
            {
                return;
            }

            if (MediaPlayback.Source == null)
            {
                // Disabled until MediaPlayback_MediaOpened reports the new clip is ready.
                PlayButton.IsEnabled = false;
                using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storageFile.FileExists((DataContext as ViewModels.SongInfoDetailViewModel).SelectedSongInfo.LocalFileName))
                    {
                        IsolatedStorageFileStream fileStream = storageFile.OpenFile((DataContext as ViewModels.SongInfoDetailViewModel).SelectedSongInfo.LocalFileName, FileMode.Open);


                        var reader = new BinaryReader(fileStream);

                        //Seek to position 128 bytes from end  
                        reader.BaseStream.Seek(-128, SeekOrigin.End);
                        var buffer = new byte[3];
                        //Read 3 bytes  
                        reader.Read(buffer, 0, 3);

                        // Finding the ID3 marker makes the header length part of the byte budget
                        // below.
                        if (Memory.Compare(GlobalSettings.ID3, buffer))
                        {
                            songHeaderLength = GlobalSettings.ID3V2_HEADER_LENGTH;
                        }

                        long postTailFileBytesCount = fileStream.Length - songHeaderLength;

                        // Bytes per second times slider milliseconds over 1000 gives a byte
                        // offset. Example: 4,000,000 bytes over 200 s is 20,000 bytes/s, so a
                        // start of 30000 gives offset 600,000 and a length of 20000 gives 400,000
                        // bytes.
                        long startStamp = (long)Math.Floor(postTailFileBytesCount / App.DetailViewModel.SelectedSongInfo.Duration.TotalSeconds * StartPositionSlider.Value / 1000);
                        byte[] buff = new byte[(int)Math.Floor(postTailFileBytesCount / App.DetailViewModel.SelectedSongInfo.Duration.TotalSeconds * DurationSlider.Value / 1000)];
                        fileStream.Seek(startStamp, SeekOrigin.Begin);
                        fileStream.Read(buff, 0, buff.Length);


                        // The file is deleted and recreated so an older, longer clip cannot leave
                        // bytes behind.
                        if (storageFile.FileExists(tempPreviewFileName))
                        {
                            storageFile.DeleteFile(tempPreviewFileName);
                        }
                        using (IsolatedStorageFileStream tempFileStream = new IsolatedStorageFileStream(tempPreviewFileName, FileMode.Create, storageFile))
                        {
                            tempFileStream.Write(buff, 0, buff.Length);
                            tempFileStream.Flush();
                        }
                        // The player reads its stream after SetSource returns, so it gets the
                        // clip's bytes in memory, not the temp stream that the using block closed.
                        MediaPlayback.SetSource(new MemoryStream(buff));

                        fileStream.Close();
                    }
                }
            }
            // Runs even when the song file is missing, in which case no source has been set.
            MediaPlayback.Play();
        }

        private void MediaPlaybackFull_MediaOpened(object sender, RoutedEventArgs e)
        {
            MediaPlaybackFull.Stop();
            // Setting DurationTicks also raises change events for Duration, which the slicing code
            // reads.
            songInfo.DurationTicks = MediaPlaybackFull.NaturalDuration.TimeSpan.Ticks;
            MediaPlaybackFull.Source = null;
            fullSongFileStream.Close();
            // Saving keeps the duration so the song is not measured again on the next visit.
            App.ViewModel.SaveChangesToDB();
            ZuneResume();
            // Cleared after resuming so a later ZuneResume does not resume music the user paused.
            resumeMediaPlayerAfterDone = false;
        }

        private void MediaPlayback_MediaOpened(object sender, RoutedEventArgs e)
        {
            PlayButton.IsEnabled = true;
        }

        void saveRingtoneChooser_Completed(object sender, TaskEventArgs e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                // Only OK and Cancel show a message; any other result just resumes the music.
                MessageBox.Show("鈴聲已經成功保存！");
            }
            else if (e.TaskResult == TaskResult.Cancel)
            {
                MessageBox.Show("鈴聲保存失敗！請與我們聯絡。");
            }

            ZuneResume();
            resumeMediaPlayerAfterDone = false;
        }

        private void SaveRingtoneButton_Click(object sender, EventArgs e)
        {
            // Records the clip size so the 1 MB limit can be checked after the file streams are
            // closed.
            int outputExpectLength = 0;
            // The download panel is still showing, or the song is not measured, so there is no
            // duration to slice with.
            if (DownloadGrid.Visibility == Visibility.Visible || App.DetailViewModel.SelectedSongInfo.DurationTicks == 0)
            {
                MessageBox.Show("請先下載及編輯鈴聲，然後再按這個按鈕保存。", "請先下載", MessageBoxButton.OK);
                return;
            }

            using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storageFile.FileExists((DataContext as ViewModels.SongInfoDetailViewModel).SelectedSongInfo.LocalFileName))
                {
                    IsolatedStorageFileStream fileStream = storageFile.OpenFile((DataContext as ViewModels.SongInfoDetailViewModel).SelectedSongInfo.LocalFileName, FileMode.Open);


                    var reader = new BinaryReader(fileStream);

                    //Seek to position 128 bytes from end  
                    reader.BaseStream.Seek(-128, SeekOrigin.End);
                    var buffer = new byte[3];
                    //Read 3 bytes  
                    reader.Read(buffer, 0, 3);

                    if (Memory.Compare(GlobalSettings.ID3, buffer))
                    {
                        songHeaderLength = GlobalSettings.ID3V2_HEADER_LENGTH;
                    }


                    // Same slicing as in PlayButton_Click, so the saved clip matches the last
                    // preview for the same slider values.
                    long postTailFileBytesCount = fileStream.Length - songHeaderLength;

                    long startStamp = (long)Math.Floor(postTailFileBytesCount / App.DetailViewModel.SelectedSongInfo.Duration.TotalSeconds * StartPositionSlider.Value / 1000);
                    byte[] buff = new byte[(int)Math.Floor(postTailFileBytesCount / App.DetailViewModel.SelectedSongInfo.Duration.TotalSeconds * DurationSlider.Value / 1000)];
                    fileStream.Seek(startStamp, SeekOrigin.Begin);
                    fileStream.Read(buff, 0, buff.Length);
                    outputExpectLength = buff.Length;

                    if (storageFile.FileExists(tempOutputFileName))
                    {
                        storageFile.DeleteFile(tempOutputFileName);
                    }
                    using (IsolatedStorageFileStream tempFileStream = new IsolatedStorageFileStream(tempOutputFileName, FileMode.Create, storageFile))
                    {
                        tempFileStream.Write(buff, 0, buff.Length);
                        tempFileStream.Flush();
                    }

                    fileStream.Close();
                }
                else
                {
                    // The song's file is gone, so there is no clip to hand to the chooser.
                    MessageBox.Show("請先下載及編輯鈴聲，然後再按這個按鈕保存。", "請先下載", MessageBoxButton.OK);
                    return;
                }
            }

            // The chooser reads the clip from isolated storage through the isostore: scheme, so
            // the file must be written before Show.
            saveRingtoneChooser.Source = new Uri("isostore:/" + tempOutputFileName);
            saveRingtoneChooser.DisplayName = App.DetailViewModel.SelectedSongInfo.MusicName;
            saveRingtoneChooser.IsShareable = true;
            // Clips over the limit are never shown to the chooser; the temp file stays written.
            if (outputExpectLength <= allowSongTotalLength)
            {
                MessageBoxResult result = MessageBox.Show("保存鈴聲時，你正在聆聽的音樂將會出現間歇性停頓，要繼續嗎?", "保存鈴聲", MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    // Only marks the music for resuming; ZuneResume in the Completed handler acts
                    // on that mark.
                    ZuneLazyPause();
                    // Display the chooser
                    saveRingtoneChooser.Show();
                }
            }
            else
            {
                // Size is rounded up to two decimals: 1,200,000 bytes is 1.1444 MB, times 100 is
                // 114.44, ceiling 115, so 1.15 is shown.
                MessageBox.Show(string.Format("由於這首歌的音質太高，所以檔案超過了 1MB（現在是{0:0.##}MB），請縮短鈴聲的長度後再試。", Math.Ceiling(outputExpectLength / 1048576.0 * 100) / 100), "檔案太大了", MessageBoxButton.OK);
            }

        }

        private void AnalystSongDurationButton_Click(object sender, RoutedEventArgs e)
        {
            GetFullSongDuration();
        }

        private void MediaPlayback_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            // Any state other than Playing, such as Paused, Stopped or Closed, resumes paused
            // music.
            if (System.Windows.Media.MediaElementState.Playing == MediaPlayback.CurrentState)
            {
                return;
            }
            ZuneResume();
        }


        private void ZunePause()
        {
            // GameHasControl is false while the phone's own player holds the media queue, which is
            // the only case this page pauses.
            if (!MediaPlayer.GameHasControl)
            {
                MediaPlayer.Pause();
                resumeMediaPlayerAfterDone = true;
            }
        }

        private void ZuneLazyPause()
        {
            if (!MediaPlayer.GameHasControl)
            {
                resumeMediaPlayerAfterDone = true;
            }
        }

        private void ZuneResume()
        {
            // Does not clear the flag; each caller that ends a pause clears it itself.
            if (resumeMediaPlayerAfterDone)
            {
                MediaPlayer.Resume();
            }
        }
    }
}
