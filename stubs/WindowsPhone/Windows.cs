// Stand-in for the phone's System.Windows core (Silverlight for Windows Phone): the application,
// elements with their DataContext and names, routed events, visibility and message boxes.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Resources;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exceptionObject)
        {
            ExceptionObject = exceptionObject;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }
        public SilverlightHost Host { get; private set; }
        public UIElement RootVisual { get; set; }
        public IList<object> ApplicationLifetimeObjects { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // Builds the object tree that the component's XAML declares.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            using (Stream stream = GetResourceStream(resourceLocator).Stream)
            {
                Xaml.Load(component, stream);
            }
        }

        // Opens "/Assembly;component/path" from that assembly's embedded resources.
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string[] parts = uriResource.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            Stream stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]);
            // A URI without ";component/" has no second part in this stub, so it throws
            // IndexOutOfRangeException; on the phone such a URI names a resource of the
            // application package.
            return stream == null ? null : new StreamResourceInfo(stream);
        }

        // An exception thrown by an event handler reaches the application here, as on the phone.
        internal static void RaiseUnhandledException(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(exception);
            if (Current != null && Current.UnhandledException != null)
            {
                Current.UnhandledException(Current, args);
            }
            // An exception left unhandled is only written to the error output in this stub, and
            // the app keeps running; on the phone such an exception closes the app.
            if (!args.Handled)
            {
                Console.Error.WriteLine("Unhandled exception: " + exception);
            }
        }
    }

    public class DependencyObject
    {
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        internal Dictionary<string, object> Names;
        internal List<Binding> Bindings = new List<Binding>();

        public FrameworkElement()
        {
            Children = new List<FrameworkElement>();
        }

        public FrameworkElement Parent { get; internal set; }

        // The elements declared inside this one, in XAML order.
        public IList<FrameworkElement> Children { get; internal set; }

        public event EventHandler<RoutedEventArgs> Loaded;

        // Inherited from the parent unless set here.
        public object DataContext
        {
            get
            {
                return dataContext ?? (Parent == null ? null : Parent.DataContext);
            }
            set
            {
                dataContext = value;
                RefreshBindings();
            }
        }

        private void RefreshBindings()
        {
            foreach (Binding binding in Bindings)
            {
                binding.Refresh();
            }
            foreach (FrameworkElement child in Children)
            {
                child.RefreshBindings();
            }
        }

        public object FindName(string name)
        {
            for (FrameworkElement element = this; element != null; element = element.Parent)
            {
                object found;
                if (element.Names != null)
                {
                    return element.Names.TryGetValue(name, out found) ? found : null;
                }
            }
            return null;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs());
            }
        }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
            : this()
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        OK = 1,
        Cancel = 2
    }

    // Records each text it shows and answers as the user was set to answer beforehand.
    public static class MessageBox
    {
        public static readonly List<string> Shown = new List<string>();

        // The user's answer to the next message box; OK when none is set.
        public static MessageBoxResult? NextResult;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Shown.Add(messageBoxText);
            Console.WriteLine("[{0}] {1}", caption, messageBoxText);
            MessageBoxResult result = NextResult ?? MessageBoxResult.OK;
            NextResult = null;
            return result;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Settings = new Settings();
        }

        public Settings Settings { get; private set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
