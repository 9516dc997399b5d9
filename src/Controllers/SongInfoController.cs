/*
 * Talks to the remote song service over WebClient and pours the results into lists owned by the
 * caller. A random list takes one request. A keyword search takes two: the first collects song
 * ids, the second fetches their details. A download also takes two steps: one request returns a
 * text link, then the linked file is read and saved to isolated storage. Every list request clears
 * its target list when the response arrives. All requests drive the single SystemTray progress
 * indicator, which is shown with stSearch or stConvert while a request runs and hidden when it
 * completes.
 */
using System;
using System.Net;
using System.Linq;
using System.Windows;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Shell;
using RingTone.Extensions;
using RingTone.Models;
using RingTone.Settings;
using RingTone.ViewModels;
using Newtonsoft.Json.Linq;

namespace RingTone.Controllers
{
    /// <summary>
    /// Holds no per-request state; each call builds its own WebClient and closures, so calls run
    /// independently.
    /// </summary>
    public class SongInfoController
    {
        /// <summary>
        /// stSearch is shown while the first request of a list or search runs, and stConvert during
        /// the second stage of a keyword search.
        /// </summary>
        public static string stSearch = "正在搜尋歌曲......";
        public static string stConvert = "正在分析搜尋結果......";

        /// <summary>
        /// callbackFail runs only when the first, link-fetching request is cancelled or fails. If
        /// the file read is cancelled or fails, neither callback runs and the song is left without
        /// a local file. Either callback may be null.
        /// </summary>
        public void DownloadSongContent(SongInfoDetailViewModel viewModel, Func<bool> callbackSuccess, Func<bool> callbackFail)
        {
            // The song being downloaded, which stays the same if another song is selected meanwhile.
            SongInfo songInfo = viewModel.SelectedSongInfo;
            // 下載真正音樂連結內容
            WebClient wcSongContent = new WebClient();
            // On success the link is the response with its first two and last two characters cut
            // off; a 10-character response yields the 6 characters from index 2.
            wcSongContent.DownloadStringCompleted += (sender, args) => 
            {             
                if (args.Cancelled)
                {
                    if (callbackFail != null)
                    {
                        callbackFail();
                    }
                }

                else if (args.Error != null)
                {
                    if (callbackFail != null)
                    {
                        callbackFail();
                    }
                }

                else
                {
                    // result 為真正實體音樂連結
                    string result = args.Result.Substring(2, args.Result.Length - 4);

                    // 啟始 web client 下載音樂
                    Uri uri = new Uri(result);

                    CookieAwareWebClient wc = new CookieAwareWebClient();  
                    // The cookie goes into the container before OpenReadAsync, so it is sent with
                    // the file request to SONG_COOKIE_DOMAIN.
                    wc.CookieContainer.Add(new Uri(GlobalSettings.SONG_COOKIE_DOMAIN), new Cookie("MusicCDN", "mp3.163.com"));
                    // This handler can fire many times before OpenReadCompleted; each call
                    // overwrites the percentage on the song captured at the start.
                    wc.DownloadProgressChanged += (sender1, args1) => {
                        // Writes to the song being downloaded, so the bound view shows its
                        // progress.
                        songInfo.DownloadProgressPercent = args1.ProgressPercentage;
                    };

                    // A cancel or error returns quietly: nothing is saved, LocalFileName keeps its
                    // old value and neither callback runs.
                    wc.OpenReadCompleted += (sender1, args1) =>
                    {
                        if (args1.Cancelled)
                        {
                            return;
                        }

                        if (args1.Error != null)
                        {
                            return;
                        }

                        // 將下載的音樂內容存入 IsolatedStorageFile
                        string trackName = songInfo.MusicId.ToString() + ".mp3";
                        // The file name comes from MusicId, so MusicId 42 is stored as "42.mp3"
                        // and a second download of the same song reuses that name.
                        using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            // The delete is needed because FileMode.CreateNew below throws when
                            // the file already exists.
                            if (storage.FileExists(trackName))
                            {
                                storage.DeleteFile(trackName);
                            }

                            using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(trackName, System.IO.FileMode.CreateNew, storage))
                            {
                                // The buffer is sized to the response stream's Length, so the
                                // whole song is held in memory before it is written.
                                byte[] bytes = new byte[args1.Result.Length];
                                args1.Result.Read(bytes, 0, bytes.Length);
                                stream.Write(bytes, 0, bytes.Length);
                                stream.Flush();
                                // LocalFileName is set only after the bytes are written and
                                // flushed, so a non-null value means the file is on disk.
                                songInfo.LocalFileName = trackName;
                            }
                        }

                        // 換邊畫面顯示成可下載可編輯版型
                        if (viewModel.SelectedSongInfo == songInfo)
                        {
                            // The check is by reference; if the user has picked another song
                            // meanwhile, that song's panels are left untouched.
                            viewModel.EditPanelVisibility = Visibility.Visible;
                            // Both panels are shown only after the file is saved, and only while
                            // the downloaded song is the selected one.
                            viewModel.DownloadPanelVisibility = Visibility.Visible;
                        }

                        // Success is reported after saving, even when the downloaded song is no
                        // longer the selected one.
                        if (callbackSuccess != null)
                        {
                            callbackSuccess();
                        }
                    };

                    // This second request starts only after the link response was parsed; both
                    // steps run on completion events, not in sequence on the caller's thread.
                    wc.OpenReadAsync(uri);
                }
            };

