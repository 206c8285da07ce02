/*
 * Builds the history trail popup with a trail-length slider and an airplane symbol size slider,
 * each bound to a caller-supplied data event.
 */
using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;
using iXFlight.UiFlightView.PopupSettingWindows.PopupSettings;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// A view model for the Pilot view's history trail popup setting window.
    /// </summary>
    class HistoryTrailSettingViewModel : PopupWindowBase
    {
        public HistoryTrailSettingViewModel(DataEvent<uint> historyTrailMinutesEvent, DataEvent<Int32> airplaneSizeEvent) : base("History Trail Settings")
        {
            // Trail length ranges from 1 to 30 minutes and symbol size from 10 to 50, both in
            // steps of 1; the first uses an unsigned event and the second a signed one.
            var historyTrailMinutes = new PopupSettingsSliderUInt("History Trail Minutes", 30, 1, 1, historyTrailMinutesEvent);
            var airplaneSize = new PopupSettingsSliderInt("Airplane Symbol Size", 50, 10, 1, airplaneSizeEvent);

            Items.Add(historyTrailMinutes);
            Items.Add(airplaneSize);
        }
    }
}
