#region Using Directives

using P1Infrastructure.DataEvents;

#endregion

namespace iXFlight.UiFlightView.PopupSettingWindows.PopupSettings
{
    /// <summary>
    ///     Slider to change double property values.
    /// </summary>
    internal class PopupSettingsSliderDouble : PopupSettingsSlider<double, double>
    {
        /// <summary>
        ///     Initializes a new instance of <see cref="PopupSettingsSliderDouble" /> class.
        /// </summary>
        /// <param name="sliderTitle">The slider title.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="tickFrequency">The tick frequency.</param>
        /// <param name="dataEvent">The data event.</param>
        public PopupSettingsSliderDouble(
            string sliderTitle,
            double maxValue,
            double minValue,
            double tickFrequency,
            DataEvent<double> dataEvent)
            : base(
                  sliderTitle,
                  maxValue,
                  minValue,
                  tickFrequency,
                  0,
                  dataEvent,
                  (value, v) => value,
                  (value, v) => value)
        {
        }
    }
}
