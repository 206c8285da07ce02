/*
 * Defines the value types that describe a camera mount: text status fields, identification and
 * firmware numbers, current and event-time roll, pitch and yaw, and roll, pitch and yaw limits.
 * MountDataEventGroup wraps each of these in a DataEvent alongside a MountState. The structs are
 * plain holders with auto-properties. Because they are value types, assigning one copies it. Each
 * event starts from a default-constructed struct: null strings and zero numbers.
 */
using System;

using P1Infrastructure.DataEvents;

namespace iXFlight.EventGroups
{
    /// <summary>
    /// Every status part is kept as a String, not an enum. A freshly constructed value has all six
    /// strings null and a TimeStampTicks of 0.
    /// </summary>
    struct MountStatusStr
    {
        public String State
        {
            get;
            set;
        }
        public String SourceOfControl
        {
            get;
            set;
        }
        public String MajorStatus
        {
            get;
            set;
        }
        public String MotionStatus
        {
            get;
            set;
        }
        public String BuiltInTest
        {
            get;
            set;
        }
        public String Error
        {
            get;
            set;
        }
        public Int64 TimeStampTicks
        {
            get;
            set;
        }
    };

    struct AboutMount
    {
        public String Type
        {
            get;
            set;
        }
        public String SerialNumber
        {
            get;
            set;
        }
        public String GeneralIdentifier
        {
            get;
            set;
        }
        public Int32 ProtocolVersion
        {
            get;
            set;
        }
        public Int32 FirmwareGeneralNumber
        {
            get;
            set;
        }
        public Int32 FirmwareReleaseNumber
        {
            get;
            set;
        }
        public String ServiceRequest
        {
            get;
            set;
        }
    };

    /// <summary>
    /// Angles use Single precision. The Int64 tick stamp travels with them, so one struct carries
    /// both a reading and its time.
    /// </summary>
    struct MountAngles
    {
        public Single Roll
        {
            get;
            set;
        }
        public Single Pitch
        {
            get;
            set;
        }
        public Single Yaw
        {
            get;
            set;
        }
        public Int64 TimeStampTicks
        {
            get;
            set;
        }
    };

    /// <summary>
    /// This struct has the same members as MountAngles but is a separate type. A MountAngles value
    /// cannot be assigned to it, or the reverse, without copying each field.
    /// </summary>
    struct MountEventAngles
    {
        public Single Roll
        {
            get;
            set;
        }
        public Single Pitch
        {
            get;
            set;
        }
        public Single Yaw
        {
            get;
            set;
        }
        public Int64 TimeStampTicks
        {
            get;
            set;
        }
    };

    /// <summary>
    /// All six bounds start at 0 in a default instance. Until real limits are written, every
    /// minimum equals every maximum.
    /// </summary>
    struct MountAngleLimits
    {
        public Single RollMax
        {
            get;
            set;
        }
        public Single RollMin
        {
            get;
            set;
        }
        public Single PitchMax
        {
            get;
            set;
        }
        public Single PitchMin
        {
            get;
            set;
        }
        public Single YawMax
        {
            get;
            set;
        }
        public Single YawMin
        {
            get;
            set;
        }
    };

    class MountDataEventGroup
    {
        public DataEvent<MountState> GeneralStatus
        {
            get;
            set;
        }
        public DataEvent<MountStatusStr> Status
        {
            get;
            set;
        }
        public DataEvent<AboutMount> About
        {
            get;
            set;
        }
        public DataEvent<MountAngles> Angles
        {
            get;
            set;
        }
        public DataEvent<MountEventAngles> EventAngles
        {
            get;
            set;
        }
        public DataEvent<MountAngleLimits> AngleLimits
        {
            get;
            set;
        }
        public DataEvent<Boolean> IsInCaptureSequence
        {
            get;
            set;
        }

        public MountDataEventGroup()
        {
            // The mount starts as Disabled, and each struct event starts from a parameterless
            // struct value, so readers never get a null payload, only null strings inside it.
            GeneralStatus   = new DataEvent<MountState>("MountGeneralStatus", MountState.Disabled);
            Status          = new DataEvent<MountStatusStr>("MountStatus", new MountStatusStr());
            About           = new DataEvent<AboutMount>("AboutMount", new AboutMount());
            Angles          = new DataEvent<MountAngles>("MountAngles", new MountAngles());
            EventAngles     = new DataEvent<MountEventAngles>("MountEventAngles", new MountEventAngles());
            AngleLimits     = new DataEvent<MountAngleLimits>("MountAngleLimits", new MountAngleLimits());
        }
    }
}