            // 將取得 mp3 實體連結字串
            wcSongContent.DownloadStringAsync(new Uri(viewModel.SelectedSongInfo.MusicDownloadUrl));
        }

        /// <summary>
        /// The old items stay visible until the response arrives. The list is then cleared first,
        /// so a cancelled or failed request leaves it empty rather than stale.
        /// </summary>
        public void GetRandomList(int musicType, IList<SongInfo> songInfoResultList)
        {
            // The tray indicator is global and shared with TextConversionController; it is created
            // once and then reused.
            if (SystemTray.ProgressIndicator == null)
            {
                SystemTray.ProgressIndicator = new ProgressIndicator();
            }
            SystemTray.ProgressIndicator.IsVisible = true;
            SystemTray.ProgressIndicator.Text = stSearch;
            SystemTray.ProgressIndicator.IsIndeterminate = true;

            WebClient downloadResult = new WebClient();
            downloadResult.DownloadStringCompleted += (sender, args) => 
            {
                // 取得 result 結果前先將 result list 清光
                songInfoResultList.Clear();

                // The indicator is hidden before the cancel and error checks, so it never stays on
                // after a finished request.
                if (SystemTray.ProgressIndicator != null)
                {
                    SystemTray.ProgressIndicator.IsIndeterminate = false;
                    SystemTray.ProgressIndicator.IsVisible = false;
                }

                if (args.Cancelled)
                {
                    return;
                }

                if (args.Error != null)
                {
                    return;
                }

                // Parsing runs synchronously inside the completion handler, on the list the caller
                // passed in.
                ConvertRandomListJsonResultToObjectList(args, songInfoResultList);
            };
            // musicType is formatted into SONG_RANDOM_LIST_URL as its decimal text.
            downloadResult.DownloadStringAsync(new Uri(string.Format(GlobalSettings.SONG_RANDOM_LIST_URL, musicType.ToString())));
        }

        /// <summary>
        /// Items are added only when "result" is "1" and "mlist" exists; otherwise the list stays
        /// as it is, which is empty when called from GetRandomList.
        /// </summary>
        public void ConvertRandomListJsonResultToObjectList(DownloadStringCompletedEventArgs args, IList<SongInfo> songInfoResultList)
        {
            // 解析 JSON 並塞入 songInfoResultList
            JObject parseResult = JObject.Parse(args.Result);
            // A missing "result" key makes the indexer return null and ToString throw, so the
            // service must always send it.
            if (parseResult["result"].ToString() == "1" && parseResult["mlist"] != null)
            {
                IList<JToken> songList = parseResult["mlist"].Children().ToList();                
                foreach (JToken song in songList)
                {
                    // int.Parse throws a FormatException on any non-numeric id field, and items
                    // already added before that entry stay in the list.
                    songInfoResultList.Add(new SongInfo
                    {
                        // 網易所使用的歌曲唯一代號
                        MusicId = int.Parse(song["mid"].ToString()),
                        // 網易可下載的歌曲唯一代號
                        AltMusicId = int.Parse(song["umid"].ToString()),
                        // 歌曲類型
                        MusicType = int.Parse(song["ftype"].ToString()),
                        // 歌曲專輯縮圖
                        MusicPic = song["fpic"].ToString(),
                        // 歌曲名稱
                        MusicName = song["name"].ToString(),
                        // 作者名稱
                        AuthorName = song["author"].ToString(),
                        // 作者唯一代號
                        AuthorId = int.Parse(song["starId"].ToString()),
                    });
                }
            }
        }

        /// <summary>
        /// searchSuccessCallback is passed along to ConvertSongInfoJsonResultToObjectList and runs
        /// only if both requests succeed and both report "result" as "1".
        /// </summary>
        public void GetSearchKeywordList(string keyword, IList<SongInfo> songInfoResultList, Func<bool> searchSuccessCallback)
        {
            if (SystemTray.ProgressIndicator == null)
            {
                SystemTray.ProgressIndicator = new ProgressIndicator();
            }
            SystemTray.ProgressIndicator.IsVisible = true;
            SystemTray.ProgressIndicator.Text = stSearch;
            SystemTray.ProgressIndicator.IsIndeterminate = true;            

            WebClient downloadResult = new WebClient();
            downloadResult.DownloadStringCompleted += (sender, args) => 
            {
                if (SystemTray.ProgressIndicator != null)
                {
                    SystemTray.ProgressIndicator.IsIndeterminate = false;
                    SystemTray.ProgressIndicator.IsVisible = false;
                }

                // 取得 result 結果前先將 result list 清光
                songInfoResultList.Clear();

                // The list was already cleared above, so cancelling leaves the search results
                // empty.
                if (args.Cancelled)
                {
                    return;
                }

                if (args.Error != null)
                {
                    return;
                }

                // This first stage only gathers ids; the list is filled by the second request it
                // starts.
                ConvertSearchKeywordListJsonResultToObjectList(args, songInfoResultList, searchSuccessCallback);
            };

            // The keyword is URL-encoded twice, so the percent signs from the first pass are
            // encoded again: "%" becomes "%25".
            downloadResult.DownloadStringAsync(new Uri(string.Format(GlobalSettings.SONG_SEARCH_URL, HttpUtility.UrlEncode(HttpUtility.UrlEncode(keyword)))));
        }

        /// <summary>
        /// When the first response lacks "result" "1" or "songlist", the method stops there. The
        /// list stays empty, the indicator stays hidden and the callback never runs.
        /// </summary>
        public void ConvertSearchKeywordListJsonResultToObjectList(DownloadStringCompletedEventArgs args, IList<SongInfo> songInfoResultList, Func<bool> searchSuccessCallback)
        {
            // 解析 song search api 回傳的結果，先：
            /* 1. 解析 json 為整個搜尋結果清單
                * 2. 將歌曲清單的歌曲唯一代號放進總陣列清單
                */
            JObject searchSongListResult = JObject.Parse(args.Result);
            if (searchSongListResult["result"].ToString() == "1" && searchSongListResult["songlist"] != null)
            {
                IList<JToken> songListResult = searchSongListResult["songlist"].Children().ToList();
                // Ids are kept as their raw text, so no number parsing happens in this stage.
                List<string> songIdList = new List<string>();

                foreach (JToken song in songListResult)
                {
                    songIdList.Add(song["mid"].ToString());
                }

                // The indicator was hidden by the first completion handler, so it is shown again
                // for the second request with stConvert.
                if (SystemTray.ProgressIndicator == null)
                {
                    SystemTray.ProgressIndicator = new ProgressIndicator();
                }
                SystemTray.ProgressIndicator.IsVisible = true;
                SystemTray.ProgressIndicator.Text = stConvert;
                SystemTray.ProgressIndicator.IsIndeterminate = true;

                // 再去呼叫 list 歌曲筆數的 api 再去取得每首歌的詳細內容
                WebClient wcSongInfo = new WebClient();
                // This handler hides the indicator again before it checks for cancel or error.
                wcSongInfo.DownloadStringCompleted += (sender, songInfoWcArgs) => 
                {
                    if (SystemTray.ProgressIndicator != null)
                    {
                        SystemTray.ProgressIndicator.IsIndeterminate = false;
                        SystemTray.ProgressIndicator.IsVisible = false;
                    }

                    if (songInfoWcArgs.Cancelled)
                    {
                        return;
                    }

                    if (songInfoWcArgs.Error != null)
                    {
                        return;
                    }

                    ConvertSongInfoJsonResultToObjectList(songInfoWcArgs, songInfoResultList, searchSuccessCallback);
                };

                // The ids go into SONG_INFO_URL joined with commas: ids 12, 34 and 56 become
                // "12,34,56". An empty songlist sends an empty id string.
                wcSongInfo.DownloadStringAsync(new Uri(string.Format(GlobalSettings.SONG_INFO_URL, string.Join(",", songIdList.ToArray()))));
            }
        }

        /// <summary>
        /// Maps each song entry to a SongInfo the same way ConvertRandomListJsonResultToObjectList
        /// does. The callback is invoked with no null check, so the caller must supply one.
        /// </summary>
        public void ConvertSongInfoJsonResultToObjectList(DownloadStringCompletedEventArgs args, IList<SongInfo> songInfoResultList, Func<bool> searchSuccessCallback)
        {
            // 解析 JSON 並塞入 songInfoResultList
            JObject songInfoSearchResult = JObject.Parse(args.Result);
            // When the check fails, the list stays empty and the callback is not called.
            if (songInfoSearchResult["result"].ToString() == "1" && songInfoSearchResult["songlist"] != null)
            {
                IList<JToken> songList = songInfoSearchResult["songlist"].Children().ToList();
  
                foreach (JToken song in songList)
                {
                    songInfoResultList.Add(new SongInfo
                    {
                        // 網易所使用的歌曲唯一代號
                        MusicId = int.Parse(song["mid"].ToString()),
                        // 網易可下載的歌曲唯一代號
                        AltMusicId = int.Parse(song["umid"].ToString()),
                        // 歌曲類型
                        MusicType = int.Parse(song["ftype"].ToString()),
                        // 歌曲專輯縮圖
                        MusicPic = song["fpic"].ToString(),
                        // 歌曲名稱
                        MusicName = song["name"].ToString(),
                        // 作者名稱
                        AuthorName = song["author"].ToString(),
                        // 作者唯一代號
                        AuthorId = int.Parse(song["starId"].ToString()),

                    });
                }

                // This runs after every item has been added, so the callback sees the full result
                // list.
                searchSuccessCallback();
            }
        }
    }
}
