/*
 * Restores saved window positions when the RestoreWindowsPlaces event fires. It calls the running
 * App instance from the dispatcher thread that created this handler.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;

namespace iXFlight.EventHandlers.Settings
{
    internal class RestoreWindowsPlacesEventHandler : IDataEventHandler
    {
        private DataEventDispatcher _dataEventDispatcher;

        public RestoreWindowsPlacesEventHandler(UiConfigurationEventGroup uiConfigurationEventGroup)
        {
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            uiConfigurationEventGroup.RestoreWindowsPlaces.Subscribe(_dataEventDispatcher);
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Only events delivered with client id 0 are acted on; all others are ignored.
            if (clientId == 0)
            {
                (App.Current as App).RestoreWindowsPositions();
            }
        }       
    }
}
