/*
 * Copies the password-protected access level into two visibility flags on the settings view model,
 * once at construction and again each time the level event fires. Company or Service shows the
 * protected settings, and only Service also shows the service settings.
 */
using System;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using static iXFlight.EventGroups.UiConfigurationEventGroup;
using System.Windows.Threading;

namespace iXFlight.EventHandlers.Settings
{
	class AccessLevelEventHandler : IDataEventHandler
	{
		private DataEventDispatcher _dataEventDispatcher;

		private DataEvent<SettingAccessLevels> _passwordProtectedLevelEvent;

		private UiSettings.SettingsViewModel _settingsView;

		public AccessLevelEventHandler(DataEvent<SettingAccessLevels> passwordProtectedLevelEvent, UiSettings.SettingsViewModel settingsView)
		{
			_settingsView = settingsView;
			_passwordProtectedLevelEvent = passwordProtectedLevelEvent;
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Send);

			// Client id 0 is this handler's only subscription, so HandleDataEvent needs to
			// recognise just that id.
			_passwordProtectedLevelEvent.Subscribe(_dataEventDispatcher, 0);

			_settingsView.ShowProtectedSettings = _passwordProtectedLevelEvent.Data == SettingAccessLevels.Company ||
				 _passwordProtectedLevelEvent.Data == SettingAccessLevels.Service;
			_settingsView.ShowServiceSettings = _passwordProtectedLevelEvent.Data == SettingAccessLevels.Service;
		}

		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			// Same mapping as in the constructor, so a change to the rule must be made in both
			// places.
			if(clientId == 0 /*_passwordProtectedLevelEvent*/)
			{
				_settingsView.ShowProtectedSettings = _passwordProtectedLevelEvent.Data == SettingAccessLevels.Company ||
					 _passwordProtectedLevelEvent.Data == SettingAccessLevels.Service;
				_settingsView.ShowServiceSettings = _passwordProtectedLevelEvent.Data == SettingAccessLevels.Service;
			}
		}
	}
}
