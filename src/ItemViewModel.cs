/*
 * Bindable item holding three display strings; setting any of them stores the value and raises
 * PropertyChanged with that property's name so bound views refresh.
 */
using System.ComponentModel;

namespace RingTone
{
    public class ItemViewModel : INotifyPropertyChanged
    {
        private string _lineOne;

        /// <summary>
        /// Sample ViewModel property; this property is used in the view to display its value using a Binding
        /// </summary>
        public string LineOne
        {
            get
            {
                return _lineOne;
            }
            set
            {
                _lineOne = value;
                // The name passed must match the property name exactly, or bindings will not pick
                // up the change.
                NotifyPropertyChanged("LineOne");
            }
        }

        private string _lineTwo;

        public string LineTwo
        {
            get
            {
                return _lineTwo;
            }
            set
            {
                _lineTwo = value;
                NotifyPropertyChanged("LineTwo");
            }
        }

        private string _lineThree;

        public string LineThree
        {
            get
            {
                return _lineThree;
            }
            set
            {
                _lineThree = value;
                NotifyPropertyChanged("LineThree");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, since with no subscribers the
        /// event is null. Setters fire it even when the value is unchanged.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
