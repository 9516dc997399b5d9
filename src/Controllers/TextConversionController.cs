using System;
using System.Net;
using Microsoft.Phone.Shell;

using RingTone.Settings;

namespace RingTone.Controllers
{
    /// <summary>
    /// 目前 XML 解析無法正確解析出簡體字
    /// 透過 gg 繁簡轉換搜尋結果的 html 來取得正確的時下流行音樂關鍵字
    /// </summary>
    public class TextConversionController
    {
        public static string beginTag = "搜索 <b>";
        public static string endTag = "</b> 结果";
        public static string stSearch = "準備搜尋歌曲......";
 
        /// <summary>
        /// Shows the shared tray progress indicator, downloads the TRANSLATE_URL page for the
        /// trimmed, URL-encoded input, and passes the decoded text between beginTag and endTag to
        /// callback. Callback is never called on cancel, error or a page without both tags.
        /// </summary>
        public void TranslateTradToSimp(string inputText, Func<string, bool> callback)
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
                // The indicator is hidden before the cancel and error checks, so a failed request
                // does not leave it spinning.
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

                string result = args.Result;
                int beginPosition = result.IndexOf(beginTag);
                int endPosition = result.IndexOf(endTag);
                // A page without either tag, such as a changed layout, holds no keyword.
                if (beginPosition < 0 || endPosition < 0)
                {
                    return;
                }
                // The text starts right after beginTag's 6 characters: with beginTag at 10 and
                // endTag at 20, it is taken from index 16 with length 4.
                string simpText = result.Substring(beginPosition + beginTag.Length, endPosition - beginPosition - beginTag.Length);
                // The text is cut from raw HTML, so entities are decoded before it is used as a
                // keyword.
                callback(HttpUtility.HtmlDecode(simpText));
            };
            downloadResult.DownloadStringAsync(new Uri(string.Format(GlobalSettings.TRANSLATE_URL, HttpUtility.UrlEncode(inputText.Trim()))));
        }
    }
}
