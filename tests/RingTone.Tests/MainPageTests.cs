/*
 * Tests of the main page's network use against the local music service. They cover loading the
 * random list on start and on refresh, searching by a keyword that first goes through a conversion
 * page, sending nothing for a blank keyword, and failures that leave lists empty and start no
 * search. The service keeps one request log for the whole run, so each test counts requests before
 * acting and checks only the difference. Settings changed for a failure are put back before the
 * next step, because they are static and shared.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using RingTone.Controllers;
using RingTone.Models;
using RingTone.Settings;
using Xunit;

namespace RingTone.Tests
{
    public class MainPageTests
    {
        /// <summary>
        /// Host and path prefix of the random list request, which Phone.Requests matches with
        /// StartsWith.
        /// </summary>
        private const string RandomList = "idj.163.com/idj/gpls?act=gedan&random=true&gedanId=253";

        [Fact]
        public void RandomListFillsFromList253OnFirstLoadAndAgainOnRefresh()
        {
            // The count is taken before start because the log also holds requests from earlier
            // tests.
            int before = Phone.Requests(RandomList);
            App app;
            MainPage page = Phone.Start(out app);
            // Starting the page makes exactly one request for list 253.
            Assert.Equal(before + 1, Phone.Requests(RandomList));

            // The items are cleared first, so the wait below can only pass once the refresh has
            // filled them again, not because of the load at start.
            App.ViewModel.RandomListItems.Clear();
            Phone.Descendants(page).OfType<Button>().Single(button => (string)button.Content == "重新整理").Tap();
            ListBox randomList = (ListBox)page.FindName("RandomListBox");
            Phone.WaitFor(() => Phone.Rows(randomList).Length == Phone.Catalogue.Length);
            Assert.Equal(before + 2, Phone.Requests(RandomList));
        }

        [Fact]
        public void TraditionalKeywordAndEnterFillTheSearchListAndFocusIt()
        {
            App app;
            MainPage page = Phone.Start(out app);
            TextBox searchBox = (TextBox)page.FindName("SearchTextBox");
            ListBox searchList = (ListBox)page.FindName("SearchListBox");

            searchBox.Type("劉若英");
            searchBox.ReleaseKey(Key.Enter);
            // The row shows the catalogue's form of the singer's name, not the typed one, so the
            // keyword went through conversion before the search.
            Phone.WaitFor(() => Phone.Rows(searchList).SequenceEqual(new[] { "后来 刘若英" }) && FocusManager.GetFocusedElement() == searchList);
        }

        [Fact]
        public void BlankKeywordSendsNoRequest()
        {
            App app;
            MainPage page = Phone.Start(out app);
            TextBox searchBox = (TextBox)page.FindName("SearchTextBox");
            int before = Phone.Requests("www.youdao.com/m/search");

            // A keyword of only spaces counts as blank.
            searchBox.Type("   ");
            searchBox.ReleaseKey(Key.Enter);
            // A real keyword follows; once its rows show, only its conversion has been asked for.
            searchBox.Type("光良");
            searchBox.ReleaseKey(Key.Enter);
            Phone.WaitFor(() => Phone.Rows((ListBox)page.FindName("SearchListBox")).SequenceEqual(new[] { "童话 光良" }));
            // One more request means only the second keyword reached the conversion page; had the
            // blank one gone too, the count would be two more.
            Assert.Equal(before + 1, Phone.Requests("www.youdao.com/m/search"));
        }

        [Fact]
        public void FailuresLeaveTheListsEmptyOrStartNoSearch()
        {
            App app;
            MainPage page = Phone.Start(out app);

            // The music service cannot be reached: the refreshed list is left empty.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);
            closed.Stop();
            Phone.Descendants(page).OfType<Button>().Single(button => (string)button.Content == "重新整理").Tap();
            Phone.WaitFor(() => ((ListBox)page.FindName("RandomListBox")).Children.Count == 0);
            // The proxy is pointed back at the service so the later steps and tests reach it.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Phone.Service.Port);

            // A result other than "1" leaves the list empty.
            SongInfo[] stale = { new SongInfo { MusicName = "旧", AuthorName = "旧" } };
            System.Collections.ObjectModel.ObservableCollection<SongInfo> list = new System.Collections.ObjectModel.ObservableCollection<SongInfo>(stale);
            int before = Phone.Requests("idj.163.com/idj/gpls");
            new SongInfoController().GetRandomList(254, list);
            // Waiting on both the request count and the empty list makes sure the reply was
            // handled, not only that the call started.
            Phone.WaitFor(() => Phone.Requests("idj.163.com/idj/gpls") == before + 1 && list.Count == 0);

            // A failing conversion page starts no search; the next search is the only one.
            TextBox searchBox = (TextBox)page.FindName("SearchTextBox");
            // Saved so it can be restored below, because GlobalSettings is static and shared by
            // every test.
            string translateUrl = GlobalSettings.TRANSLATE_URL;
            GlobalSettings.TRANSLATE_URL = "http://www.youdao.com/m/missing?q={0}";
            int searches = Phone.Requests("idj.163.com/idj/sm");
            searchBox.Type("童話");
            searchBox.ReleaseKey(Key.Enter);
            // The count is compared with 1 and not with a before value, because nothing else asks
            // for that path.
            Phone.WaitFor(() => Phone.Requests("www.youdao.com/m/missing") == 1);
            // Nor does a page without the tags, and it throws nothing.
            Exception thrown = null;
            // Records any exception that reaches the app, so the final Assert.Null can check that
            // the page without tags threw nothing.
            app.UnhandledException += (sender, e) => thrown = e.ExceptionObject;
            GlobalSettings.TRANSLATE_URL = "http://idj.163.com/idj/gpls?gedanId=0&q={0}";
            // Releasing Enter again searches for the text still in the box.
            searchBox.ReleaseKey(Key.Enter);
            Phone.WaitFor(() => Phone.Requests("idj.163.com/idj/gpls?gedanId=0") == 1);
            GlobalSettings.TRANSLATE_URL = translateUrl;
            searchBox.ReleaseKey(Key.Enter);
            Phone.WaitFor(() => Phone.Rows((ListBox)page.FindName("SearchListBox")).SequenceEqual(new[] { "童话 光良" }));
            // One more search request means neither failed conversion started a search.
            Assert.Equal(searches + 1, Phone.Requests("idj.163.com/idj/sm"));
            Assert.Null(thrown);
        }
    }
}
