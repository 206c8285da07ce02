/*
 * Builds the flight lines popup: sliders for line width and cross size and a combo box for
 * line-number size, all bound to caller-supplied unsigned data events.
 */
using iXFlight.UiFlightView.PopupSettingWindows.PopupSettings;
using P1Infrastructure.DataEvents;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// A view model for the Pilot view's flight lines popup setting window.
    /// </summary>
    class FlightLinesSettingViewModel : PopupWindowBase
    {
        public FlightLinesSettingViewModel
            (DataEvent<uint> linesWidth,
            DataEvent<uint> lineNumSize,
            DataEvent<uint> crossSize) 
            : base("Flight Lines Settings")
        {
            // Width ranges from 1 to 10 and cross size from 5 to 50, each in steps of 1.
            var width = new PopupSettingsSliderUInt("Lines Width", 10, 1, 1, linesWidth);
            // Unlike the sliders, no range is passed to this control.
            var numbersSize = new PopupSettingsComboBoxUint("Line Number Size", lineNumSize);
            var cSize = new PopupSettingsSliderUInt("Crosses Size", 50, 5, 1, crossSize);

            Items.Add(width);
            Items.Add(numbersSize);
            Items.Add(cSize);
        }
    }
}
