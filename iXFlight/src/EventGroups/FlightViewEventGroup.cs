/*
 * Holds the data events behind the flight view: own-ship state, line guidance, capture timing and
 * limits, device and GPS status, display units and layout values. The parameterless constructor
 * creates a subset of these events with defaults, several as settings events tied to an access
 * level and the static AccessLevelStorage, and leaves the rest unassigned. The second constructor
 * builds a copy of an existing group by reflection, assigning each public property and field from
 * the source. AccessLevelStorage has to be set before the first constructor runs, because its
 * current value is handed to every settings event created there.
 */
using System;
using System.Collections.Generic;
using FlightLineModel = iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.UiSettings;
using iXFlight.Utils;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;

namespace iXFlight.EventGroups
{
    internal class FlightViewEventGroup
    {
        public DataEvent<bool> IsProjectLoaded { get; set; }

        public DataEvent<bool> IsEmptyFlightPlan { get; set; }

        public SettingsDataEvent<int> CaptureBlinkTimeMsDataEvent { get; set; }
        /// set by app class, protected value
        public static DataEventStorage AccessLevelStorage { private get; set; }

        public DataEvent<Position> OwnShipPosition { get; set; }
        public DataEvent<double> OwnShipSpeed { get; set; }
        public DataEvent<double> OwnShipHeading { get; set; }
        public DataEvent<double> OwnShipElevation { get; set; }
        public DataEvent<bool> OwnShipOnFlightLine { get; set; }
        public DataEvent<bool> InExitLineDelay { get; set; }
        public DataEvent<double> OwnShipVerticalSpeed { get; set; }
        public DataEvent<double> SunAngleDataEvent { get; set; }
        public DataEvent<EventHandlers.UtcTime> UtcTimeDataEvent { get; set; }

        public DataEvent<double> LineDeviationDataEvent { get; set; }
        public DataEvent<double> LineDeviationToleranceDataEvent { get; set; }
        public DataEvent<double> LineHeadingDataEvent { get; set; }
        public DataEvent<double> HeadingDeviationDataEvent { get; set; }
        public SettingsDataEvent<double> HeadingDeviationToleranceDataEvent { get; set; }

        public TriggerEvent ResetTargetAltitudeDataEvent { get; set; }
        public DataEvent<double> TargetAltitudeDataEvent { get; set; }

        public SettingsDataEvent<double> TargetSpeedDataEvent { get; set; }
        public DataEvent<double> TimeToLineEndDataEvent { get; set; }
        public DataEvent<double> DistanceToLineEndDataEvent { get; set; }
        public DataEvent<double> TimeToLineStartDataEvent { get; set; }
        public DataEvent<double> DistanceToLineStartDataEvent { get; set; }
        public DataEvent<double> HeadingToLineStartDataEvent { get; set; }
        public DataEvent<double> TimeToNextImageDataEvent { get; set; }
        public DataEvent<FlightLineModel.FlightLineId> CurrentLineNoDataEvent { get; set; }
        public DataEvent<int> CurrentImageNoDataEvent { get; set; }
        public DataEvent<bool> IsInCaptureSequence { get; set; }
        public DataEvent<double> MaxSpeedForCaptureDataEvent { get; set; }
        public SettingsDataEvent<double> MinSpeedForCaptureDataEvent { get; set; }
        public DataEvent<double> MaxAltitudeForCaptureDataEvent { get; set; }
        public DataEvent<double> MinAltitudeForCaptureDataEvent { get; set; }
        public DataEvent<MountState> MountDeviceStatusDataEvent { get; set; }
        public DataEvent<byte> MountOverallStatusDataEvent { get; set; }
        public DataEvent<bool> MountFlashDataEvent { get; set; }
        public DataEvent<GpsState> GpsDeviceStatusDataEvent { get; set; }
        public DataEvent<GpsLoggingState> GpsLoggingStatusDataEvent { get; set; }
        public DataEvent<byte> GpsOverallStatusDataEvent { get; set; }
        public DataEvent<FlightPlanState> FlightPlanStatusDataEvent { get; set; }
        public DataEvent<IoHardwareState> IoHardwareStateEvent { get; set; }

        public DataEvent<bool> OverallStatusDataEvent { get; set; }
        public DataEvent<bool> CameraDeviceStatusDataEvent { get; set; }
        public DataEvent<bool> ScannerDeviceStatusDataEvent { get; set; }

        public SettingsDataEvent<SpeedUnit> SpeedDisplayUnitDataEvent { get; set; }
        public SettingsDataEvent<DistanceUnit> DistanceDisplayUnitDataEvent { get; set; }

        public SettingsDataEvent<DistanceUnit> AltitudeDisplayUnitDataEvent { get; set; }
        public SettingsDataEvent<DistanceUnit> LineDeviationDisplayUnitDataEvent { get; set; }

        public DataEvent<int> LineDeviationNoOfLedsDataEvent { get; set; }

        public DataEvent<bool> AltitudeWithinTolerance { get; set; }
        public DataEvent<bool> SpeedWithinTolerance { get; set; }

        public DataEvent<int> FlightViewFontSize { get; set; }

        public DataEvent<uint> FlightViewUiSize { get; set; }

        public DataEvent<uint> VerticalSpeedIndicatorWidth { get; set; }

        public DataEvent<bool> ShowVerticalSpeedIndicator { get; set; }

        // Skins
        public DataEvent<string> SkinDataEvent { get; set; }

        // GPS
        public DataEvent<bool> EnableCapturing { get; set; }
        public DataEvent<bool> DoesGpsLoggingEnableCapturing { get; set; }
        public DataEvent<GpsTime> GpsTime { get; set; }

