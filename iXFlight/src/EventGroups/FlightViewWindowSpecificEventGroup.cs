/*
 * Holds the per-window display settings of a flight view: scale factors and a scale preset, LED
 * count, font and UI size, and the vertical speed indicator. Every event name starts with the
 * constructor's name argument, so each window gets its own set of events. AccessLevelStorage must
 * be assigned before construction, as the settings events receive its current value.
 */
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using System.Collections.Generic;
using System.Security.AccessControl;

using iXFlight.UiSettings;

namespace iXFlight.EventGroups
{
    internal class FlightViewWindowSpecificEventGroup
    {
        public enum WindowsScalePreset
        {
            Standard = 0,
            Lilliput1024x1280Portrait = 1,
            Lilliput1024x1280Landscape = 2,
            Lilliput576x720Portrait = 3,
            Lilliput576x720Landscape = 4,
            Lilliput480x640Portrait = 5,
            /// <summary>
            /// Custom is 100, set apart from the consecutive preset values 0 to 5.
            /// </summary>
            Custom = 100
        }

        public SettingsDataEvent<double> WindowScaleHeight { get; set; }
        public SettingsDataEvent<double> WindowScaleWidth { get; set; }
        public SettingsDataEvent<WindowsScalePreset> WindowScaleSetup { get; set; }
        public DataEvent<int> LineDeviationNoOfLedsDataEvent { get; set; }
        public DataEvent<int> FlightViewFontSize { get; set; }
        public SettingsDataEvent<uint> FlightViewUiSize { get; set; }
        public DataEvent<uint> VerticalSpeedIndicatorWidth { get; set; }
        public DataEvent<bool> ShowVerticalSpeedIndicator { get; set; }

        /// set by app class, protected value
        public static DataEventStorage AccessLevelStorage { private get; set; }

        public FlightViewWindowSpecificEventGroup(string name)
        {
            WindowScaleHeight = new(name + "WindowScaleHeight", 1.0, 0.5, 1.5, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
            WindowScaleWidth = new(name + "WindowScaleWidth", 1.0, 0.5, 1.5, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
            // The event name uses WindowsScaleSetup, with an extra s, while the property is
            // WindowScaleSetup.
            WindowScaleSetup = new(name + "WindowsScaleSetup", WindowsScalePreset.Standard, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);

            List<int> ledOptions = new() { 3, 4, 5, 6, 7, 8, 9, 10 };
            // The default of 10 LEDs is the largest of the eight options 3 to 10.
            LineDeviationNoOfLedsDataEvent = new(name + "LineDeviationNoOfLeds", 10, ledOptions);
            List<int> fontSizeOptions = new() { 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36 };
            // The font size options run from 10 to 36 in steps of one, and the default 16 is among
            // them.
            FlightViewFontSize = new(name + "FontSize", 16, fontSizeOptions);
            FlightViewUiSize = new(name + "UiSize", 10, 1, 16, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            // These last two are plain DataEvents, not settings events, so they get no access
            // level or storage.
            VerticalSpeedIndicatorWidth = new DataEvent<uint>(name + "VerticalSpeedIndicatorWidth", 10, 1, 15);
            ShowVerticalSpeedIndicator = new DataEvent<bool>(name + "ShowVerticalSpeedIndicator", true);
        }
    }
}
