/*
 * Opens one of two external targets through the Windows shell when its launch event in the
 * third-party apps event group fires. HandleDataEvent maps the client id back to EventID. It then
 * builds either a web address or a full file path from the group's address settings and passes it
 * to OpenThirdPartyApp, which reports failures in a popup.
 */
using System;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;
using System.Diagnostics;
using P1Infrastructure.Logging;
using System.IO;

namespace iXFlight.EventHandlers.ThirdPartyApps
{
	class ThirdPartyAppsLauncher : IDataEventHandler
	{
		private ThirdPartyAppsEventGroup _thirdPartyAppsGroup;
		private DataEventDispatcher _dataEventDispatcher;

		/// <summary>
		/// Values start at 1. They are the client ids given to Subscribe and switched on in
		/// HandleDataEvent.
		/// </summary>
		private enum EventID
		{
			kApplanix = 1,
			kSomag
		}

		public ThirdPartyAppsLauncher(ThirdPartyAppsEventGroup thirdPartyAppsGroup)
		{
			_thirdPartyAppsGroup = thirdPartyAppsGroup;
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Send);			

			_thirdPartyAppsGroup.LaunchApplanixApp.Subscribe(_dataEventDispatcher, (int)EventID.kApplanix);
			_thirdPartyAppsGroup.LaunchSomagApp.Subscribe(_dataEventDispatcher, (int)EventID.kSomag);
		}
		
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{

			switch ((EventID)clientId)
			{
				case EventID.kApplanix:
					// The literal yields "http:" followed by two backslashes, placed before the
					// configured address, with "start" as the argument.
					OpenThirdPartyApp("http:\\\\" + _thirdPartyAppsGroup.ApplanixAddress.Data, "start");
					break;

				case EventID.kSomag:
					// Path.GetFullPath resolves a relative setting against the process's current
					// directory. It is evaluated before OpenThirdPartyApp's try block.
					OpenThirdPartyApp(Path.GetFullPath(_thirdPartyAppsGroup.SomagAppAddress.Data));
					break;
			}
		}

		private void OpenThirdPartyApp(string address, string arguments = null)
		{
			try
			{
				// UseShellExecute lets the shell pick the handler, so a URL or document works as
				// well as an executable.
				if (arguments != null)
					Process.Start(new ProcessStartInfo(address, arguments) { UseShellExecute = true });
				else
					Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });

				// Logged only after Process.Start returns without throwing. The argument is
				// printed before the address.
				Logger.LogDebug("Execute command: {0} {1}", arguments!=null? arguments : "", address);
			}
			catch(Exception)
			{
				// Any exception from Process.Start ends here, with a popup that names the address.
				PopupMessage.Show("Error", "Failed open Third Party Application.\nPlease make sure application path is correct:\n" + address);
			}
		}
	}
}
