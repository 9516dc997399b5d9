// What the phone's build tools generate from App.xaml.
using System;
using System.Windows;

namespace RingTone
{
    public partial class App : Application
    {
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/RingTone;component/App.xaml", UriKind.Relative));
        }
    }
}
