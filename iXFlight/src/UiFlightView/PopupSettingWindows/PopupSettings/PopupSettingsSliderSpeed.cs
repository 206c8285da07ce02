using System;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;

namespace iXFlight.UiFlightView.PopupSettingWindows.PopupSettings
{
    /// <summary>
    ///     Slider to change double speed property values.
    /// </summary>
    internal class PopupSettingsSliderSpeed : PopupSettingsSlider<double, SpeedUnit>
    {
        /// <summary>
        ///     Initializes a new instance of <see cref="PopupSettingsSliderSpeed" /> class.
        /// </summary>
        /// <param name="sliderTitle">The slider title.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="tickFrequency">The tick frequency.</param>
        /// <param name="unit">The display unit.</param>
        /// <param name="dataEvent">The data event.</param>
        /// <param name="unitConverter">Converter from property type to display type.</param>
        /// <param name="dataConverter">Converter from displays type to property type.</param>
        public PopupSettingsSliderSpeed(
            string sliderTitle,
            double maxValue,
            double minValue,
            double tickFrequency,
            SpeedUnit unit,
            DataEvent<double> dataEvent,
            ToUnitConverter unitConverter,
            ToDatatypeConverter dataConverter)
            : base(
                  sliderTitle,
                  maxValue,
                  minValue,
                  tickFrequency,
                  unit,
                  dataEvent,
                  unitConverter,
                  dataConverter)
        {
        }
    }
}
