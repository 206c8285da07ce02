/*
 * Shared enumerations for flight-plan and camera status, display, GPS, gimbal, mount, simulator
 * and rendering settings, plus a small record describing a saved image.
 */
using System;
#region Enum Types
namespace iXFlight.EventGroups
{
    /// <summary>
    /// Both enums are numbered from 1, so the default value 0 matches no named member. The values
    /// rise from Bad to Good.
    /// </summary>
    public enum FlightPlanState { Bad = 1, Warning = 2, Good = 3 }
    public enum CameraSystemStatus { Bad = 1, Warning = 2, Good = 3 }

    public enum DisplayMode { Pilot, Project, None }
    public enum MapsBackground { GeoTiff, ProjectArea }
    public enum ZoomedView { SingleLine, MultiLines }
    public enum LineExtensionBy { SpeedAndTime, Distance }
    public enum LinesTimeStyle { UTC, WeeksSeconds }
    public enum ProjectCameraMode { PlanUp, LineUp, NorthUp }
    public enum TrackingCameraMode { TrackUp, NorthUp }

    public enum IoHardwareState { NotAvailable, Local, Remote, NotEnabled }
    /// <summary>
    /// Members take implicit values from 0 (None) upward, so inserting a member shifts the numbers
    /// of every member after it.
    /// </summary>
    public enum GpsDevice { None, Simulator, AutoPilot, EventPlayback, 
                            GenericNmea, ApplanixNmea, ApplanixGsof, ApplanixLogging, ApplanixPosav, ApplanixPosavControl,
                            VectorNavNmea}
    public enum GpsPortType { None, FromGpsLogFile, Serial, Ethernet }
    public enum GpsState { NotConnected, Connected, Good }
    public enum GpsLoggingState { Disabled, Logging, Timeout }
    public enum GpsMountDataState { Disabled, Good, Timeout }

    public enum GimbalInterfaceStatus { GimbalOff, GimbalOn, GimbalDataGap }

    public enum GimbalYDCStatus { YDCInvalid, YDCValid }

    public enum GimbalStabilization { GimbalFreeze, GimbalUnfreeze, Unknown }
 


    public enum MepStatus { Unknown, Succeeded, Timeout, Canceled }

    public enum MepReason { Unknown, RegularCapture, BlackCalibration, ManualCapture }

    public enum SimulatorAltitudeBehaviors { VerticalSpeed, ConstantMargin }
    public enum SimulatorTurnBehaviors { Dynamic, Constant }

    public enum GimbalType
    {
        /// <summary>
        /// Explicit values from 101 to 104, so casts to and from int use these numbers rather than
        /// 0 to 3.
        /// </summary>
        GIM01 = 101,
        PVSU = 102,
        GSM3000 = 103,
        GSM4000 = 104,
    }

    public enum CrossesUnits
    {
        Seconds = 0,
        Meters = 1,
        Foot = 2,
        Km = 3,
    }

    public enum RenderType
    {
        DirectX = 0,
        OpenGL = 1
    }
    #region Replan refactor
    /// <summary>
    /// Public fields and no constructor, so a default instance has null UniqueId and Path and
    /// IsSaved false.
    /// </summary>
    public struct SavedImageData { public string UniqueId; public string Path; public bool IsSaved; }

    public enum MountDeviceEnum { None, Simulator, Somag_iXFlightPro_Controlled, Somag_GNSS_Controlled }

    public enum MountPortType { None, FromMountLogFile, Serial }

    public enum MountState { Disabled, NotConnected, Error, NotReady, GoodInManMode, GoodInStabMode, WarningInManMode, WarningInStabMode }
    public enum MountMode { Manual, Stabilized }
    public enum MountHeadingDirection { Planned_Heading, Average_Groundtrack }
    #endregion
    #endregion
}
