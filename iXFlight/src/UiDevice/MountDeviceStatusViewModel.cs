/*
 * Shows the mount's live state as a device status panel and runs the mount pre-flight tests. The
 * constructor subscribes four mount data events under fixed client ids, builds the rows in display
 * order and calls HandleDataEvent once per id. DataEventHandler maps each client id to the rows it
 * rewrites, and sets the panel's overall Status from the general mount state. RunTests runs the
 * selected tests in order on a pool thread, and OnTerminate drops the subscriptions made in the
 * constructor.
 */
using iXFlight.EventGroups;
using iXFlight.Gps;
using iXFlight.Mount;
using iXFlight.UiDevice.DeviceStatusItems;
using iXFlight.UiPreFlight.ChecklistItems;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace iXFlight.UiDevice
{
    class MountDeviceStatusViewModel : DeviceStatusViewModel
    {
        // Client Ids
        const int kGeneralStatusId = 0;
        const int kMountStatusId = 1;
        const int kMountAboutId = 2;
        const int kMountAnglesId = 3;

        // View model properties
        DeviceStatusItemText _emptyLine = null;
        DeviceStatusItemText _stateItem = null;
        DeviceStatusItemText _mountTypeItem = null;
        DeviceStatusItemText _serialNumberItem = null;
        DeviceStatusItemText _protocolItem = null;
        DeviceStatusItemText _firmwareItem = null;
        DeviceStatusItemText _serviceRequestItem = null;
        DeviceStatusItemText _rollItem = null;
        DeviceStatusItemText _pitchItem = null;
        DeviceStatusItemText _yawItem = null;
        DeviceStatusItemText _controlStatusItem = null;
        DeviceStatusItemText _majorStatusItem = null;
        DeviceStatusItemText _motionStatusItem = null;
        DeviceStatusItemText _builtInTestItem = null;
        DeviceStatusItemText _errorItem = null;

        readonly MountDataEventGroup _eventGroup = null;
        /// <summary>
        /// Text and colour for each mapped mount state; a state with no entry is shown as
        /// "Unknown".
        /// </summary>
        Dictionary<MountState, TextWithColor> _mountStateStrings = null;

        public MountDeviceStatusViewModel(MountDataEventGroup mountEventGroup, MountSettingsEventGroup mountSettingsEventGroup,
            GpsDataEventGroup gpsEventGroup, GpsManager gpsManager, MountManager mountManager, DataEvent<string> skinDataEvent)
            : base("Mount")
        {
            string kGoodColor = GoodColor;
            string kWarningColor = WarningColor;
            string kDisabledColor = DisabledColor;

            _eventGroup = mountEventGroup;
            SubscribeDataEvents();
            
            // Create all status items
            _stateItem = new DeviceStatusItemText("State", "?", NormalColor, skinDataEvent);
            // Rows appear in the order they are added: state, then mount status, then identity,
            // then angles, with blank rows between the groups.
            StatusItems.Add(_stateItem);
            _emptyLine = new DeviceStatusItemText("", "", NormalColor, skinDataEvent);
            StatusItems.Add(_emptyLine);

            _controlStatusItem = new DeviceStatusItemText("Control Status", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_controlStatusItem);
            _majorStatusItem = new DeviceStatusItemText("Major Status", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_majorStatusItem);
            _motionStatusItem = new DeviceStatusItemText("Motion Status", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_motionStatusItem);
            _builtInTestItem = new DeviceStatusItemText("Built-in Test", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_builtInTestItem);
            _errorItem = new DeviceStatusItemText("Error", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_errorItem);
            _emptyLine = new DeviceStatusItemText("", "", NormalColor, skinDataEvent);
            StatusItems.Add(_emptyLine);

            _mountTypeItem = new DeviceStatusItemText("Mount Type", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_mountTypeItem);
            _serialNumberItem = new DeviceStatusItemText("Serial Number", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_serialNumberItem);
            _protocolItem = new DeviceStatusItemText("Protocol Version", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_protocolItem);
            _firmwareItem = new DeviceStatusItemText("Firmware Version", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_firmwareItem);
            _serviceRequestItem = new DeviceStatusItemText("Service Request", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_serviceRequestItem);
            StatusItems.Add(_emptyLine);

            _rollItem = new DeviceStatusItemText("Roll", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_rollItem);
            _pitchItem = new DeviceStatusItemText("Pitch", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_pitchItem);
            _yawItem = new DeviceStatusItemText("Yaw", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_yawItem);

            // Create mount state to text mapping
            _mountStateStrings = new Dictionary<MountState, TextWithColor>();
            _mountStateStrings.Add(MountState.Disabled, new TextWithColor { Text = "Disabled", Color = kDisabledColor });
            _mountStateStrings.Add(MountState.NotConnected, new TextWithColor { Text = "Not Connected", Color = BadColor });
            _mountStateStrings.Add(MountState.Error, new TextWithColor { Text = "Error", Color = BadColor });
            _mountStateStrings.Add(MountState.NotReady, new TextWithColor { Text = "Not Ready", Color = BadColor });
            // Both stab states use the good colour and both manual states the warning colour, so
            // the colour shows the mode while the text marks a warning.
            _mountStateStrings.Add(MountState.GoodInManMode, new TextWithColor { Text = "MAN Mode", Color = kWarningColor });
            _mountStateStrings.Add(MountState.GoodInStabMode, new TextWithColor { Text = "STAB Mode", Color = kGoodColor });
            _mountStateStrings.Add(MountState.WarningInManMode, new TextWithColor { Text = "MAN Mode (Warning)", Color = kWarningColor });
            _mountStateStrings.Add(MountState.WarningInStabMode, new TextWithColor { Text = "STAB Mode (Warning)", Color = kGoodColor });

            // Update data in UI Controls
            HandleDataEvent(kGeneralStatusId, mountEventGroup.GeneralStatus);
            HandleDataEvent(kMountStatusId, mountEventGroup.Status);
            HandleDataEvent(kMountAboutId, mountEventGroup.About);
            HandleDataEvent(kMountAnglesId, mountEventGroup.Angles);

            // Create tests
            Tests.Add(new MountConnectionTest(mountSettingsEventGroup, mountEventGroup, gpsEventGroup, gpsManager, mountManager, this));
            // Selection of the whole item follows the same stored flag as the test.
            IsSelected = mountSettingsEventGroup.IsMountTestEnabled.Data;
        }

        // Receive evemt handlers from the data event dispatcher and process them
        protected override void DataEventHandler(int clientId, DataEventBase dataEvent)
        {
            // Events that arrive while terminating change nothing.
            if (TerminationRequested)
            {
                // Ignore signal while terminating
                return;
            }

            switch (clientId)
            {
                case kGeneralStatusId:
                    MountState stateId = _eventGroup.GeneralStatus.Data;
                    // ContainsKey catches any state value outside the eight mapped ones.
                    if (_mountStateStrings.ContainsKey(stateId))
                    {
                        string kOpticsState = _mountStateStrings[stateId].Text;

                        // Only the four mode states, good or warning, rate the mount Good;
                        // Disabled, NotConnected, Error and NotReady rate it Bad.
                        if (stateId == MountState.GoodInManMode || stateId == MountState.GoodInStabMode ||
                            stateId == MountState.WarningInManMode || stateId == MountState.WarningInStabMode)
                        {
                            Status = ICheckListItem.CheckListItemStatus.Good;
                        }
                        else
                        {
                            Status = ICheckListItem.CheckListItemStatus.Bad;
                        }

                        // One text feeds both the state row and the panel's summary StatusText.
                        _stateItem.Text = StatusText = kOpticsState;
                        _stateItem.ForegroundName = _mountStateStrings[stateId].Color;
                    }
                    else
                    {
                        // An unmapped state leaves the row's colour and StatusText at their
                        // previous values.
                        _stateItem.Text = "Unknown";
                        Status = ICheckListItem.CheckListItemStatus.Unknown;
                    }
                    break;

                case kMountStatusId:
                    _controlStatusItem.Text = _eventGroup.Status.Data.SourceOfControl;
                    _majorStatusItem.Text = _eventGroup.Status.Data.MajorStatus;
                    _motionStatusItem.Text = _eventGroup.Status.Data.MotionStatus;
                    _builtInTestItem.Text = _eventGroup.Status.Data.BuiltInTest;
                    _errorItem.Text = _eventGroup.Status.Data.Error;
                    break;

                case kMountAboutId:
                    _mountTypeItem.Text = _eventGroup.About.Data.Type;
                    _serialNumberItem.Text = _eventGroup.About.Data.SerialNumber;
                    // The two numbers are joined with a dot, so GeneralIdentifier 2 and
                    // ProtocolVersion 5 give "2.5"; the firmware row uses the same pattern.
                    _protocolItem.Text = $"{_eventGroup.About.Data.GeneralIdentifier}.{_eventGroup.About.Data.ProtocolVersion}";
                    _firmwareItem.Text = $"{_eventGroup.About.Data.FirmwareGeneralNumber}.{_eventGroup.About.Data.FirmwareReleaseNumber}";
                    _serviceRequestItem.Text = _eventGroup.About.Data.ServiceRequest;
                    break;

                case kMountAnglesId:
                    // Angles are shown with one decimal, so 12.345 shows as "12.3".
                    _rollItem.Text = _eventGroup.Angles.Data.Roll.ToString("F1");
                    _pitchItem.Text = _eventGroup.Angles.Data.Pitch.ToString("F1");
                    _yawItem.Text = _eventGroup.Angles.Data.Yaw.ToString("F1");
                    break;

                default:
                    // Only the four ids above are subscribed, so any other id is logged and
                    // otherwise ignored.
                    Logger.LogWarning("Unexpected event received: " + dataEvent.Name, new object[0]);
                    break;
            }
        }

        public override void ClearOldData()
        {
            // Only the general status event is signalled; the status, about and angle rows keep
            // their values.
            _eventGroup.GeneralStatus.Signal();
        }

        public override Task RunTests()
        {
            // Runs before the task starts, so callers see Unknown as soon as RunTests returns.
            ResetTestStatus();
            return Task.Run(async () =>
            {
                Status = ICheckListItem.CheckListItemStatus.Unknown;
                // Tests run one after another, and the first Fail or Aborted result stops the
                // loop, so later tests don't run.
                foreach (IPreFlightTest test in Tests)
                {
                    // Every test has its data cleared, including unselected ones that are then
                    // skipped.
                    test.ClearData();
                    if (test.IsSelected == true)
                    {
                        await test.StartTest();
                        IPreFlightTest.TestResult result = test.Result;
                        if (result == IPreFlightTest.TestResult.Fail || result == IPreFlightTest.TestResult.Aborted)
                        {
                            Status = ICheckListItem.CheckListItemStatus.Bad;
                            StatusText = test.Name + " Failed";
                            // Returning here leaves the Bad status and the failing test's name in
                            // place.
                            return Task.CompletedTask;
                        }
                    }
                }

                // Reached when no selected test failed or aborted, including when none were
                // selected.
                Status = ICheckListItem.CheckListItemStatus.Good;
                StatusText = "Good";
                return Task.CompletedTask;
            });
        }

        void ResetTestStatus()
        {
            Status = ICheckListItem.CheckListItemStatus.Unknown;
            StatusText = "Unknown";
        }

        protected override void OnTerminate()
        {
            // Removes exactly the four subscriptions made by SubscribeDataEvents.
            UnsubscribeDataEvents();
        }

        // Method sets up subscriptions on the mount event group
        void SubscribeDataEvents()
        {
            // Called from the constructor before any status row is created.
            _eventGroup.GeneralStatus.Subscribe(_dataEventDispatcher, kGeneralStatusId);
            _eventGroup.Status.Subscribe(_dataEventDispatcher, kMountStatusId);
            _eventGroup.About.Subscribe(_dataEventDispatcher, kMountAboutId);
            _eventGroup.Angles.Subscribe(_dataEventDispatcher, kMountAnglesId);
        }

        // Method teardown subscriptions on the mount event group
        void UnsubscribeDataEvents()
        {
            _eventGroup.GeneralStatus.Unsubscribe(_dataEventDispatcher, kGeneralStatusId);
            _eventGroup.Status.Unsubscribe(_dataEventDispatcher, kMountStatusId);
            _eventGroup.About.Unsubscribe(_dataEventDispatcher, kMountAboutId);
            _eventGroup.Angles.Unsubscribe(_dataEventDispatcher, kMountAnglesId);
        }
    }
}
