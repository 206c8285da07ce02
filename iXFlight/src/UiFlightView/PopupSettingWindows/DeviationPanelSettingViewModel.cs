/*
 * Builds the deviation panel popup with an integer sidelap slider and a fractional
 * heading-deviation slider, each bound to a caller-supplied data event.
 */
using iXFlight.UiFlightView.PopupSettingWindows.PopupSettings;
using P1Infrastructure.DataEvents;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// A view model for the Pilot view's deviation panel popup setting window.
    /// </summary>
    class DeviationPanelSettingViewModel : PopupWindowBase
    {
        public DeviationPanelSettingViewModel(DataEvent<Int32> sidelap, DataEvent<double> headingDeviation) : base("Deviation Panel Setting")
        {
            var sidelapSlider = new PopupSettingsSliderInt("Allowed Sidelap %", 100, 0, 1, sidelap);
            // Ranges from 1 to 90 degrees in whole-degree steps, although the bound event holds a
            // double.
            var hdgDeviation = new PopupSettingsSliderDouble("Heading Deviation °", 90.0, 1.0, 1.0, headingDeviation);

            Items.Add(sidelapSlider);
            Items.Add(hdgDeviation);
        }
    }
}
