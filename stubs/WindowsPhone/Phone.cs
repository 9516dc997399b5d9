// Stand-in for the phone's Microsoft.Phone.Controls (with the toolkit's frame and context menu),
// Microsoft.Phone.Shell and Microsoft.Phone.Tasks: pages, the frame, the panorama, the app's
// lifetime service, the system tray, the application bar and the tasks that the app starts.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : FrameworkElement
    {
        public NavigationService NavigationService { get; internal set; }
        public ApplicationBar ApplicationBar { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }

    public class PhoneApplicationFrame : FrameworkElement
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public object Content { get; private set; }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // Creates the page whose x:Class the XAML at source names, e.g. "/MainPage.xaml".
        public bool Navigate(Uri source)
        {
            PhoneApplicationPage page;
            try
            {
                // Unlike the phone, where Navigate returns before the new page arrives, this stub
                // creates the page and raises OnNavigatedFrom, OnNavigatedTo, Navigated and Loaded
                // before Navigate returns.
                Assembly app = Application.Current.GetType().Assembly;
                string xaml = source.OriginalString.TrimStart('/');
                string pageClass = XDocument.Load(Application.GetResourceStream(new Uri("/" + app.GetName().Name + ";component/" + xaml, UriKind.Relative)).Stream).Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")).Value;
                page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(pageClass));
            }
            catch (Exception e)
            {
                if (NavigationFailed != null)
                {
                    NavigationFailed(this, new NavigationFailedEventArgs(e));
                }
                return false;
            }
            if (Content != null)
            {
                backStack.Push((PhoneApplicationPage)Content);
            }
            Show(page);
            return true;
        }

        // The phone's back key: returns to the previous page instance.
        public void GoBack()
        {
            Show(backStack.Pop());
        }

        private void Show(PhoneApplicationPage page)
        {
            PhoneApplicationPage left = Content as PhoneApplicationPage;
            NavigationEventArgs args = new NavigationEventArgs();
            page.NavigationService = new NavigationService(this);
            if (left != null)
            {
                left.NavigatedFrom(args);
            }
            Content = page;
            page.NavigatedTo(args);
            if (Navigated != null)
            {
                Navigated(this, args);
            }
            page.RaiseLoaded();
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public class Panorama : Control
    {
        public int SelectedIndex { get; private set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        // Gesture: the user swipes the panorama to the item at this index.
        public void SwipeTo(int index)
        {
            if (SelectedIndex != index)
            {
                SelectedIndex = index;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs());
                }
            }
        }
    }

    public class PanoramaItem : ContentControl
    {
    }

    public class ContextMenu : FrameworkElement
    {
    }

    public class MenuItem : ButtonBase
    {
        public object Header { get; set; }
    }

    // The menu is kept among the element's children, so it shares the element's DataContext.
    public static class ContextMenuService
    {
        public static void SetContextMenu(FrameworkElement element, ContextMenu value)
        {
            value.Parent = element;
            element.Children.Add(value);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// Only Launching and Closing have a method that raises them in this stub, so Activated and
        /// Deactivated never fire, while on the phone the system raises them when the app is
        /// resumed or sent to the background.
        /// </summary>
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        // The phone starts the app.
        public void RaiseLaunching()
        {
            if (Launching != null)
            {
                Launching(this, new LaunchingEventArgs());
            }
        }

        // The phone closes the app.
        public void RaiseClosing()
        {
            if (Closing != null)
            {
                Closing(this, new ClosingEventArgs());
            }
        }
    }

    public class ProgressIndicator
    {
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
    }

    public static class SystemTray
    {
        public static ProgressIndicator ProgressIndicator { get; set; }
    }

    public class ApplicationBar
    {
        public ApplicationBar()
        {
            Buttons = new List<object>();
        }

        public IList<object> Buttons { get; private set; }
    }

    public class ApplicationBarIconButton
    {
        public Uri IconUri { get; set; }

        public event EventHandler Click;

        // Gesture: the user taps the button on the application bar.
        public void Tap()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs(TaskResult taskResult)
        {
            TaskResult = taskResult;
        }

        public TaskResult TaskResult { get; private set; }
    }

    // Records and prints each address that it is asked to open; there is no browser here.
    public class WebBrowserTask
    {
        public static readonly List<Uri> Shown = new List<Uri>();

        public Uri Uri { get; set; }

        public void Show()
        {
            Shown.Add(Uri);
            Console.WriteLine("[browser] " + Uri);
        }
    }

    public class SaveRingtoneTask
    {
        public Uri Source { get; set; }
        public string DisplayName { get; set; }
        public bool IsShareable { get; set; }

        public event EventHandler<TaskEventArgs> Completed;

        // The chooser saves the ringtone when Source ("isostore:/name") is a file of the app's store.
        public void Show()
        {
            bool exists;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                exists = store.FileExists(Source.OriginalString.Substring("isostore:/".Length));
            }
            // Completed is raised before Show returns, with OK exactly when the file exists and
            // Cancel otherwise; on the phone the user confirms or cancels in the chooser, and the
            // result arrives after the app is resumed.
            if (Completed != null)
            {
                Completed(this, new TaskEventArgs(exists ? TaskResult.OK : TaskResult.Cancel));
            }
        }
    }
}
