/*
 * Opens the credits through the settings view model when the ShowCredits event fires. The event
 * arrives through a dispatcher bound to the creating thread. Only client id 0 leads to ShowCredits
 * on the view model passed to the constructor.
 */
using iXFlight.EventGroups;
using iXFlight.UiSettings;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;

namespace iXFlight.EventHandlers.Settings
{
    internal class ShowCreditsEventHandler : IDataEventHandler
    {
        private DataEventDispatcher _dataEventDispatcher;
        private UiCreditsEventGroup _creditsEventGroup;

        private SettingsMainViewModel _setting;

        public ShowCreditsEventHandler(UiCreditsEventGroup creditsEventGroup, SettingsMainViewModel settings)
        {
            _creditsEventGroup = creditsEventGroup;
            _setting = settings;
            // Held in a field, so this handler keeps a reference to it for as long as the handler
            // lives.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _creditsEventGroup.ShowCredits.Subscribe(_dataEventDispatcher);
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (clientId == 0)
            {
                ShowCredit();
            }
        }

        private void ShowCredit()
        {
            _setting.ShowCredits();
        }
    }
}
