/*
 * Binding converter that shows an integer count of milliseconds as a minutes, seconds and
 * hundredths string, and turns a TimeSpan back into whole milliseconds.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RingTone.Extensions
{
    public class IntToTimeSpanConverter : IValueConverter
    {
        public IntToTimeSpanConverter() { }

        public Object Convert(Object value, 
                              Type targetType, 
                              Object parameter, 
                              CultureInfo culture)
        {
            // The milliseconds become the ticks of a DateTime, so hours are dropped: 83450 gives
            // "01:23.45", while 3600000 gives "00:00.00". Negative input makes the DateTime
            // constructor throw.
            return String.Format("{0:mm:ss.ff}",
                         new DateTime((new TimeSpan(0, 
                                                    0, 
                                                    0, 
                                                    0, 
                                                    System.Convert.ToInt32(value)).Ticks)));
        }

        public Object ConvertBack(Object value, 
                                  Type targetType, 
                                  Object parameter,
                                  CultureInfo culture)
        {
            return int.Parse(((TimeSpan)value).TotalMilliseconds.ToString());
        }
    }
}
