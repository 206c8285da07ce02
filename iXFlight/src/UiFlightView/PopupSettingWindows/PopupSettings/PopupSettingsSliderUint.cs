using P1Infrastructure.DataEvents;

namespace iXFlight.UiFlightView.PopupSettingWindows.PopupSettings
{
    /// <summary>
    ///     Slider to change unsigned integer property values.
    /// </summary>
    internal class PopupSettingsSliderUInt : PopupSettingsSlider<uint, uint>
    {
        /// <summary>
        ///     Initializes a new instance of <see cref="PopupSettingsSliderUInt" /> class.
        /// </summary>
        /// <param name="sliderTitle">The slider title.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="tickFrequency">The tick frequency.</param>
        /// <param name="dataEvent">The data event.</param>
        public PopupSettingsSliderUInt(
            string sliderTitle,
            uint maxValue,
            uint minValue,
            uint tickFrequency,
            DataEvent<uint> dataEvent)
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
