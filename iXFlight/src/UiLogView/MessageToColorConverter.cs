/*
 * Picks the text brush for a log line. Lines containing a warning or error marker get brushes that
 * are looked up once from application resources; all other lines get the current foreground
 * resource, or black when that is missing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace iXFlight.UiLogView
{
    //=============================================================================================================================
    public class MessageToColorConverter : IValueConverter
    {
        private static SolidColorBrush _normalColor = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// Looked up once, when the type is initialised, so Application.Current must already exist;
        /// a resource that is absent or not a SolidColorBrush leaves the brush null.
        /// </summary>
        private static SolidColorBrush? _warningColor = Application.Current.TryFindResource("OrangeBrush") as SolidColorBrush;
        private static SolidColorBrush? _errorColor = Application.Current.TryFindResource("RedBrush") as SolidColorBrush;

        //-------------------------------------------------------------------------------------------------------------------------
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string message)
            {
                // Checked before the error marker, so a line holding both "W:" and "E:" is
                // coloured as a warning. Matching is case-sensitive and can occur anywhere in the
                // text.
                if (message.Contains("W:"))
                {
                    return _warningColor;
                }
                if (message.Contains("E:"))
                {
                    return _errorColor;
                }
            }

            // Looked up on every call, unlike the static brushes, so a replaced foreground
            // resource takes effect; non-string values also end up here.
            var aBrush = Application.Current.TryFindResource("ControlForegroundBrush") as Brush;
            if (aBrush != null) return aBrush;

            return _normalColor;
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way; turning a brush back into text is not supported.
            throw new NotSupportedException();
        }
    }
}
