/*
 * Holds the detail page's selected song and the visibility of its download panel, edit panel and
 * two buttons. The page sets these from the song's download progress and duration, and bindings
 * pick up each change through PropertyChanged. Each visibility setter raises the event only when
 * the value actually differs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using RingTone.Models;


namespace RingTone.ViewModels
{
    public class SongInfoDetailViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The song shown on the detail page.
        /// </summary>
        public SongInfo SelectedSongInfo { get; set; }

        /// <summary>
        /// Visible is the enum's zero value, so every panel and button starts visible until the
        /// page sets it.
        /// </summary>
        private Visibility _downloadPanelVisibility;

        public Visibility DownloadPanelVisibility
        {
            get { return _downloadPanelVisibility; }
            set
            {
                // Skipping equal values means repeated setting by CheckSongInfoExist causes no
                // extra binding refresh.
                if (_downloadPanelVisibility != value)
                {
                    _downloadPanelVisibility = value;
                    NotifyPropertyChanged("DownloadPanelVisibility");
                }
            }
        }
        private Visibility _editPanelVisibility;

        public Visibility EditPanelVisibility
        {
            get { return _editPanelVisibility; }
            set
            {
                if (_editPanelVisibility != value)
                {
                    _editPanelVisibility = value;
                    NotifyPropertyChanged("EditPanelVisibility");
                }
            }
        }
        private Visibility _downloadButtonVisibility;

        public Visibility DownloadButtonVisibility
        {
            get { return _downloadButtonVisibility; }
            set
            {
                if (_downloadButtonVisibility != value)
                {
                    _downloadButtonVisibility = value;
                    NotifyPropertyChanged("DownloadButtonVisibility");
                }
            }
        }

        private Visibility _analystSongDurationButtonVisibility;

        public Visibility AnalystSongDurationButtonVisibility
        {
            get { return _analystSongDurationButtonVisibility; }
            set
            {
                if (_analystSongDurationButtonVisibility != value)
                {
                    _analystSongDurationButtonVisibility = value;
                    NotifyPropertyChanged("AnalystSongDurationButtonVisibility");
                }
            }
        }


        


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is attached, so setting properties before binding is
        /// harmless.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
