/*
 * Scans the Windows System event log from the newest entry backwards over the past 24 hours. At
 * the first Error entry with the given instance id and a source containing "EventLog", it logs the
 * entry and shows one popup asking for a proper shutdown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using P1Infrastructure.Logging;

namespace iXFlight.EventHandlers
{
	class UnexpectedShutdownMonitor
	{
		public static void CheckForUnexpectedShutdowns()
		{
			var sysLog = EventLog.GetEventLogs().FirstOrDefault(log => log.Log == "System");

			if (sysLog != null)
			{
				for (var i = sysLog.Entries.Count - 1; i >= 0; --i)
				{
					var entry = sysLog.Entries[i];
					// Stops at the first entry older than a day, which relies on entries being
					// stored oldest first.
					if ((DateTime.Now - entry.TimeGenerated) > new TimeSpan(24, 0, 0))
					{
						break;
					}

					if ((entry.InstanceId == 2147489656) &&
						(entry.Source.Contains("EventLog")) &&
						(entry.EntryType == EventLogEntryType.Error))
					{
						Logger.LogDebug("UnexpectedShutdownMonitor: found error");
						Logger.LogDebug($"UnexpectedShutdownMonitor: {entry.TimeGenerated} | {entry.Source} | {entry.EntryType} |{entry.Message}");
						// Replacing "at " with "at" plus a newline breaks the message into lines
						// for the popup.
						PopupMessage.Show("Attention", entry.Message.Replace("at ", "at\n") + "\n\nPlease shutdown Windows properly before disconnecting\nthe system from its power source");
						break;
					}
				}
			}
		}
	}
}
