/*
 * Defines the events behind the view settings: camera ranges, history trail, line extension, cross
 * distances, capture tolerance unit, single-line display and colors. Values meant for tuning are
 * settings events, every one tagged Advanced and bound to the static AccessLevelStorage. Runtime
 * state and colors are plain data events. The constructor reads the static, so it must be set
 * before an instance is made. Bounds are fixed for each event on its own, so related values such
 * as the three cross distances or the auto-camera minimum and maximum are never checked against
 * each other here.
 */
using System.Collections.Generic;
using System.Windows.Media;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.DataEvents;
using iXFlight.UiSettings;
using iXFlight.Utils;


namespace iXFlight.EventGroups
{
    class TerralensViewsEventGroup
    {
        /// <summary>
        /// Only the constructor reads this. Each settings event receives the storage present when
        /// the instance is built.
        /// </summary>
        public static DataEventStorage AccessLevelStorage { private get; set; }

        public DataEvent<ZoomedView> ActiveZoomMode { get; set; }
        /// <summary>
        /// Created with default 0 and no bounds, unlike the pilot and project ranges, which pass
        /// explicit limits.
        /// </summary>
        public DataEvent<int> CameraRange { get; set; }
        /// <summary>
        /// The default of 100 sits exactly at the top of its 0 to 100 bounds.
        /// </summary>
        public SettingsDataEvent<int> AutoCameraRange { get; set; }
        /// <summary>
        /// The maximum defaults to 10_000 and the minimum to 3_500, neither with bounds of its own,
        /// and no code here keeps the minimum below the maximum.
        /// </summary>
        public DataEvent<int> AutoCameraMaxRange { get; set; }
        public DataEvent<int> AutoCameraMinRange { get; set; }
        /// <summary>
        /// Defaults to 100 within 10 to 10_000.
        /// </summary>
        public DataEvent<int> PilotCameraRange { get; set; }
        /// <summary>
        /// The upper bound is int.MaxValue, so the range is effectively open above 10. The default
        /// is 1_500.
        /// </summary>
        public DataEvent<int> ProjectCameraDefaultRange { get; set; }
        /// <summary>
        /// The default of 10 equals the lower end of its 10 to 100 range.
        /// </summary>
        public SettingsDataEvent<int> ProjectCameraCapsInScreen { get; set; }
        public DataEvent<bool> HistoryTrailVisibility { get; set; }
        public SettingsDataEvent<uint> HistoryTrailMinutes { get; set; }
        /// <summary>
        /// Defaults to 120 within 40 to 300.
        /// </summary>
        public SettingsDataEvent<int> StdTurnRateSeconds { get; set; }
        public SettingsDataEvent<LineExtensionBy> LineExtensionUnits { get; set; }
        public SettingsDataEvent<SpeedUnit> LineExtensionSpeedUnit { get; set; }
        public SettingsDataEvent<double> LineExtensionSpeed { get; set; }
        public SettingsDataEvent<double> LineExtensionTime { get; set; }
        public SettingsDataEvent<DistanceUnit> LineExtensionLengthUnit { get; set; }
        public SettingsDataEvent<double> LineExtensionLength { get; set; }
        public SettingsDataEvent<CrossesUnits> CrossesUnits { get; set; }
        public SettingsDataEvent<double> InnerCross { get; set; }
        public SettingsDataEvent<double> MiddleCross { get; set; }
        public SettingsDataEvent<double> OuterCross { get; set; }
        // Display unit setted by user. Expected values are only Foot and Meter.
        public SettingsDataEvent<DistanceUnit> CaptureDistanceToleranceDisplayUnit { get; set; }
        public SettingsDataEvent<double> InterceptionAngleFromLine { get; set; }
        public SettingsDataEvent<int> SecondsBeforeFirstImage { get; set; }
        /// <summary>
        /// These are plain public fields, not events, so they start false and assigning them raises
        /// no change notification.
        /// </summary>
        public bool ShowUps;
        public bool ShowFps;
        public SettingsDataEvent<int> SingleLineWidthPercent { get; set; }
        public SettingsDataEvent<bool> SingleLineDynamicMustache { get; set; }
        /// <summary>
        /// The colors are WPF System.Windows.Media.Color values held in plain data events without
        /// bounds or access level.
        /// </summary>
        public DataEvent<Color> MapBackgroundColor { get; set; }
        public DataEvent<Color> FlightCorridorInsideColor { get; set; }
        public DataEvent<Color> FlightCorridorBorderColor { get; set; }

