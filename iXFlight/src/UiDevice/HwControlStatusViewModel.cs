/*
 * Checklist entry for the IO hardware, reporting its state as Not available, Not enabled, Local or
 * Remote. FillStateItem maps the current IoHardwareState and the hardware capture enable flag to
 * the State row's text and colour, Status and StatusText. It runs at construction, on every change
 * of either event through the steward, and from ClearOldData. The camera and accessories power
 * rows are read-only checkboxes, added only when that power event reports IsEnabled at
 * construction time. RunTests has nothing to run and completes at once.
 */
namespace iXFlight.UiDevice
{
    using iXFlight.UiPreFlight.ChecklistItems;
    using P1Infrastructure.Logging;

    internal class HwControlStatusViewModel : DeviceStatusViewModel
    {
        /// <summary>
        /// Holds the handlers registered for the state event and the enable event.
        /// </summary>
        private readonly Utils.DataEventSteward _steward;
        private readonly DeviceStatusItems.DeviceStatusItemText _stateItem;
        private readonly EventGroups.CameraSystemEvents _events;
        private readonly P1Infrastructure.DataEvents.DataEvent<bool> _enableHwCaptureControlEvent;

        public HwControlStatusViewModel(EventGroups.CameraSystemEvents events,
            P1Infrastructure.DataEvents.DataEvent<bool> enableHwCaptureControlEvent,
            P1Infrastructure.DataEvents.DataEvent<string> skinDataEvent) : base("IO Hardware")
        {
            _events = events;
            _enableHwCaptureControlEvent = enableHwCaptureControlEvent;
            _stateItem = new("State", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_stateItem);
            if (events.CameraPowerEvent.Data.IsEnabled)
            {
                var _powerEnableItem = new DeviceStatusItems.DeviceStatusItemCheckbox("Cameras Power", NormalColor, events.CameraPowerEvent, skinDataEvent, readOnly: true);
                StatusItems.Add(_powerEnableItem);
            }

            if (events.AccessoriesPowerEvent.Data.IsEnabled)
            {
                var _accessoriesEnableItem = new DeviceStatusItems.DeviceStatusItemCheckbox("Accessories Power", NormalColor, events.AccessoriesPowerEvent, skinDataEvent, readOnly: true);
                StatusItems.Add(_accessoriesEnableItem);
            }

            // A change of the enable flag alone also re-runs FillStateItem with the current state,
            // because the NotAvailable text depends on that flag.
            _steward = new Utils.DataEventSteward("HwControlStatusViewModel")
                .ForEvent<P1Infrastructure.DataEvents.DataEvent<EventGroups.IoHardwareState>>(events.IoHardwareStateEvent,
                    Utils.DataEventSteward.HandlerType.Dispatch, e => FillStateItem(e.Data))
                .ForEvent<P1Infrastructure.DataEvents.DataEvent<bool>>(_enableHwCaptureControlEvent,
                    Utils.DataEventSteward.HandlerType.Dispatch, e => FillStateItem(events.IoHardwareStateEvent.Data));

            FillStateItem(events.IoHardwareStateEvent.Data);
        }

        private void FillStateItem(EventGroups.IoHardwareState state)
        {
            switch (state)
            {
                case EventGroups.IoHardwareState.NotAvailable:
                    // Missing hardware counts as Bad only when hardware capture control is
                    // enabled; otherwise it shows Not enabled and counts as Good.
                    if (_enableHwCaptureControlEvent.Data == true)
                    {
                        _stateItem.ForegroundName = DeviceStatusViewModel.BadColor;
                        Status = ICheckListItem.CheckListItemStatus.Bad;
                        StatusText = this._stateItem.Text = "Not available";
                    }
                    else
                    {
                        this._stateItem.ForegroundName = DeviceStatusViewModel.NormalColor;
                        Status = ICheckListItem.CheckListItemStatus.Good;
                        StatusText = this._stateItem.Text = "Not enabled";
                    }
                    break;
                case EventGroups.IoHardwareState.Local:
                    // The chained assignment puts the same text in the row and in StatusText.
                    StatusText = this._stateItem.Text = "Local";
                    this._stateItem.ForegroundName = DeviceStatusViewModel.NormalColor;
                    Status = ICheckListItem.CheckListItemStatus.Good;
                    break;
                case EventGroups.IoHardwareState.Remote:
                    StatusText = this._stateItem.Text = "Remote";
                    this._stateItem.ForegroundName = DeviceStatusViewModel.NormalColor;
                    Status = ICheckListItem.CheckListItemStatus.Good;
                    break;
                default:
                    // Any state other than the three handled values throws, also when
                    // FillStateItem runs from an event handler.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        public override void ClearOldData()
        {
            // Refreshing just applies the current state to the row again.
            this.FillStateItem(this._events.IoHardwareStateEvent.Data);
        }

        public override Task RunTests()
        {
            return Task.CompletedTask;
        }
    }
}
