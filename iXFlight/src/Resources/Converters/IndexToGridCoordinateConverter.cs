using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace iXFlight.Resources.Converters
{
    /// <summary>
    /// Turns an item index into a grid coordinate for k items a row; k is the converter parameter.
    /// Usable as a markup extension, which hands out one shared instance of T.
    /// </summary>
    public abstract class IndexToGridCoordinateConverter<T> : MarkupExtension, IValueConverter
        where T : IndexToGridCoordinateConverter<T>, new()
    {
        private static T _instance;

        protected abstract int Convert(int index, int k);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(System.Convert.ToInt32(value, culture), System.Convert.ToInt32(parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ??= new T();
        }
    }
}
