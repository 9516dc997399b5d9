// Stand-in for the music service (idj.163.com and its MP3 host music.ph.126.net) and for the
// text-conversion page (www.youdao.com): an HTTP server on this machine that the app's own URLs
// reach when it is set as the HTTP proxy. It answers from catalogue.json and makes each song's MP3
// on request.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MusicService
{
    public class MusicServer : IDisposable
    {
        // Traditional characters of the catalogue and their simplified forms.
        private const string Traditional = "話後來劉紅陳愛轉傑倫";
        private const string Simplified = "话后来刘红陈爱转杰伦";
        // MPEG-1 Layer III bitrates in kbps, by the header's bitrate index.
        private static readonly int[] Bitrates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private readonly HttpListener listener = new HttpListener();
        private readonly JArray catalogue;

        // Port 0 takes a free one.
        public MusicServer(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            Requests = new ConcurrentQueue<string>();
            using (StreamReader reader = new StreamReader(typeof(MusicServer).Assembly.GetManifestResourceStream("catalogue.json")))
            {
                catalogue = JArray.Parse(reader.ReadToEnd());
            }
            // Requests through a proxy name the remote host, so every host name is taken.
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        // Host, path and query of every request, in the order they came.
        public ConcurrentQueue<string> Requests { get; private set; }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Uri url = context.Request.Url;
            string path = url.AbsolutePath;
            Requests.Enqueue(url.Host + url.PathAndQuery);
            object answer = null;
            if (url.Host == "idj.163.com" && path == "/idj/gpls")
            {
                answer = Query(url, "gedanId") != "253" ? Result("0") : Result("1", "mlist", catalogue.OrderBy(song => Random.Shared.Next()).Select(Row));
            }
            else if (url.Host == "idj.163.com" && path == "/idj/sm")
            {
                // The app encodes the keyword twice.
                string keyword = WebUtility.UrlDecode(WebUtility.UrlDecode(Query(url, "keyword")));
                answer = Result("1", "songlist", catalogue.Where(song => ((string)song["name"]).Contains(keyword) || ((string)song["author"]).Contains(keyword)).Select(song => new JObject(new JProperty("mid", song["mid"]))));
            }
            else if (url.Host == "idj.163.com" && path == "/idj/gmis")
            {
                answer = Result("1", "songlist", Query(url, "id").Split(',').Select(Song).Where(song => song != null).Select(Row));
            }
            else if (url.Host == "idj.163.com" && path.StartsWith("/idj/sus/"))
            {
                // {name}__{author}__mid, both encoded twice; the address comes wrapped in two characters at each end.
                string[] parts = path.Substring(9).Split("__").Select(part => WebUtility.UrlDecode(WebUtility.UrlDecode(part))).ToArray();
                JToken song = catalogue.FirstOrDefault(s => (string)s["name"] == parts[0] && (string)s["author"] == parts[1]);
                answer = song == null ? null : "[\"http://music.ph.126.net/" + song["mid"] + ".mp3\"]";
            }
            else if (url.Host == "music.ph.126.net")
            {
                JToken song = Song(Path.GetFileNameWithoutExtension(path));
                bool allowed = (context.Request.Headers["Cookie"] ?? "").Contains("MusicCDN=mp3.163.com") && context.Request.Headers["Referer"] == "http://idj.163.com";
                answer = song == null ? null : allowed ? Mp3(song) : (object)HttpStatusCode.Forbidden;
            }
            else if (url.Host == "www.youdao.com" && path == "/m/search")
            {
                string simplified = new string(WebUtility.UrlDecode(Query(url, "q")).Select(c => Traditional.IndexOf(c) < 0 ? c : Simplified[Traditional.IndexOf(c)]).ToArray());
                answer = "<html><body><p>搜索 <b>" + WebUtility.HtmlEncode(simplified) + "</b> 结果</p></body></html>";
            }
            Respond(context.Response, answer ?? HttpStatusCode.NotFound);
        }

        private static void Respond(HttpListenerResponse response, object answer)
        {
            byte[] body = answer as byte[] ?? Encoding.UTF8.GetBytes(answer is HttpStatusCode ? "" : answer.ToString());
            if (answer is HttpStatusCode)
            {
                response.StatusCode = (int)answer;
            }
            try
            {
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The app went away before the answer was sent.
            }
        }

        private static string Query(Uri url, string name)
        {
            string pair = url.Query.TrimStart('?').Split('&').FirstOrDefault(p => p.StartsWith(name + "="));
            return pair == null ? "" : pair.Substring(name.Length + 1);
        }

        private JToken Song(string mid)
        {
            return catalogue.FirstOrDefault(song => song["mid"].ToString() == mid);
        }

        private static JObject Result(string result, string listName = null, System.Collections.Generic.IEnumerable<JObject> list = null)
        {
            JObject answer = new JObject(new JProperty("result", result));
            if (listName != null)
            {
                answer[listName] = new JArray(list);
            }
            return answer;
        }

        // A song as the service lists it.
        private static JObject Row(JToken song)
        {
            return new JObject(new[] { "mid", "umid", "ftype", "fpic", "name", "author", "starId" }.Select(name => new JProperty(name, song[name])));
        }

        // Constant-bitrate MPEG-1 Layer III frames (48 kHz, mono, silent) for the song's seconds,
        // ending in a 128-byte ID3v1 tag for the songs marked so.
        private static byte[] Mp3(JToken song)
        {
            int kbps = (int)song["kbps"];
            int frameLength = 144 * kbps * 1000 / 48000;
            int frames = (int)song["seconds"] * 48000 / 1152;
            MemoryStream mp3 = new MemoryStream();
            for (int i = 0; i < frames; i++)
            {
                byte[] frame = new byte[frameLength];
                frame[0] = 0xFF;
                frame[1] = 0xFB;
                frame[2] = (byte)((Array.IndexOf(Bitrates, kbps) << 4) | (1 << 2));
                frame[3] = 0xC4;
                mp3.Write(frame, 0, frame.Length);
            }
            if ((bool)song["tag"])
            {
                byte[] tag = new byte[128];
                Encoding.ASCII.GetBytes("TAG").CopyTo(tag, 0);
                tag[127] = 0xFF;
                mp3.Write(tag, 0, tag.Length);
            }
            return mp3.ToArray();
        }
    }
}
