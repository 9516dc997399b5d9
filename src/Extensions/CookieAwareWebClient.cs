/*
 * A WebClient that shares one cookie container among its HTTP requests and puts the Referer from
 * the global settings on every request.
 */
using RingTone.Settings;
using System;
using System.Net;
using System.Security;

namespace RingTone.Extensions
{
    public class CookieAwareWebClient : WebClient
    {
        public CookieContainer CookieContainer { get; set; }

        [SecuritySafeCritical]
        public CookieAwareWebClient()
        {
            if (null == CookieContainer)
            {
                CookieContainer = new CookieContainer();
            }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // Only HTTP requests carry cookies, and sharing the container lets cookies set by one
            // response go out on later calls from the same client.
            if (request is HttpWebRequest)
            {
                (request as HttpWebRequest).CookieContainer = CookieContainer;
            }
            request.Headers["Referer"] = GlobalSettings.SONG_HEADER_REFERER;
            return request;
        }
    }
}
