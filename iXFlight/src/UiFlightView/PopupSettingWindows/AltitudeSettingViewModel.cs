/*
 * Builds the altitude popup's list of setting controls, each bound to a data event passed in by
 * the caller, and keeps the target-altitude slider's display unit in step with a unit data event.
 * The constructor fills Items and then subscribes to the unit event through a dispatcher created
 * on the constructing thread. HandleDataEvent receives that notification and pushes the new unit
 * to the slider. Dispose removes the subscription using the key saved at subscribe time.
 */
using iXFlight.UiFlightView.PopupSettingWindows.PopupSettings;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using iXFlight.Utils;
using SolviZa;
using System.Windows.Threading;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// A view model for the Pilot view's altitude popup setting window.
    /// </summary>
    class AltitudeSettingViewModel : PopupWindowBase, IDataEventHandler
    {
        /// <summary>
        /// Source of the current distance unit; read once when the slider is built and again on
        /// every unit notification.
        /// </summary>
        private DataEvent<DistanceUnit> _unitDataEvent;
        private PopupSettingsSliderDistance _targetSlider;

        DataEventDispatcher _dataEventDispatcher;
        /// <summary>
        /// Key returned by Subscribe, kept so Dispose can remove the same subscription.
        /// </summary>
        Int32 _unitDataEventKey;

        /// <summary>
        /// Event identifier within this object.
        /// </summary>
        private enum EventID
        {
            kOnUnitDataEvent = 0,
        };


        public AltitudeSettingViewModel(DataEvent<double> targetAlt, TriggerEvent resetTargetAlt,
            DataEvent<Int32> gsd, DataEvent<Int32> sidelap, DataEvent<bool> acknowledgeTolerance, DataEvent<DistanceUnit> unitDataEvent)
            : base("Altitude Settings")
        {
            _unitDataEvent = unitDataEvent;

            // Limits are in meters, computed from 50,000 ft and 1,000 ft, with the larger value
            // first as in the other sliders here; the slider also gets the unit current at
            // construction and the two converter delegates.
            _targetSlider = new PopupSettingsSliderDistance("Target Altitude", new Foot(50_000).MeterValue, new Foot(1_000).MeterValue, 1, _unitDataEvent.Data, targetAlt, StandardToUiUnitConverter.GetDistance, StandardToUiUnitConverter.GetDistanceInMeter);
            var resetButton = new PopupSettingsButton("Reset Target Altitude To Planned", "Reset", resetTargetAlt);
            var gsdSlider = new PopupSettingsSliderInt("Max Allowed GSD Deviation %", 100, 0, 1, gsd);
            var sidelapSlider = new PopupSettingsSliderInt("Allowed Sidelap %", 100, 0, 1, sidelap);
            var acknowledgeCheckbox = new PopupSettingsCheckbox("Capture Outside Tolerance?", acknowledgeTolerance);

            Items.Add(_targetSlider);
            Items.Add(resetButton);
            Items.Add(gsdSlider);
            Items.Add(sidelapSlider);
            Items.Add(acknowledgeCheckbox);

            // Create the client/server object.
            _dataEventDispatcher = new(this, Dispatcher.CurrentDispatcher);
            // The enum value becomes the client id that HandleDataEvent switches on.
            _unitDataEventKey = _unitDataEvent.Subscribe(_dataEventDispatcher, (int)EventID.kOnUnitDataEvent);
        }

        public override void Dispose()
        {
            // Drops the subscription made in the constructor before the base class disposes.
            _unitDataEvent.Unsubscribe(_unitDataEventKey);
            base.Dispose();
        }

        #region IDataEventHandler Implementation
        public void HandleDataEvent(Int32 clientId, DataEventBase? dataEvent)
        {
            switch ((EventID)clientId)
            {
                case EventID.kOnUnitDataEvent:
                {
                    // Reads the unit from the held event rather than from the dataEvent argument;
                    // any other client id is ignored.
                    _targetSlider.Unit = _unitDataEvent.Data;
                    break;
                }
            }
        }
        #endregion
    }
}