        /// <summary>
        /// Every settings event created here gets the Advanced level and whatever
        /// AccessLevelStorage holds at this moment.
        /// </summary>
        public TerralensViewsEventGroup()
        {
            //Stores the zoom mode to be used if not in Auto Zoom mode
            CameraRange = new DataEvent<int>("CameraRange", 0);

            // This will define the REAL value of the angle between the camera direction vector and the Z axis
            AutoCameraRange = new SettingsDataEvent<int>("AutoCameraRange", 100, 0, 100,
                                                         UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                         AccessLevelStorage);

            //Outter range value of the the angle between the camera direction vector and the Z axis
            AutoCameraMaxRange = new DataEvent<int>("AutoCameraMaxRange", 10_000);

            //Inner range value of the the angle between the camera direction vector and the Z axis
            AutoCameraMinRange = new DataEvent<int>("AutoCameraMinRange", 3_500);

            //Pilot camera level range
            PilotCameraRange = new DataEvent<int>("PilotCameraRange", 100, 10, 10_000);

            //Project camera level range
            ProjectCameraDefaultRange = new DataEvent<int>("ProjectCameraDefaultRange", 1_500, 10, int.MaxValue);

            // Caps in screen
            ProjectCameraCapsInScreen = new SettingsDataEvent<int>("ProjectCameraCapsInScreen",
                                                                   10, 10, 100,
                                                                   UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                   AccessLevelStorage);
            // History trail
            HistoryTrailVisibility = new DataEvent<bool>("HistoryTrailVisibility", false);

            // The default is the int literal 5, implicitly converted to uint because it is a
            // constant that fits. The bounds are 1u to 30u.
            HistoryTrailMinutes = new SettingsDataEvent<uint>("HistoryTrailMinutes", 5,
                                                              1u, 30u,
                                                              UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                              AccessLevelStorage);

            // The type of turn
            StdTurnRateSeconds = new SettingsDataEvent<int>("StdTurnRateSeconds", 120,
                                                            40, 300,
                                                            UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                            AccessLevelStorage);

            //Lines extension
            LineExtensionUnits = new SettingsDataEvent<LineExtensionBy>("LineExtensionUnits",
                                                                         LineExtensionBy.Distance,
                                                                         UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                         AccessLevelStorage);

            // All five line-extension values (speed unit, speed, time, length unit and length) are
            // created whatever LineExtensionUnits holds.
            LineExtensionSpeedUnit = new SettingsDataEvent<SpeedUnit>("LineExtensionSpeedUnit",
                                                                       SpeedUnit.Knots,
                                                                       UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                       AccessLevelStorage);

            // The integer literals 62, 0 and 300 convert implicitly to double, giving a default of
            // 62 within 0 to 300.
            LineExtensionSpeed = new SettingsDataEvent<double>("LineExtensionSpeed",
                                                               62,
                                                               0, 300,
                                                               UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                               AccessLevelStorage);

            // Defaults to 300 within 30 to 600.
            LineExtensionTime = new SettingsDataEvent<double>("LineExtensionTime",
                                                              300,
                                                              30, 600,
                                                              UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                              AccessLevelStorage);

            // The length unit is a separate setting, so changing it does not rescale the stored
            // LineExtensionLength number.
            LineExtensionLengthUnit = new SettingsDataEvent<DistanceUnit>("LineExtensionLengthUnit",
                                                                           DistanceUnit.NauticalMile,
                                                                           UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                           AccessLevelStorage);

            // Defaults to 5500 within 0 to 6000.
            LineExtensionLength = new SettingsDataEvent<double>("LineExtensionLength",
                                                                5500,
                                                                0, 6000,
                                                                UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                AccessLevelStorage);

            // The enum is qualified with EventGroups. because inside this class the simple name
            // CrossesUnits resolves to the property of that name. Its type is SettingsDataEvent,
            // not the enum, so CrossesUnits.Seconds unqualified would not name the enum member.
            CrossesUnits = new SettingsDataEvent<CrossesUnits>("CrossesUnits",
                                                               EventGroups.CrossesUnits.Seconds,
                                                               UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                               AccessLevelStorage);

            // Inner, middle and outer all use 0 to 300 and the unit chosen above. Their defaults
            // of 30, 60 and 90 rise outward, but each bound is independent, so nothing here stops
            // the inner value from exceeding the outer one.
            InnerCross = new SettingsDataEvent<double>("InnerCross",
                                                       30,
                                                       0, 300,
                                                       UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                       AccessLevelStorage);

            MiddleCross = new SettingsDataEvent<double>("MiddleCross",
                                                        60,
                                                        0, 300,
                                                        UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                        AccessLevelStorage);

            OuterCross = new SettingsDataEvent<double>("OuterCross",
                                                       90,
                                                       0, 300,
                                                       UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                       AccessLevelStorage);

            // Where the user has to define the capture tolerance distance.
            //  To avoid any type of confusion when reading the configurations.xml file, let's define
            //  a 2-tuple list to define the possible choices
            CaptureDistanceToleranceDisplayUnit = new SettingsDataEvent<DistanceUnit>("CaptureDistanceToleranceDisplayUnit",
                                                                                       DistanceUnit.Meter,
                                                                                       new List<DistanceUnit> { DistanceUnit.Foot,
                                                                                                                DistanceUnit.Meter },
                                                                                       UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                                       AccessLevelStorage);

            // Defaults to 30 within 2 to 90, as a double.
            InterceptionAngleFromLine = new SettingsDataEvent<double>("InterceptionAngleFromLine",
                                                                       30,
                                                                       2, 90,
                                                                       UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                       AccessLevelStorage);

            // Defaults to 60 within 0 to 300, so a value of zero is accepted.
            SecondsBeforeFirstImage = new SettingsDataEvent<int>("SecondsBeforeFirstImage",
                                                                 60,
                                                                 0, 300,
                                                                 UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                 AccessLevelStorage);

            // Defaults to 40 within 10 to 50.
            SingleLineWidthPercent = new SettingsDataEvent<int>("SingleLineWidthPercent",
                                                                40,
                                                                10, 50,
                                                                UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                AccessLevelStorage);

            // The only boolean setting in this group; it defaults to true.
            SingleLineDynamicMustache = new SettingsDataEvent<bool>("SingleLineDynamicMustache",
                                                                    true,
                                                                    UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                    AccessLevelStorage);

            // FromRgb always produces an opaque color with alpha 255. Here the three channels are
            // nearly equal, giving a dark grey.
            MapBackgroundColor = new DataEvent<Color>("MapBackgroundColor", Color.FromRgb(57, 56, 57));
            // The first FromArgb argument is alpha: 120 of 255 is about 47% opacity. The fill is
            // therefore translucent, while the border below uses the same 73, 73, 75 channels
            // fully opaque.
            FlightCorridorInsideColor = new DataEvent<Color>("FlightCorridorInsideColor", Color.FromArgb(120, 73, 73, 75));
            FlightCorridorBorderColor = new DataEvent<Color>("FlightCorridorBorderColor", Color.FromRgb(73, 73, 75));
        }
    }
}
