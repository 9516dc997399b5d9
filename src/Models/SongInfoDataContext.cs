using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using Microsoft.Phone.Data.Linq.Mapping;
using System.Windows;
using System.Runtime.Serialization.Json;

using System.Windows.Media.Imaging;
using System.Net;

using System;
using RingTone.Settings;

namespace RingTone.Models
{
    /// <summary>
    /// Represents the database connection/the schema for the local database.
    /// </summary>
    public class SongInfoDataContext : DataContext
    {
        // Specify a single table for the song items.
        public Table<SongInfo> Items;
        // Pass the connection string to the base class.
        public SongInfoDataContext(string connectionString)
            : base(connectionString)
        { }
    }

    /// <summary>
    /// Represents a song table within our local database.
    /// </summary>
    [Table]
    public class SongInfo : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// Use during insert to auto-generate values in the database when the row is added.
        /// </summary>
        /// <remarks>
        /// Do not edit.
        /// </remarks>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int SongInfoId
        {
            get
            {
                return _songInfoId;
            }
            set
            {
                if (_songInfoId != value)
                {
                    NotifyPropertyChanging("SongInfoId");
                    _songInfoId = value;
                    NotifyPropertyChanged("SongInfoId");
                }
            }
        }

        private int _songInfoId;


        [Column]
        public int MusicId
        {
            get
            {
                return _musicId;
            }
            set
            {
                if (_musicId != value)
                {
                    NotifyPropertyChanging("MusicId");
                    _musicId = value;
                    NotifyPropertyChanged("MusicId");
                }
            }
        }

        private int _musicId;

        [Column]
        public int AltMusicId
        {
            get
            {
                return _altMusicId;
            }
            set
            {
                if (_altMusicId != value)
                {
                    NotifyPropertyChanging("AltMusicId");
                    _altMusicId = value;
                    NotifyPropertyChanged("AltMusicId");
                }
            }
        }

        private int _altMusicId;

        [Column]
        public int MusicType
        {
            get
            {
                return _musicType;
            }
            set
            {
                if (_musicType != value)
                {
                    NotifyPropertyChanging("MusicType");
                    _musicType = value;
                    NotifyPropertyChanged("MusicType");
                }
            }
        }

        private int _musicType;

        [Column]
        public string MusicPic
        {
            get
            {
                return _musicPic;
            }
            set
            {
                if (_musicPic != value)
                {
                    NotifyPropertyChanging("MusicPic");
                    NotifyPropertyChanging("MusicPicBitmap");
                    _musicPic = value;
                    NotifyPropertyChanged("MusicPic");
                    NotifyPropertyChanged("MusicPicBitmap");
                }
            }
        }

        private string _musicPic;

        [Column]
        public string MusicName
        {
            get
            {
                return _musicName;
            }
            set
            {
                if (_musicName != value)
                {
                    NotifyPropertyChanging("MusicName");
                    _musicName = value;
                    NotifyPropertyChanged("MusicName");
                }
            }
        }

        private string _musicName;


        [Column]
        public string AuthorName
        {
            get
            {
                return _authorName;
            }
            set
            {
                if (_authorName != value)
                {
                    NotifyPropertyChanging("AuthorName");
                    _authorName = value;
                    NotifyPropertyChanged("AuthorName");
                }
            }
        }

        private string _authorName;

        [Column]
        public int AuthorId
        {
            get
            {
                return _authorId;
            }
            set
            {
                if (_authorId != value)
                {
                    NotifyPropertyChanging("AuthorId");
                    _authorId = value;
                    NotifyPropertyChanged("AuthorId");
                }
            }
        }

        private int _authorId;

        [Column]
        public int DownloadProgressPercent
        {
            get
            {
                return _downloadProgressPercent;
            }
            set
            {
                if (_downloadProgressPercent != value)
                {
                    NotifyPropertyChanging("DownloadProgressPercent");
                    _downloadProgressPercent = value;
                    NotifyPropertyChanged("DownloadProgressPercent");
                    NotifyPropertyChanged("DownloadProcessBarWidth");
                }
            }
        }

        private int _downloadProgressPercent = 0;


        [Column]
        public string LocalFileName
        {
            get
            {
                return _localFileName;
            }
            set
            {
                if (_localFileName != value)
                {
                    NotifyPropertyChanging("LocalFileName");
                    _localFileName = value;
                    NotifyPropertyChanged("LocalFileName");
                }
            }
        }

        private string _localFileName;


        [Column]
        public Int64 DurationTicks
        {
            get
            {
                return _durationTicks;
            }
            set
            {
                if (_durationTicks != value)
                {
                    NotifyPropertyChanging("DurationTicks");
                    _durationTicks = value;
                    NotifyPropertyChanged("DurationTicks");
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        private Int64 _durationTicks = 0;

        public TimeSpan Duration
        {
            get
            {
                
                return new TimeSpan(DurationTicks);
            }
        }


        public int DownloadProcessBarWidth
        {
            get
            {
                return DownloadProgressPercent * 3;
            }
        }

        public BitmapImage MusicPicBitmap
        {
            get
            {
                Uri uri = new Uri(_musicPic);
                return new BitmapImage(uri);
            }
        }

        public string MusicDownloadUrl
        {
            get
            {
                return String.Format(GlobalSettings.SONG_DOWNLOAD_URL, HttpUtility.UrlEncode(HttpUtility.UrlEncode(MusicName)), HttpUtility.UrlEncode(HttpUtility.UrlEncode(AuthorName)));
            }
        }   

        public override string ToString()
        {
            return String.Format("SongInfo: {0}", _musicId.ToString());
        }


        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify Silverlight that a property has changed.
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this,
                        new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        // Used to notify Silverlight that a property is about to change
        private void NotifyPropertyChanging(String propertyName)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (null != handler)
            {
                handler(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
}