        public DataEvent<double> WindowScaleHeight { get; set; }
        public DataEvent<double> WindowScaleWidth { get; set; }

        public FlightViewEventGroup()
        {
            // Only the events assigned below are created here; properties such as IsProjectLoaded,
            // OwnShipPosition, OwnShipSpeed and GpsTime are not assigned by this constructor and
            // keep their default value until set elsewhere.
            IsEmptyFlightPlan = new("IsEmptyFlightPlan", false);
            // The default of 300 ms is one of the four listed options 0, 300, 500 and 700, and the
            // setting belongs to the Advanced access level.
            CaptureBlinkTimeMsDataEvent = new("CaptureBlinkTimeMs", 300, new List<int>() { 0, 300, 500, 700 }, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            InExitLineDelay = new("InExitLineDelay", false);
            IsInCaptureSequence = new("IsInCaptureSequence", false);
            // nameof makes the event name equal to the property name, so renaming the property
            // also renames the event. If MetersPerSecondValue converts as named, 80 knots becomes
            // about 41.2 (80 × 1852 / 3600).
            MinSpeedForCaptureDataEvent = new(nameof(MinSpeedForCaptureDataEvent), new SolviZa.Knots(80).MetersPerSecondValue, 30, 300, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
            LineDeviationDataEvent = new("LineDeviation", 0.0);
            LineDeviationToleranceDataEvent = new("LineDeviationTolerance", 20.0);
            // The int literal 360 converts implicitly to double for this DataEvent<double>.
            LineHeadingDataEvent = new("LineHeading", 360);
            HeadingDeviationDataEvent = new("HeadingDeviation", 0.0);
            HeadingDeviationToleranceDataEvent = new("HeadingDeviationTolerance", 3.0, 1.0, 15.0, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            ResetTargetAltitudeDataEvent = new("ResetTargetAltitudeDataEvent");
            TargetAltitudeDataEvent = new("TargetAltitude", 610.0);
            // As with the minimum capture speed, the default is built from a knot value: 100 knots
            // would be about 51.4 if MetersPerSecondValue converts as named, with 30 and 300
            // passed alongside as for the minimum.
            TargetSpeedDataEvent = new("TargetSpeed", new SolviZa.Knots(100).MetersPerSecondValue, 30, 300, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
            TimeToLineEndDataEvent = new("TimeToLineEnd", 85.0);
            DistanceToLineEndDataEvent = new("DistanceToLineEnd", 1230.0);
            TimeToLineStartDataEvent = new("TimeToLineStart", 20.0);
            DistanceToLineStartDataEvent = new("DistanceToLineStart", 130.0);
            HeadingToLineStartDataEvent = new("HeadingToLineStart", 180.0);
            TimeToNextImageDataEvent = new("TimeToNextImage", 40.0);
            CurrentImageNoDataEvent = new("CurrentImageNo", 1, 0, 10000);
            CameraDeviceStatusDataEvent = new("CameraDeviceStatus", true);
            ScannerDeviceStatusDataEvent = new("ScannerDeviceStatus", true);
            // The event names SpeedUnit, DistanceUnit, AltitudeUnit and LineDeviationUnit differ
            // from the property names, so name-based lookups must use these strings.
            SpeedDisplayUnitDataEvent = new("SpeedUnit", SpeedUnit.Knots, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            DistanceDisplayUnitDataEvent = new("DistanceUnit", DistanceUnit.NauticalMile, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            AltitudeDisplayUnitDataEvent = new("AltitudeUnit", DistanceUnit.Foot, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            OverallStatusDataEvent = new("OverallStatus", false);
            GpsOverallStatusDataEvent = new("GpsOverallStatus", 1);
            MountOverallStatusDataEvent = new("MountOverallStatus", 0);
            MountFlashDataEvent = new("MountFlash", false);
            // Only Foot and Meter are offered for line deviation, and the default Meter is one of
            // them.
            LineDeviationDisplayUnitDataEvent = new("LineDeviationUnit", DistanceUnit.Meter, new List<DistanceUnit>() {DistanceUnit.Foot, DistanceUnit.Meter}, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            SunAngleDataEvent = new("SunAngle", -1.0);
            // default(EventHandlers.UtcTime) gives the zero or null value of that type as the
            // starting value.
            UtcTimeDataEvent = new("UtcTime", default(EventHandlers.UtcTime));
            FlightPlanStatusDataEvent = new("FlightPlanState", FlightPlanState.Bad);
            // nameof again ties the event name to the property name DoesGpsLoggingEnableCapturing.
            DoesGpsLoggingEnableCapturing = new(nameof(DoesGpsLoggingEnableCapturing), false);
        }

        public FlightViewEventGroup(FlightViewEventGroup source)
        {
            // Type.GetProperties with no arguments returns the public properties, and each one is
            // read from source and written to this. No new event objects are built, so this
            // receives whatever values the source's getters return.
            try
            {
                Type thisType = typeof(FlightViewEventGroup);
                foreach (var property in thisType.GetProperties())
                {
                    thisType.GetProperty(property.Name)?.SetValue(this, property.GetValue(source, null), null);
                }
                // Public fields, where present, are copied the same way as the properties.
                foreach (var member in thisType.GetFields())
                {
                    thisType.GetField(member.Name)?.SetValue(this, member.GetValue(source));
                }
            }
            catch (Exception)
            {
                // Any exception thrown while reading or writing a member, such as a property that
                // cannot be set, is replaced by this NotSupportedException, and the caught
                // exception is not attached to it.
                throw new NotSupportedException("Type used in EventGroup cannot be copied");
            }
        }
    }
}
