/*
 * Shows an element only when the bound MessageBoxButton value matches the converter parameter's
 * text. OKCancel with parameter "OKCancel" gives Visible, and with "OK" gives Collapsed. Each of
 * the four values is compared with its own name, case-sensitively, and any mismatch or other value
 * collapses the element.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace iXFlight.Resources.Converters
{
    public class MessageBoxButtonToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A direct cast, so a null or non-MessageBoxButton value throws instead of collapsing.
            MessageBoxButton messageBoxButton = (MessageBoxButton)value;
            // The parameter must not be null; turning it into text lets a string or an enum
            // parameter compare the same way.
            string compareString = parameter.ToString();

            if (messageBoxButton == MessageBoxButton.OK)
            {
                if (compareString.Equals("OK"))
                {
                    return Visibility.Visible;
                }
            }
            else if (messageBoxButton == MessageBoxButton.OKCancel)
            {
                if (compareString.Equals("OKCancel"))
                {
                    return Visibility.Visible;
                }
            }
            else if (messageBoxButton == MessageBoxButton.YesNo)
            {
                if (compareString.Equals("YesNo"))
                {
                    return Visibility.Visible;
                }
            }
            else if (messageBoxButton == MessageBoxButton.YesNoCancel)
            {
                if (compareString.Equals("YesNoCancel"))
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a binding that writes back through this converter throws.
            throw new NotImplementedException();
        }
    }
}
