using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Windows;

namespace iXFlight.Infrastructure.SkinManager
{
    partial class SkinParameterSwitcher<T>
    {
        /// <summary>
        /// Writes the event value under the resource name and each derived value under its own name.
        /// </summary>
        public virtual void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            try
            {
                var value = _dataEvent.Data;
                Application.Current.Resources[_resourceName] = value;
                foreach (var resource in DerivedResourceList)
                {
                    Application.Current.Resources[resource.Key] = resource.Value(value);
                }
            }
            catch (Exception)
            {
                Logger.LogInformation("Unable to set resource {0}", _resourceName);
            }
        }
    }

    partial class Skin2ParameterSwitcher<T>
    {
        /// <summary>
        /// Writes each derived resource from the values of both events, whichever of them changed.
        /// </summary>
        public virtual void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            try
            {
                foreach (var resource in DerivedResourceList)
                {
                    Application.Current.Resources[resource.Key] = resource.Value(_dataEvent1.Data, _dataEvent2.Data);
                }
            }
            catch (Exception)
            {
                Logger.LogInformation("Unable to set derived resources");
            }
        }
    }
}
