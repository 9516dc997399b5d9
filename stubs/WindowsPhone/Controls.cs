// Stand-in for the phone's System.Windows.Controls, Shapes, Input, Media, Data and Navigation types
// that the pages and their XAML use, with one public method for each gesture the phone's user makes.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    // The XAML inside a DataTemplate, built anew for each item.
    public class DataTemplate
    {
        internal System.Xml.Linq.XElement Content;
        internal object Component;

        public DependencyObject LoadContent()
        {
            return (DependencyObject)Xaml.Build(Content, Component, new System.Collections.Generic.Dictionary<string, object>());
        }
    }
}

namespace System.Windows.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }

        public bool Focus()
        {
            FocusManager.FocusedElement = this;
            return true;
        }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;

        // Gesture: the user taps the button; a disabled button takes no tap.
        public void Tap()
        {
            if (IsEnabled && Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class Panel : FrameworkElement
    {
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Border : FrameworkElement
    {
    }

    public class Image : FrameworkElement
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public TextBox()
        {
            Text = "";
        }

        public string Text { get; set; }

        public event EventHandler<KeyEventArgs> KeyUp;

        // Gesture: the user types text into the box.
        public void Type(string text)
        {
            Text = text;
        }

        // Gesture: the user releases a key of the keypad.
        public void ReleaseKey(Key key)
        {
            if (KeyUp != null)
            {
                KeyUp(this, new KeyEventArgs(key));
            }
        }
    }

    public class Slider : Control
    {
        public double Value { get; set; }

        // Gesture: the user drags the thumb to a value.
        public void Move(double value)
        {
            Value = value;
        }
    }

    public class ListBox : Control
    {
        private IEnumerable itemsSource;
        private DataTemplate itemTemplate;
        private int selectedIndex = -1;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get
            {
                return itemsSource;
            }
            set
            {
                if (itemsSource == value)
                {
                    return;
                }
                if (itemsSource is INotifyCollectionChanged)
                {
                    ((INotifyCollectionChanged)itemsSource).CollectionChanged -= ItemsChanged;
                }
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged)
                {
                    ((INotifyCollectionChanged)itemsSource).CollectionChanged += ItemsChanged;
                }
                Realise();
            }
        }

        public DataTemplate ItemTemplate
        {
            get
            {
                return itemTemplate;
            }
            set
            {
                itemTemplate = value;
                Realise();
            }
        }

        // Setting it in code raises SelectionChanged when the selection changes, as on the phone.
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                if (selectedIndex != value)
                {
                    selectedIndex = value;
                    if (SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionChangedEventArgs());
                    }
                }
            }
        }

        public object SelectedItem
        {
            get
            {
                IList items = itemsSource as IList;
                return items != null && selectedIndex >= 0 && selectedIndex < items.Count ? items[selectedIndex] : null;
            }
        }

        // Gesture: the user taps the row at this index.
        public void Pick(int index)
        {
            SelectedIndex = index;
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Realise();
        }

        // One row a item, built from the ItemTemplate with the item as its DataContext.
        private void Realise()
        {
            List<FrameworkElement> rows = new List<FrameworkElement>();
            if (itemTemplate != null && itemsSource != null)
            {
                foreach (object item in new List<object>(Linq.Enumerable.Cast<object>(itemsSource)))
                {
                    FrameworkElement row = (FrameworkElement)itemTemplate.LoadContent();
                    if (row != null)
                    {
                        row.Parent = this;
                        row.DataContext = item;
                        rows.Add(row);
                    }
                }
            }
            Children = rows;
        }
    }

    public class MediaElement : FrameworkElement
    {
        private Uri source;
        private bool opened;

        public Duration NaturalDuration { get; private set; }
        public MediaElementState CurrentState { get; private set; }

        public event EventHandler<RoutedEventArgs> MediaOpened;
        public event EventHandler<RoutedEventArgs> CurrentStateChanged;

        // Setting it, to null too, closes the media that SetSource opened.
        public Uri Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
                opened = false;
                SetState(MediaElementState.Closed);
            }
        }

        // Reads the stream whole, leaving it open for its owner to close, measures its MP3 frames
        // and raises MediaOpened. Media that can't be read raises nothing.
        public void SetSource(Stream stream)
        {
            MemoryStream media = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(media);
            media.Position = 0;
            try
            {
                using (NLayer.MpegFile mpeg = new NLayer.MpegFile(media))
                {
                    NaturalDuration = new Duration(mpeg.Duration);
                }
            }
            catch (Exception)
            {
                return;
            }
            opened = true;
            SetState(MediaElementState.Stopped);
            if (MediaOpened != null)
            {
                MediaOpened(this, new RoutedEventArgs());
            }
        }

        public void Play()
        {
            if (opened)
            {
                SetState(MediaElementState.Playing);
            }
        }

        public void Stop()
        {
            if (opened)
            {
                SetState(MediaElementState.Stopped);
            }
        }

        private void SetState(MediaElementState state)
        {
            if (CurrentState != state)
            {
                CurrentState = state;
                if (CurrentStateChanged != null)
                {
                    CurrentStateChanged(this, new RoutedEventArgs());
                }
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Path : FrameworkElement
    {
    }

    public class Rectangle : FrameworkElement
    {
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        None,
        Enter
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }

    public static class FocusManager
    {
        internal static object FocusedElement;

        public static object GetFocusedElement()
        {
            return FocusedElement;
        }
    }
}

namespace System.Windows.Media
{
    public enum MediaElementState
    {
        Closed,
        Playing,
        Stopped
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; private set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    // The page's way to its frame.
    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}
