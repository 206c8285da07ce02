using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using iXFlight.UiPreFlight.ChecklistItems;

namespace iXFlight.UiFlightView
{
    /// <summary>
    /// Maps a preflight test result to a brush given as a property in XAML, and returns itself from
    /// ProvideValue so it can be declared inline. Pass gives green and Fail gives red. Unknown, any
    /// other enum value and any input that is not a TestResult all give grey. Because there is no
    /// black fallback, unset brush properties are returned as null.
    /// </summary>
    public class PreflightTestStatusToColorConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IPreFlightTest.TestResult)
            {
                switch ((IPreFlightTest.TestResult)value)
                {
                    case IPreFlightTest.TestResult.Pass:
                        return GreenBrush;
                    case IPreFlightTest.TestResult.Fail:
                        return RedBrush;
                    case IPreFlightTest.TestResult.Unknown:
                        return GreyBrush;
                    default:
                        return GreyBrush;
                }
            }
            return GreyBrush;
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public Brush RedBrush { get; set; }
        public Brush GreenBrush { get; set; }

        public Brush GreyBrush { get; set; }
    }
}
