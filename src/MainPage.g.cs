// What the phone's build tools generate from MainPage.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace RingTone
{
    public partial class MainPage : PhoneApplicationPage
    {
        internal Panorama MainPano;
        internal ListBox RandomListBox;
        internal TextBox SearchTextBox;
        internal ListBox SearchListBox;
        internal ListBox HistoryListBox;

        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/RingTone;component/MainPage.xaml", UriKind.Relative));
            MainPano = (Panorama)FindName("MainPano");
            RandomListBox = (ListBox)FindName("RandomListBox");
            SearchTextBox = (TextBox)FindName("SearchTextBox");
            SearchListBox = (ListBox)FindName("SearchListBox");
            HistoryListBox = (ListBox)FindName("HistoryListBox");
        }
    }
}
