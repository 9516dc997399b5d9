// What the phone's build tools generate from SongInfoDetailPage.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Coding4Fun.Phone.Controls;

namespace RingTone
{
    public partial class SongInfoDetailPage : PhoneApplicationPage
    {
        internal Grid DownloadGrid;
        internal Button DownloadButton;
        internal Border DownloadProgress;
        internal Button AnalystSongDurationButton;
        internal Slider StartPositionSlider;
        internal Slider DurationSlider;
        internal RoundButton PlayButton;
        internal MediaElement MediaPlayback;
        internal MediaElement MediaPlaybackFull;

        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/RingTone;component/SongInfoDetailPage.xaml", UriKind.Relative));
            DownloadGrid = (Grid)FindName("DownloadGrid");
            DownloadButton = (Button)FindName("DownloadButton");
            DownloadProgress = (Border)FindName("DownloadProgress");
            AnalystSongDurationButton = (Button)FindName("AnalystSongDurationButton");
            StartPositionSlider = (Slider)FindName("StartPositionSlider");
            DurationSlider = (Slider)FindName("DurationSlider");
            PlayButton = (RoundButton)FindName("PlayButton");
            MediaPlayback = (MediaElement)FindName("MediaPlayback");
            MediaPlaybackFull = (MediaElement)FindName("MediaPlaybackFull");
        }
    }
}
