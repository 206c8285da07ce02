/*
 * Looks in the Windows System event log for NTFS errors from the last 24 hours and shows one popup
 * for each error not yet acknowledged, asking the user whether to ignore it. Each error found is
 * kept in _knownEvents, keyed by InstanceId, together with an Acknowledged flag. That dictionary
 * is created only in the constructor, so acknowledgements carry over to later runs of the same
 * instance. The test passes when nothing was found or every stored error has been acknowledged,
 * and fails otherwise.
 */
namespace iXFlight.UiDevice
{
    using System.Diagnostics;
    using iXFlight.UiPreFlight.ChecklistItems;
    using P1Infrastructure.Logging;

    internal class EventLogTest : PreFlightTestBase
    {
        private class EventLogItem
        {
            public EventLogItem(EventLogEntry  logEntry)
            {
                this.LogEntry = logEntry;
            }

            public EventLogEntry LogEntry { get; }
            public bool Acknowledged { get; set; }
        }

        /// <summary>
        /// Keyed by InstanceId, so separate log entries with the same id share one item and one
        /// acknowledgement.
        /// </summary>
        private Dictionary<long, EventLogItem> _knownEvents;

        public EventLogTest(string name, string description, ICheckListItem parent, uint severity = 1) : base(name, description, parent, severity)
        {
            this._knownEvents = new Dictionary<long, EventLogItem>();
        }

        public override Task StartTest()
        {
            this.ClearData();
            Result = IPreFlightTest.TestResult.Unknown;
            this.ResultText = "Searching In The Event Log...";

            return Task.Run(async () =>
            {
                var systemLogs = System.Diagnostics.EventLog.GetEventLogs();
                var systemLog = systemLogs.FirstOrDefault(log => log.Log == "System");
                // If no log named System exists, this block is skipped, and Result stays Unknown
                // with the searching message still shown.
                if (systemLog != null)
                {
                    // Walks the entries from the last index down and stops at the first one older
                    // than 24 hours, so it relies on newer entries sitting at higher indexes.
                    for (int i = systemLog.Entries.Count - 1; i >= 0; i--)
                    {
                        var systemLogEntry = systemLog.Entries[i];

                        if (DateTime.Now - systemLogEntry.TimeGenerated > new TimeSpan(24, 0, 0))
                            break;

                        if (systemLogEntry.Source.Contains("Ntfs") && systemLogEntry.EntryType == EventLogEntryType.Error)
                        {
                            if (!this._knownEvents.TryGetValue(systemLogEntry.InstanceId, out var eventItem))
                            {
                                eventItem = new(systemLogEntry);
                                this._knownEvents.Add(systemLogEntry.InstanceId, eventItem);
                            }

                            var r = System.Windows.MessageBoxResult.No;
                            // Errors already acknowledged are not asked about again. The two
                            // callbacks set or clear the flag that decides the result, while r is
                            // used only for the log line below.
                            if (eventItem.Acknowledged == false)
                            {
                                r = await PopupMessage.ShowYesNo("Hard Drive Error", eventItem.LogEntry.Message.Replace(". ", ".\n")
                                    + "\n\nDo you want to ignore that message?",
                                    () => eventItem.Acknowledged = true, () => eventItem.Acknowledged = false);
                            }

                            Logger.LogDebug("EventLogTest: found error");
                            Logger.LogDebug($"EventLogTest: {systemLogEntry.TimeGenerated} | {systemLogEntry.Source} | {systemLogEntry.EntryType} |{systemLogEntry.Message}");
                            Logger.LogDebug("EventLogTest: error " + (r == System.Windows.MessageBoxResult.Yes ? "acknowledged" : "not - acknowledged"));
                        }
                    }

                    if (this._knownEvents.Count == 0 || this._knownEvents.All(e => e.Value.Acknowledged == true))
                    {
                        Result = IPreFlightTest.TestResult.Pass;
                        ResultText = "Passed Event Log Test";
                    }
                    else
                    {
                        Result = IPreFlightTest.TestResult.Fail;
                        ResultText = "Found Error In The Event Log";
                    }
                }
                return Task.CompletedTask;
            });
        }
    }
}
