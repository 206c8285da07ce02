/*
 * Copies a Color resource from the application's resources into a DataEvent<Color> each time
 * Update is called. The resource name and target event are fixed at construction. Update changes
 * nothing when the resource is missing or is not a Color. Any exception is logged rather than
 * thrown.
 */
using P1Infrastructure.DataEvents;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using P1Infrastructure.Logging;


namespace iXFlight.Infrastructure.SkinManager
{
    class SkinColorToDataEventSwitcher
    {
        private DataEvent<Color> _dataEvent;
        private string _resourceName;

        public SkinColorToDataEventSwitcher(DataEvent<Color> dataEvent, string resourceName)
        {
            _dataEvent = dataEvent;
            _resourceName = resourceName;
        }

        public void Update()
        {
            try
            {
                if (Application.Current.Resources.Contains(_resourceName))
                {
                    object r = Application.Current.Resources[_resourceName];
                    // A resource of any other type is ignored, and the event keeps its previous
                    // value.
                    if (r is Color)
                    {
                        _dataEvent.Data = (Color)r;
                    }
                }
            }
            catch (Exception)
            {
                Logger.LogInformation("Unable to switch color from resource {0}", _resourceName);
            }
        }
    }
}
