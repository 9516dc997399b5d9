/*
 * View model that keeps three song lists for the UI and mirrors the history list in a local
 * database. Loading replaces the history with the stored rows sorted by author. Adding commits to
 * the database before updating the list, while deleting removes from the list before committing
 * and then removes the song's file from isolated storage. SaveChangesToDB commits edits made to
 * songs already tracked.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using RingTone.Models;

namespace RingTone
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private SongInfoDataContext SongDB { get; set; }

        public MainViewModel(string songDBConnectionString)
        {
            RandomListItems = new ObservableCollection<SongInfo>();
            SearchListItems = new ObservableCollection<SongInfo>();
            HistoryListItems = new ObservableCollection<SongInfo>();

            SongDB = new SongInfoDataContext(songDBConnectionString);
        }

        public ObservableCollection<SongInfo> RandomListItems { get; private set; }

        public ObservableCollection<SongInfo> SearchListItems { get; private set; }

        public ObservableCollection<SongInfo> HistoryListItems { get; private set; }

        public void LoadCollectionsFromDatabase()
        {
            var songInfoInDB = from SongInfo songInfo in SongDB.Items
                               orderby songInfo.AuthorName
                               select songInfo;
            
            // Count() runs the query once and the collection constructor runs it again; an empty
            // table leaves the current history list as it is.
            if (songInfoInDB.Count() != 0)
            { 
                HistoryListItems = new ObservableCollection<SongInfo>(songInfoInDB);
            }
        }

        public void AddSongInfo(SongInfo newSongInfo)
        {
            SongDB.Items.InsertOnSubmit(newSongInfo);
            // If the commit throws, the song is not added to the history list.
            SongDB.SubmitChanges();
            
            HistoryListItems.Add(newSongInfo);
        }

        public void DeleteSongInfo(SongInfo songInfoForDelete)
        {
            // The file name is read before the row is deleted, so the file can still be removed
            // afterwards.
            string songURI = songInfoForDelete.LocalFileName;

            HistoryListItems.Remove(songInfoForDelete);

            SongDB.Items.DeleteOnSubmit(songInfoForDelete);
            SongDB.SubmitChanges();

            using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoFile.FileExists(songURI))
                {
                    isoFile.DeleteFile(songURI);
                }
            }
        }

        public void SaveChangesToDB()
        {
            SongDB.SubmitChanges();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
