/*
 * Sets up the app's shared state and phone frame at startup. The constructor makes sure the
 * songInfo database exists in isolated storage, then builds the shared MainViewModel and loads its
 * collections from that database. DetailViewModel is created on first use and then reused. The
 * root frame is a TransitionFrame, and it becomes the visible root only after its first navigation
 * completes. Navigation failures and unhandled exceptions break into an attached debugger and do
 * nothing else.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using RingTone.Models;
using RingTone.ViewModels;

namespace RingTone
{
    public partial class App : Application
    {
        /// <summary>
        /// Assigned once in the constructor, after the database check; ViewModel returns this field
        /// and has no setter, so every page shares that one instance.
        /// </summary>
        private static MainViewModel viewModel;
        private static SongInfoDetailViewModel detailViewModel;
        public static MainViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards, so the main page can set SelectedSongInfo
        /// here before navigating and the detail page reads the same object.
        /// </summary>
        public static SongInfoDetailViewModel DetailViewModel
        {
            get
            {
                if (detailViewModel == null)
                {
                    detailViewModel = new SongInfoDetailViewModel{};
                }
                return detailViewModel;
            }
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        // 建構函式
        public App()
        {
            // 全域性未處理異常處理
            UnhandledException += Application_UnhandledException;

            // 顯示圖形分析資訊。
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // The counter is turned on only when a debugger is attached, so normal runs never
                // show it.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            InitializeComponent();

            // 標準的 Silverlight 初始化
            InitializePhoneApplication();

            // 建立單例 database
            string DBConnectionString = "Data Source=isostore:/songInfo.sdf";
            // This context is disposed right after the check; MainViewModel gets only the
            // connection string and uses it on its own.
            using (SongInfoDataContext db = new SongInfoDataContext(DBConnectionString))
            {
                // The schema is created only when the file is missing, so songs saved in earlier
                // runs are kept.
                if (!db.DatabaseExists())
                {
                    // 如果 DB 中沒有songInfo的資料表，系統會自動建立它
                    db.CreateDatabase();
                    // 提交 Database schema 的建立
                    db.SubmitChanges();
                }
            }

            // This must run after the using block, because LoadCollectionsFromDatabase reads from
            // the database the block may have just created.
            viewModel = new MainViewModel(DBConnectionString);
            viewModel.LoadCollectionsFromDatabase();
        }

        // 啟動時執行的程式碼，例如來自 Launch 功能表項目
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // 啟用程式時執行的程式碼 (取自背景)
        // 此程式碼在每次執行個體切換時不會執行
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // 停用程式時執行的程式碼 (傳送至背景)
        // 此程式碼在每次執行個體切換時不會執行
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // 於程式關閉時執行的程式碼
        // 此程式碼在每次執行個體切換時不會執行
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // 如果無法瀏覽，就執行具有導覽失敗的程式碼
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Without a debugger this handler does nothing, so the failure is left as it is.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        // 為發生的未處理例外狀況程式碼
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is never set, so with or without a debugger the exception stays unhandled
            // after this runs.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        #region Phone 應用程式初始化

        // 避免使用多個初始化
        private bool phoneApplicationInitialized = false;

        // 請勿將任何其他初始化新增到此方法中
        private void InitializePhoneApplication()
        {
            // The guard makes repeated calls harmless, so the frame and its handlers are set up
            // only once.
            if (phoneApplicationInitialized)
            {
                return;
            }

            // 請勿變更此設定，除非您已進行研究，瞭解此為何有必要執行
            RootFrame = new TransitionFrame();
            // Root visual assignment waits for the first Navigated event, so the frame is shown
            // only once it holds a page.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 處理瀏覽失敗
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 可準備好進行使用
            phoneApplicationInitialized = true;
        }

        // 請勿將任何其他初始化新增到此方法中
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 將根視覺效果設定為可供繪製應用程式的視覺效果。
            if (RootVisual != RootFrame)
            {
                // The handler removes itself below, so this assignment happens at most once.
                RootVisual = RootFrame;
            }

            // 解除註冊事件以免以後呼叫。
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
