/*
 * Main panorama page bound to App.ViewModel. It fills the random list on first load, and a Refresh
 * reloads it. A search runs when Enter is pressed: the text is converted through
 * TextConversionController, its result goes to SearchSongByKeyword, and a successful search moves
 * focus to the result list. Picking an item in any list hands it to App.DetailViewModel and opens
 * the detail page. History items can be deleted, with a toast confirming it. Keyboard focus
 * follows which panorama item is selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using RingTone.Settings;
using RingTone.Controllers;
using RingTone.Models;
using Coding4Fun.Phone.Controls;

namespace RingTone
{
    public partial class MainPage : PhoneApplicationPage
    {
        // 建構函式
        public MainPage()
        {
            // DataContext has to be App.ViewModel, because LoadRandomListContent and
            // SearchSongByKeyword cast it back to MainViewModel.
            InitializeComponent();

            // 設定資料結構的目的內容
            DataContext = App.ViewModel;

            // 設定歌曲列表控制器
            Controller = new SongInfoController();

            // 設定文字轉換控制器
            TextController = new TextConversionController();

            // 首次加入主頁時觸發主頁初始載入事件
            Loaded += MainPage_Loaded;
        }

        /// <summary>
        /// These values are compared with MainPano.SelectedIndex, so their order must match the
        /// order of the panorama items; Search is 1.
        /// </summary>
        public enum MainPageSelection : int
        { 
            RandomList,
            Search,
            History,
            About
        }

        private SongInfoController Controller { get; set; }
        private TextConversionController TextController { get; set; }

        // 主頁載入完成後執行
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // 初始載入並列出隨機列表內容
            if (App.ViewModel.RandomListItems.Count == 0)
            {
                // The list is loaded only when empty, so a later Loaded event does not fetch it
                // again; RefreshButton is the explicit reload.
                LoadRandomListContent();
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            
            // 確保所有列表在切回主頁時取消選取狀態
            RandomListBox.SelectedIndex = -1;
            // All three lists are reset to -1 so that picking the same song again still raises
            // SelectionChanged, which skips -1.
            SearchListBox.SelectedIndex = -1;
            HistoryListBox.SelectedIndex = -1;

            // 想在切回首頁並判斷若為搜尋頁則將游標自動focus回搜尋輸入框中 
            SearchBoxKeypadDisplay();
        }

        // 處理 refresh 按鈕
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloads every time; GetRandomList replaces the list's items when the response
            // arrives.
            LoadRandomListContent();
        }

        // 利用 songInfoController 取得歌曲隨機清單並傳入頁面主要內容列表
        private void LoadRandomListContent()
        {
            // ALLNEW (253) is passed as musicType and formatted into SONG_RANDOM_LIST_URL.
            Controller.GetRandomList(
                (int)GlobalSettings.MUSICTYPE.ALLNEW, 
                (DataContext as MainViewModel).RandomListItems);
        }

        // 點擊任意歌曲後觸發
        private void ResultListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The -1 set in OnNavigatedTo also raises this event, so it is skipped here to avoid
            // navigating again.
            if ((sender as ListBox).SelectedIndex != -1)
            {
                // The song is assigned before Navigate, so the detail page finds it already set.
                App.DetailViewModel.SelectedSongInfo = (sender as ListBox).SelectedItem as SongInfo;
                NavigationService.Navigate(new Uri("/SongInfoDetailPage.xaml", UriKind.Relative));
            }
        }

        // 點擊輸入鍵盤 return 鍵時觸發
        private void SearchTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Text that is empty or only spaces is ignored, so no request is sent for it.
            if (e.Key == System.Windows.Input.Key.Enter && SearchTextBox.Text.Trim() != "")
            {
                // 先將繁體字轉成簡體字後再進行 song search api 呼叫
                TextController.TranslateTradToSimp(SearchTextBox.Text, SearchSongByKeyword); 
            }
        }

        // 呼叫 song search api 搜尋相關關鍵字
        private bool SearchSongByKeyword(string inputText) 
        {
            // Always returns true; the bool return only lets this method fit the Func<string,
            // bool> callback type.
            Controller.GetSearchKeywordList(
                    inputText,
                    (DataContext as MainViewModel).SearchListItems,
                    SearchResultSuccessCallback);

            return true;
        }

        // 執行完搜尋，將光標移到 listbox 上
        private bool SearchResultSuccessCallback()
        {
            // Runs only after a fully successful search, so focus moves to a list that was just
            // filled.
            SearchListBox.Focus();

            return true;
        }

        // 處理捷徑連結
        private void WebsiteLink_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.Uri = new Uri(GlobalSettings.COMPANY_URL);
            webBrowserTask.Show();
        }

        // 點擊刪除按鈕後刪除單筆歷史記錄
        private void HistoryListItemDelete_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is the history entry it was opened on.
            SongInfo songInfoToBeDelete = (sender as MenuItem).DataContext as SongInfo;

            // 刪除
            App.ViewModel.DeleteSongInfo(songInfoToBeDelete);

            // 彈出刪除成功提示
            ToastPrompt toast = new ToastPrompt 
            {
                Title = "成功！",
                Message = string.Format("{0} 已經從你的記錄中移除", songInfoToBeDelete.MusicName),
            };
            toast.Show();
        }

        // 主頁面板切換時判斷鍵盤是否要Focus至搜尋欄位
        private void MainPano_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This also runs from OnNavigatedTo, so focus is set the same way after returning to
            // the page.
            SearchBoxKeypadDisplay();
        }

        // 判斷搜尋輸入欄是否要focus輸入游標
        private void SearchBoxKeypadDisplay()
        {
            // 判斷目前搜尋欄狀況
            if (MainPano.SelectedIndex == (int)MainPageSelection.Search)
            {
                // 輸入欄位為空白的情況
                if (SearchTextBox.Text == "")
                {
                    // Focus goes to the box only when it is empty, so existing search text is left
                    // alone.
                    SearchTextBox.Focus();
                }
            }
            // 搜尋欄失去焦點
            else
            {
                // Any other panorama item takes focus away from the search box.
                MainPano.Focus();
            }


        }
    }
}
