/*
 * Maps a bound bool to one of two GridLengths, each parsed from OnValueString or OffValueString
 * when that string is set. Only a boolean true yields the on length; false, null or any non-bool
 * value yields the off length. Both lengths stay at zero until their strings are assigned.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace iXFlight.Resources.Converters
{
    [ValueConversion(typeof(bool), typeof(GridLength))]
    public class BoolToHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed true gives _onGridLength, while the string "True" is not a bool and gives
            // _offGridLength.
            if (value is bool && (bool)value)
                return _onGridLength;
            else
                return _offGridLength;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // One-way only: a binding that writes back through this converter throws.
            throw new NotImplementedException();
        }

        private GridLength _offGridLength = new GridLength(0);

        private GridLength _onGridLength = new GridLength(0);

        private static GridLengthConverter _converter = new GridLengthConverter();

        private string _offLength = "0";

        private string _onLength = "0";

        public string OffValueString
        {
            get => _offLength;
            set
            {
                _offLength = value;
                // Parsing happens here in the setter, so text GridLengthConverter cannot read
                // throws at assignment, while values such as "Auto", "*", "2*" or "40" are
                // accepted.
                _offGridLength = (GridLength)_converter.ConvertFromString(_offLength);
            }
        }

        public string OnValueString
        {
            get => _onLength;
            set
            {
                _onLength = value;
                _onGridLength = (GridLength)_converter.ConvertFromString(_onLength);
            }
        }
    }
}
