using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;
using iXFlight.UiFlightView.PopupSettingWindows.PopupSettings;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// A view model for the Pilot view's capture points popup setting window.
    /// </summary>
    class CapturePointsSettingViewModel : PopupWindowBase
    {
        /// <summary>
        /// Capture point size can be set from 5 to 40 in steps of 1; the event holds the value the
        /// slider changes.
        /// </summary>
        public CapturePointsSettingViewModel(DataEvent<uint> pointSizeEvent) : base("Capture Points Settings")
        {
            var pointSize = new PopupSettingsSliderUInt("Capture Points Size", 40, 5, 1, pointSizeEvent);

            Items.Add(pointSize);
        }
    }
}
