/*
 * Chooses the icon for a project camera mode. The three icons are looked up once in application
 * resources when the type is first used, so Application.Current must exist at that point. A
 * resource that is missing or is not a DrawingImage becomes null and is returned as such. PlanUp,
 * LineUp and NorthUp map to their own icons, and any other value or input falls back to the
 * NorthUp icon.
 */
using iXFlight.EventGroups;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;

namespace iXFlight.UiFlightView
{
    public class ProjectCameraModeToImageConverter : IValueConverter
    {
        private static ImageSource? NorthUp = System.Windows.Application.Current.TryFindResource("NorthUpIcon") as DrawingImage;
        /// <summary>
        /// The LineUp icon comes from the "TrackUpIcon" key and the PlanUp icon from
        /// "ProjectUpIcon".
        /// </summary>
        private static ImageSource? LineUp = System.Windows.Application.Current.TryFindResource("TrackUpIcon") as DrawingImage;
        private static ImageSource? PlanUp = System.Windows.Application.Current.TryFindResource("ProjectUpIcon") as DrawingImage;
        public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value is ProjectCameraMode mode)
            {
                switch (mode)
                {
                    case ProjectCameraMode.PlanUp:
                        return PlanUp;
                    case ProjectCameraMode.LineUp:
                        return LineUp;
                    case ProjectCameraMode.NorthUp:
                        return NorthUp;
                    default:
                        return NorthUp;
                }
            }
            return NorthUp;
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
