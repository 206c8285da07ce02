/*
 * Holds the inputs and controls for the GPS simulator: the starting position, speed and attitude
 * values, the update interval, run, pause and playback flags, the turn and altitude behaviour
 * settings, and a trigger for the end of a log file. Most entries are plain DataEvents with a
 * fixed starting value. The two behaviour choices are SettingsDataEvents at the Advanced level
 * that use the static AccessLevelStorage. The simulator starts inactive and unpaused, with Update
 * and Status set true.
 */
using System;

using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using iXFlight.UiSettings;

namespace iXFlight.EventGroups
{
    class GpsSimulatorEventGroup
    {
        public DataEvent<Double> Longitude
        {
            get;
            set;
        }
        public DataEvent<Double> Latitude
        {
            get;
            set;
        }
        public DataEvent<Double> Altitude
        {
            get;
            set;
        }
        public DataEvent<Double> HorizontalSpeed
        {
            get;
            set;
        }
        public DataEvent<Double> VerticalSpeed
        {
            get;
            set;
        }
        public DataEvent<Double> GroundTrack
        {
            get;
            set;
        }
        public DataEvent<Double> Heading
        {
            get;
            set;
        }
        public DataEvent<Double> Roll
        {
            get;
            set;
        }
        public DataEvent<Double> Pitch
        {
            get;
            set;
        }
        public DataEvent<Int32> TimeInterval
        {
            get;
            set;
        }
        public DataEvent<Boolean> Update
        {
            get;
            set;
        }
        public DataEvent<Boolean> Active
        {
            get;
            set;
        }
        public DataEvent<Boolean> Pause
        {
            get;
            set;
        }

        public DataEvent<Boolean> Status
        {
            get;
            set;
        }

        public DataEvent<Boolean> IsProjectLoaded
        {
            get;
            set;
        }

        public DataEvent<Double> TurnRate
        {
            get;
            set;
        }

        public SettingsDataEvent<SimulatorTurnBehaviors> SimulatorTurnBehavior
        {
            get;
            set;
        }

        public SettingsDataEvent<SimulatorAltitudeBehaviors> SimulatorAltitudeBehavior
        {
            get;
            set;
        }
        public TriggerEvent SimulatorLogFileFinished
        {
            get;
            set;
        }

        public DataEvent<Boolean> PlaybackActive
        {
            get;
            set;
        }
        public DataEvent<GpsDevice> GpsDevice
        {
            get;
            set;
        }

        public DataEvent<int> SimulatorDistanceBetweenInflightPoints
        {
            get;
            set;
        }

        public DataEvent<int> SimulatorSpeedKnots
        {
            get;
            set;
        }

        public DataEvent<int> SimulatorStartPointIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Read only inside the constructor by the two behaviour settings, so it must be assigned
        /// before an instance is created for those settings to receive it.
        /// </summary>
        public static DataEventStorage AccessLevelStorage
        {
            private get;
            set;
        }

        public GpsSimulatorEventGroup()
        {
            // The simulator starts from these fixed coordinates at altitude 1000.0. Horizontal
            // speed starts at 90.0, and vertical speed, track, heading, roll and pitch all start
            // at zero.
            Longitude = new DataEvent<Double>("GpsSimulatorLongitude", 32.164214);
            Latitude = new DataEvent<Double>("GpsSimulatorLatitude", 34.929928);
            Altitude = new DataEvent<Double>("GpsSimulatorAltitude", 1000.0);
            HorizontalSpeed = new DataEvent<Double>("GpsSimulatorHorizontalSpeed", 90.0);
            VerticalSpeed = new DataEvent<Double>("GpsSimulatorVerticalSpeed", 0.0);
            GroundTrack = new DataEvent<Double>("GpsSimulatorGroundTrack", 0.0);
            Heading = new DataEvent<Double>("GpsSimulatorHeading", 0.0);
            Roll = new DataEvent<Double>("GpsSimulatorRoll", 0.0);
            Pitch = new DataEvent<Double>("GpsSimulatorPitch", 0.0);
            // The interval starts at 50, and there is no range given here. Any Int32, including
            // zero or a negative value, can be written to it.
            TimeInterval = new DataEvent<Int32>("GpsSimulatorTimeInterval", 50);
            Update = new DataEvent<Boolean>("GpsSimulatorUpdate", true);
            Active = new DataEvent<Boolean>("GpsSimulatorActive", false);
            Pause = new DataEvent<Boolean>("GpsSimulatorPause", false);
            Status = new DataEvent<Boolean>("GpsSimulatorStatus", true);
           // The turn rate's string has no "GpsSimulator" prefix, unlike most strings in this
           // group. Code that looks it up by string must use "TurnRate".
           TurnRate = new DataEvent<Double>("TurnRate", 0.0);
            SimulatorTurnBehavior = new SettingsDataEvent<SimulatorTurnBehaviors>("SimulatorTurnBehavior", SimulatorTurnBehaviors.Constant, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            // The property is named for altitude, but the string passed is
            // "SimulatorHeightBehavior". Anything that refers to this setting by string needs the
            // latter. It defaults to VerticalSpeed.
            SimulatorAltitudeBehavior = new SettingsDataEvent<SimulatorAltitudeBehaviors>("SimulatorHeightBehavior", SimulatorAltitudeBehaviors.VerticalSpeed, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            // A TriggerEvent takes only a string and carries no value. Its string is
            // "GpsSimulatorLogFileFinished", not the property name.
            SimulatorLogFileFinished = new TriggerEvent("GpsSimulatorLogFileFinished");
            PlaybackActive = new DataEvent<Boolean>("GpsSimulatorPlayback", false);

            // The three in-flight path values start at 30, 100 and 2 with no bounds, so the start
            // index is not checked here against any list of points.
            SimulatorDistanceBetweenInflightPoints = new DataEvent<int>("SimulatorDistanceBetweenInflightPoints", 30);
            SimulatorSpeedKnots = new DataEvent<int>("SimulatorSpeedKnots", 100);
            SimulatorStartPointIndex = new DataEvent<int>("SimulatorStartPointIndex", 2);
        }
    }
}
