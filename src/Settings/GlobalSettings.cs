/*
 * Shared static settings: request address templates with numbered placeholders, the Referer sent
 * by CookieAwareWebClient, transfer sizes, a tag byte marker and a process-wide cookie container.
 */
using System.Net;

namespace RingTone.Settings
{
    public class GlobalSettings
    {
        public static string SONG_RANDOM_LIST_URL = "http://idj.163.com/idj/gpls?act=gedan&random=true&gedanId={0}";
        public static string SONG_SEARCH_URL = "http://idj.163.com/idj/sm?type=search&page=1&keyword={0}&pagesize=100";
        public static string SONG_INFO_URL = "http://idj.163.com/idj/gmis?ftype=0&fid=0&id={0}";
        public static string TRANSLATE_URL = "http://www.youdao.com/m/search?q={0}&keyfrom=bottom.m&vendor=";
        /// <summary>
        /// This template takes two values, {0} then {1}, unlike the single-placeholder templates
        /// above.
        /// </summary>
        public static string SONG_DOWNLOAD_URL = "http://idj.163.com/idj/sus/{0}__{1}__mid";
        public static string SONG_HEADER_REFERER = "http://idj.163.com";
        public static string SONG_COOKIE_DOMAIN = "http://music.ph.126.net";
        public static string COMPANY_URL = "http://www.company.example";
        public static int BUFFER_SIZE = 1448;
        public static int ID3V2_HEADER_LENGTH = 200;
        public static readonly byte[] ID3 = new byte[] { (byte)'T', (byte)'A', (byte)'G' };
        /// <summary>
        /// Being static, this one container is shared by every user of GlobalSettings for the life
        /// of the process.
        /// </summary>
        public static CookieContainer DownloadSiteCookie = new CookieContainer();

        public enum MUSICTYPE
        {
            ALLNEW = 253
        }
    }
}
