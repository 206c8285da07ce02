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
    /// Maps a checklist item status to one of four brushes supplied as properties in XAML; because
    /// ProvideValue returns the instance itself, it can be declared inline as a markup extension.
    /// Good gives green, Bad gives red and Unknown gives grey, while any other enum value or any
    /// non-status input gives black. A brush that was never set is returned as null.
    /// </summary>
    public class ChecklistItemStatusToColorConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ICheckListItem.CheckListItemStatus)
            {
                switch ((ICheckListItem.CheckListItemStatus)value)
                {
                    case ICheckListItem.CheckListItemStatus.Good:
                        return GreenBrush;
                    case ICheckListItem.CheckListItemStatus.Bad:
                        return RedBrush;
                    case ICheckListItem.CheckListItemStatus.Unknown:
                        return GreyBrush;
                    default:
                        return BlackBrush;
                }
            }
            return BlackBrush;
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
        public Brush BlackBrush { get; set; }

        public Brush GreyBrush { get; set; }
    }
}
