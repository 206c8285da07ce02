#region Using Directives

using P1Infrastructure.DataEvents;

#endregion

namespace iXFlight.UiFlightView.PopupSettingWindows.PopupSettings
{
    /// <summary>
    ///     Slider to change integer property values.
    /// </summary>
    internal class PopupSettingsSliderInt : PopupSettingsSlider<int, int>
    {
        /// <summary>
        ///     Initializes a new instance of <see cref="PopupSettingsSliderInt" /> class.
        /// </summary>
        /// <param name="sliderTitle">The slider title.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="tickFrequency">The tick frequency.</param>
        /// <param name="dataEvent">The data event.</param>
        public PopupSettingsSliderInt(
            string sliderTitle,
            int maxValue,
            int minValue,
            int tickFrequency,
            DataEvent<int> dataEvent)
            : base(
                  sliderTitle,
                  maxValue,
                  minValue,
                  tickFrequency,
                  0,
                  dataEvent,
                  (value, v) => value, (value, v) => value)
        {
        }
    }
}
