/*
 * Holds the shared flight-control state as named data events: own-ship position, speed, heading
 * and attitude, the current and finished flight line, capture tolerances and user settings, each
 * created with its default in the constructor. Values kept as settings are SettingsDataEvent
 * instances tied to an access level and the static AccessLevelStorage, while live state uses plain
 * DataEvent or TriggerEvent. SetAllToDefault puts the live aircraft and line state back to those
 * defaults. The NewFlightPlan delegate, wired to OnFlightPlanLoaded in the constructor, records
 * the latest plan in FlightPlan. AccessLevelStorage must be assigned before an instance is built,
 * because the constructor reads it.
 */
using SolviZa;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.DataEvents;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Plan;
using iXFlight.UiSettings;

namespace iXFlight.EventGroups
{
    class FlightControlEventGroup
    {
        /// <summary>
        /// Marker for an unknown value; AirPressureHPa starts at -1, the same value.
        /// </summary>
        public const int kUnknown = -1;

        #region Methods

        /// <summary>
        /// Builds every event with its default; AccessLevelStorage is read here for each
        /// SettingsDataEvent, so whatever it holds at this moment is what those settings receive.
        /// </summary>
        public FlightControlEventGroup()
        {
            RequestAircraftUpdate = new TriggerEvent(nameof(RequestAircraftUpdate));

            // The default position carries only an altitude, given in meters through the Foot
            // helper; the same object is also used as the Position inside
            // OwnShipExtrapolatedPosition's default.
            Position defaultPosition = new Position { Altitude = new Foot(2000).MeterValue };
            // The last lambda builds a fresh Position and copies every property of the given value
            // into it with CopyAllProperties, so it returns an instance separate from the one
            // passed in; the two-argument lambda returns false for every pair of values.
            OwnShipPosition = new DataEvent<Position>(nameof(OwnShipPosition), defaultPosition,
              (old, value) => false,
              value =>
              {
                  Position newPosition = new Position();
                  DataEvent<Position>.CopyAllProperties(value, newPosition);

                  return newPosition;
              });
            // Speeds are held in meters per second, so the 60-knot default goes through the Knots
            // helper.
            OwnShipSpeed = new DataEvent<double>(nameof(OwnShipSpeed), new Knots(60).MetersPerSecondValue);
            OwnShipHeading = new DataEvent<double>(nameof(OwnShipHeading), 0);
            OwnShipElevation = new DataEvent<double>(nameof(OwnShipElevation), 0);
            OwnShipOnFlightLine = new DataEvent<bool>(nameof(OwnShipOnFlightLine), false);

            // Starts with both timestamps at 0 and the default position built above.
            OwnShipExtrapolatedPosition = new DataEvent<PositionWithTimeStamp>(nameof(OwnShipExtrapolatedPosition),
              new PositionWithTimeStamp { TimeStamp = 0, GpsTimeStamp = 0, Position = defaultPosition });

            FlightLineOrderChanged = new TriggerEvent(nameof(FlightLineOrderChanged));
            //when another flight line Id is selected in the waylinelist
            FlightLineSelected = new DataEvent<FlightLineId>(nameof(FlightLineSelected), FlightLineId.Default,
              (v1, v2) => false,
              v => v
            );

            FlightLineReversed = new TriggerEvent(nameof(FlightLineReversed));

            // Registered under the name "AutoProgressFlightline", which differs from the property
            // name; like every SettingsDataEvent here it takes an access level and the static
            // AccessLevelStorage.
            AutoProgressFlightLine = new SettingsDataEvent<bool>("AutoProgressFlightline", true, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
            ApproachedCaptureOnLine = new DataEvent<int>(nameof(ApproachedCaptureOnLine), 1);
            // Default 2 with 0 and 5 passed after it; SubPlanIgnoreCaptureHoles follows the same
            // shape with default 5 and 0 and 99999.
            NextFlightLineDelay = new SettingsDataEvent<int>(nameof(NextFlightLineDelay), 2, 0, 5, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
            SubPlanIgnoreCaptureHoles = new SettingsDataEvent<int>("SubPlan.IgnoreCaptureHoles", 5, 0, 99999, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
            // The names "ImageAltitudeTolerance" and "MaxSpeed" differ from their property names,
            // so anything that looks these events up by name must use the strings; altitudes are
            // given in meters via Foot and the speed limit in meters per second via Knots.
            MaxAltitudeTolerance = new DataEvent<double>("ImageAltitudeTolerance", new Foot(50).MeterValue);
            MinAltitudeTolerance = new DataEvent<double>("MinAltitudeTolerance", new Foot(20000).MeterValue);
            MaxSpeedForCapture = new DataEvent<double>("MaxSpeed", new Knots(152).MetersPerSecondValue);

            // The default 20 equals the lower value Meter(20).MeterValue passed after it, so the
            // setting starts at the bottom of its 20 to 500 span;
            // UserChangedCaptureDistanceTolerance is a separate flag stored beside it.
            CaptureDistanceTolerance = new SettingsDataEvent<double>(nameof(CaptureDistanceTolerance), 20, new Meter(20).MeterValue, new Meter(500).MeterValue, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
            UserChangedCaptureDistanceTolerance = new SettingsDataEvent<bool>("UserCaptureDistanceTolerance", false, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);

            // Altitude starts out of tolerance (false) while speed starts within tolerance (true);
            // SetAllToDefault restores these same two starting values.
            AltitudeWithinTolerance = new DataEvent<bool>(nameof(AltitudeWithinTolerance), false);
            SpeedWithinTolerance = new DataEvent<bool>(nameof(SpeedWithinTolerance), true);
            CaptureOutsideAltitudeTolerance = new SettingsDataEvent<bool>(nameof(CaptureOutsideAltitudeTolerance), true, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);

            IsOwnShipTurning = new DataEvent<bool>(nameof(IsOwnShipTurning), false);
            OwnShipTurnRate = new DataEvent<double>(nameof(OwnShipTurnRate), 0);
            // Registered as "OwnShipRoll", not under the property name.
            OwnShipRollAngle = new DataEvent<double>("OwnShipRoll", 0);
            OwnShipVerticalSpeed = new DataEvent<double>(nameof(OwnShipVerticalSpeed), 0);

            // CurrentFlightLine and FinshedFlightLine start as new empty FlightLine objects;
            // unlike OwnShipPosition, their last lambda returns the given value itself without
            // copying it.
            CurrentFlightLine = new DataEvent<FlightLine>(nameof(CurrentFlightLine), new FlightLine(),
              (old, value) => false,
              value => value
            );
            FinshedFlightLine = new DataEvent<FlightLine>(nameof(FinshedFlightLine), new FlightLine(),
              (old, value) => false,
              value => value
            );
            EnableCapturing = new DataEvent<bool>(nameof(EnableCapturing), true);
            // The only setting in this group at the Service access level; every other setting here
            // uses User.
            EnableHwCaptureControl = new SettingsDataEvent<bool>(nameof(EnableHwCaptureControl), true, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);

            UserRequestTrigger = new TriggerEvent(nameof(UserRequestTrigger));

            IsProjectLoaded = new DataEvent<bool>(nameof(IsProjectLoaded), false);
            MissionIsFinished = new DataEvent<string>(nameof(MissionIsFinished), "");
            // Adds OnFlightPlanLoaded to the delegate, which was initialised to an empty lambda,
            // so invoking NewFlightPlan stores the plan in FlightPlan and then runs any other
            // subscribers.
            NewFlightPlan += OnFlightPlanLoaded;

            RequireDtmAndRoi = new SettingsDataEvent<bool>(nameof(RequireDtmAndRoi), true, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
            IsLargeFlightPlan = new DataEvent<bool>(nameof(IsLargeFlightPlan), false);
            // Unsigned threshold with default 1000; IsLargeFlightPlan is a separate flag that this
            // class never derives from it.
            LargeFlightPlanThreshold = new SettingsDataEvent<uint>(nameof(LargeFlightPlanThreshold), 1000, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);

            // Registered under the name "IsProjectOpen", distinct from both the property name and
            // IsProjectLoaded.
            ProjectName = new DataEvent<string>("IsProjectOpen", "");

            EnableImageChecker = new DataEvent<bool>(nameof(EnableImageChecker), true);
            AirPressureHPa = new DataEvent<double>(nameof(AirPressureHPa), -1);

            // Default 3, with 0 and 10 passed after it.
            ExtraPoints = new SettingsDataEvent<int>(nameof(ExtraPoints), 3, 0, 10, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);

            LinkCameras = new SettingsDataEvent<bool>(nameof(LinkCameras), false, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
        }

        /// <summary>
        /// Resets live aircraft motion, the on-line flag, the current flight line and both
        /// tolerance flags; OwnShipExtrapolatedPosition, FinshedFlightLine, FlightPlan and every
        /// SettingsDataEvent keep their values.
        /// </summary>
        public void SetAllToDefault()
        {
            OwnShipPosition.SetToDefault();
            OwnShipSpeed.SetToDefault();
            OwnShipHeading.SetToDefault();
            OwnShipElevation.SetToDefault();
            OwnShipOnFlightLine.SetToDefault();
            IsOwnShipTurning.SetToDefault();
            OwnShipTurnRate.SetToDefault();
            OwnShipRollAngle.SetToDefault();
            OwnShipVerticalSpeed.SetToDefault();
            CurrentFlightLine.SetToDefault();
            AltitudeWithinTolerance.SetToDefault();
            SpeedWithinTolerance.SetToDefault();
        }

        public delegate void NewFlightPlanDelegate(FlightPlan plan);

        /// <summary>
        /// A public field, not an event: it starts as a no-op lambda so invoking it does not fail
        /// when nothing else has subscribed, and assigning it with = instead of += would remove the
        /// OnFlightPlanLoaded handler added by the constructor.
        /// </summary>
        public NewFlightPlanDelegate NewFlightPlan = plan => { };

        /// <summary>
        /// FlightPlan has a private setter, so outside code changes it only by invoking
        /// NewFlightPlan or calling this method directly.
        /// </summary>
        public void OnFlightPlanLoaded(FlightPlan plan)
        {
            FlightPlan = plan;
        }
        #endregion
        public TriggerEvent RequestAircraftUpdate { get; }
        public DataEvent<Position> OwnShipPosition { get; set; }
        public DataEvent<double> OwnShipSpeed { get; set; }
        public DataEvent<double> OwnShipHeading { get; set; }
        public DataEvent<double> OwnShipElevation { get; set; }

        /// <summary>
        /// The aircraft is on a flight line, active or otherwise
        /// </summary>
        public DataEvent<bool> OwnShipOnFlightLine { get; set; }
        public DataEvent<bool> IsOwnShipTurning { get; set; }
        public DataEvent<double> OwnShipTurnRate { get; set; }
        public DataEvent<double> OwnShipRollAngle { get; set; }
        public DataEvent<double> OwnShipVerticalSpeed { get; set; }

        /// <summary>
        /// The aircraft position extrapolated to the current time, in
        /// order to compensate for delays due to integration and downlink
        /// </summary>
        public DataEvent<PositionWithTimeStamp> OwnShipExtrapolatedPosition { get; set; }
        public DataEvent<bool> IsProjectLoaded { get; set; }
        public DataEvent<string> MissionIsFinished { get; set; }
        public DataEvent<string> ProjectName { get; set; }
        public DataEvent<FlightLine> CurrentFlightLine { get; set; }
        /// <summary>
        /// Not created in the constructor, so it stays null until something assigns it; the same
        /// holds for GpsDeviceType.
        /// </summary>
        public DataEvent<int> CurrentCapturePointNumber { get; set; }
        public DataEvent<FlightLine> FinshedFlightLine { get; set; }
        public DataEvent<FlightLineId> FlightLineSelected { get; set; }
        public TriggerEvent FlightLineOrderChanged { get; set; }
        public TriggerEvent FlightLineReversed { get; set; }
        public SettingsDataEvent<bool> AutoProgressFlightLine { get; set; }
        public DataEvent<int> ApproachedCaptureOnLine { get; set; }
        public SettingsDataEvent<int> NextFlightLineDelay { get; set; }
        public SettingsDataEvent<int> SubPlanIgnoreCaptureHoles { get; set; }
        public FlightPlan FlightPlan { get; private set; }
        public SettingsDataEvent<bool> RequireDtmAndRoi { get; set; }
        public DataEvent<bool> IsLargeFlightPlan { get; set; }
        public SettingsDataEvent<uint> LargeFlightPlanThreshold { get; set; }
        public TriggerEvent UserRequestTrigger { get; set; }
        public SettingsDataEvent<bool> LinkCameras { get; set; }
        public DataEvent<bool> EnableCapturing { get; set; }
        public SettingsDataEvent<bool> EnableHwCaptureControl { get; set; }

        public DataEvent<double> MaxAltitudeTolerance { get; set; }
        public DataEvent<double> MinAltitudeTolerance { get; set; }
        public DataEvent<double> MaxSpeedForCapture { get; set; }

        public SettingsDataEvent<double> CaptureDistanceTolerance { get; set; }
        public SettingsDataEvent<bool> UserChangedCaptureDistanceTolerance { get; set; }



        /// <summary>
        /// this event indicates whether our current altitude (are we on line) is within a previously given maximum allowed tolerance
        /// and that we are on line (but not necessarily on the upcoming capture point line).
        /// </summary>
        public DataEvent<bool> AltitudeWithinTolerance { get; set; }

        /// <summary>
        /// this event indicates whether our current speed is within a previously given maximum allowed tolerance
        /// </summary>
        public DataEvent<bool> SpeedWithinTolerance { get; set; }
        public SettingsDataEvent<bool> CaptureOutsideAltitudeTolerance { get; set; }

        public DataEvent<GpsDevice> GpsDeviceType { get; set; }

        public DataEvent<bool> EnableImageChecker { get; set; }
        public DataEvent<double> AirPressureHPa { get; set; }

        public SettingsDataEvent<int> ExtraPoints { get; set; } 
        /// <summary>
        /// Private getter and public setter: only this class reads it, inside the constructor, so
        /// it has to be set before any instance is created.
        /// </summary>
        public static P1Infrastructure.DataEventStorage.DataEventStorage AccessLevelStorage { private get; set; }
    }
}
