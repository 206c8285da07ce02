/*
 * Builds the "Hard Drives" checklist entry: a group of status rows for each fixed drive, plus two
 * pre-flight tests, Check Disk and Event Log, both selected by default. ClearOldData refreshes
 * every drive's rows and folds their health into the entry's Status. RunTests clears old data,
 * then runs the selected tests one at a time in a background task and stops at the first test that
 * does not pass.
 */
namespace iXFlight.UiDevice
{
    using iXFlight.UiDevice.DeviceStatusItems;
    using iXFlight.UiPreFlight.ChecklistItems;
    using P1Infrastructure.Logging;

    internal class HostComputerStatusViewModel : CheckListItemBase
    {
        private readonly IEnumerable<IPreFlightTest> _preFlightTests;
        private string _normalColor = "ControlForegroundBrush";
        private P1Infrastructure.DataEvents.DataEvent<string> _skinDataEvent;
        /// <summary>
        /// Holds only the drives whose HardDriveInfoItem constructor did not throw.
        /// </summary>
        private List<HardDriveInfoItem> _hardDriveInfoItems;

        public HostComputerStatusViewModel(P1Infrastructure.DataEvents.DataEvent<string> skinDataEvent) : base("Hard Drives")
        {
            _skinDataEvent = skinDataEvent;
            this.CreateHddItems();
            // CheckDiskTest gets every drive that GetDrives returns, not only the fixed ones, and
            // skips drives that are not ready by itself.
            _preFlightTests = new List<IPreFlightTest>
            {
                new CheckDiskTest(System.IO.DriveInfo.GetDrives(), "Check Disk", "Running Windows Check Disk", this)
                {
                    IsSelected = true
                },
                new EventLogTest("Event Log", "Searching For Errors In The Event Log", this)
                {
                    IsSelected = true
                }
            };
            Tests.AddRange(_preFlightTests);
        }

        private void CreateHddItems()
        {
            if (_hardDriveInfoItems == null)
                _hardDriveInfoItems = new();

            // A single blank row instance, added after each drive's rows as a spacer.
            DeviceStatusItemText emptyItem = new("", "", _normalColor, _skinDataEvent);
            foreach (var d in System.IO.DriveInfo.GetDrives())
            {
                try
                {
                    _hardDriveInfoItems.Add(new HardDriveInfoItem(d, _skinDataEvent, this.StatusItems));
                    // Added only after the item was created, so a rejected drive leaves no spacer.
                    StatusItems.Add(emptyItem);
                }
                catch (Exception e)
                {
                    // Non-fixed drives end up here, because the HardDriveInfoItem constructor
                    // throws for them.
                    Logger.LogDebug("HostComputerStatusViewModel: didn't create Hdd info item for drive " + d.Name + ". " + e.Message);
                }
            }
        }

        private void Update()
        {
            try
            {
                var status = ICheckListItem.CheckListItemStatus.Unknown;
                foreach (var item in _hardDriveInfoItems)
                {
                    item.Update();
                    // Any unhealthy drive makes the result Bad, and later healthy drives cannot
                    // undo it; with no drives it stays Unknown. For healthy, unhealthy, healthy
                    // the status goes Unknown, Good, Bad, Bad.
                    if (item.Status == false)
                        status = ICheckListItem.CheckListItemStatus.Bad;
                    else if (status == ICheckListItem.CheckListItemStatus.Unknown)
                        status = ICheckListItem.CheckListItemStatus.Good;
                }

                this.Status = status;
                switch (status)
                {
                    case ICheckListItem.CheckListItemStatus.Good:
                        StatusText = "Good";
                        break;
                    case ICheckListItem.CheckListItemStatus.Bad:
                        StatusText = "Bad";
                        break;
                    case ICheckListItem.CheckListItemStatus.Unknown:
                        StatusText = "Unknown";
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception during the refresh shows its message as the status text.
                Status = ICheckListItem.CheckListItemStatus.Unknown;
                StatusText = e.Message ?? "";
            }
        }

        public override void ClearOldData()
        {
            base.ClearOldData();
            Update();
        }

        public override Task RunTests()
        {
            // Refreshes the drive rows first; each test's data is then cleared again inside the
            // loop just before it runs.
            this.ClearOldData();

            foreach (var preFlightTest in _preFlightTests)
                preFlightTest.ClearData();

            var task = Task.Run(async () =>
            {
                Status = ICheckListItem.CheckListItemStatus.Unknown;
                StatusText = "Running Tests..";
                foreach (var preFlightTest in _preFlightTests)
                {
                    preFlightTest.ClearData();
                    if (preFlightTest.IsSelected == false)
                        continue;

                    await preFlightTest.StartTest();
                    switch (preFlightTest.Result)
                    {
                        // Unknown counts as a failure just like Fail. The loop returns at once, so
                        // later tests do not run.
                        case IPreFlightTest.TestResult.Unknown:
                        case IPreFlightTest.TestResult.Fail:
                            Status = ICheckListItem.CheckListItemStatus.Bad;
                            StatusText = preFlightTest.Name + " Test Failed. Please format " +
                                         "drives and run test again";
                            return Task.CompletedTask;
                    }
                }

                Status = ICheckListItem.CheckListItemStatus.Good;
                StatusText = "Tests Passed";
                return Task.CompletedTask;
            });
            return task;
        }
    }
}
