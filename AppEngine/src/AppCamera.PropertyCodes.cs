/*
 * Numeric codes for the camera's property routing, nested privately inside PropertyRouterFactory
 * so that only that factory's code can use them. There are two parallel families, Ixm and Ixu, and
 * each gives its own numbers to named properties and settings. The same number can mean different
 * things in each family, so a code is only meaningful together with the enum it belongs to.
 * ExposureProgram holds exposure mode values, NetSettingsStatusAction holds network settings
 * states with display text, and CamProps holds the property identifiers. None of these types has
 * state or behaviour.
 */
using AppEngine.Contract;
using EngineUtils;
using System.ComponentModel;

namespace AppEngine
{
    internal partial class AppCamera : Disposable, IAppCamera
    {
        private static partial class PropertyRouterFactory
        {
            /// <summary>
            /// Exposure mode values, separate from the property codes in CamProps; Ixm and Ixu
            /// encode the same two modes with different numbers.
            /// </summary>
            private static class ExposureProgram
            {
                /// <summary>
                /// Manual is 0 and Auto is 4 in this family; these enums are backed by long, unlike
                /// the int used by CamProps.
                /// </summary>
                public enum Ixm : long { Manual = 0, Auto = 4 }
                /// <summary>
                /// Manual is 2 and Auto is 6 in this family. Casting an unlisted number such as 4
                /// to Ixu still succeeds, but the result equals neither Manual nor Auto.
                /// </summary>
                public enum Ixu : long { Manual = 2, Auto = 6 }
            }

            /// <summary>
            /// States of a network settings change, with readable text attached to each member.
            /// </summary>
            private static class NetSettingsStatusAction
            {
                /// <summary>
                /// Values run without gaps from 0 to 9, so each integer in that range maps to
                /// exactly one member. The Description attribute from System.ComponentModel carries
                /// the text, which differs from the member name for several states.
                /// </summary>
                public enum Imx : long
                {
                    [Description("Disabled")]
                    Disabled = 0,
                    [Description("Unknown")]
                    Unknown = 1,
                    [Description("Processing")]
                    Processing = 2,
                    [Description("Applied")]
                    Applied = 3,
                    /// <summary>
                    /// The text reads Applied On Restart here, while ForOnRestart (9) reads Apply
                    /// On Restart; the two differ only in verb form.
                    /// </summary>
                    [Description("Applied On Restart")]
                    OnRestart = 4,
                    [Description("Changed")]
                    Changed = 5,
                    /// <summary>
                    /// The member is named Failed but its text is Configuration Error, so code
                    /// names and displayed text have to be changed separately.
                    /// </summary>
                    [Description("Configuration Error")]
                    Failed = 6,
                    [Description("Revert")]
                    Revert = 7,
                    /// <summary>
                    /// This value and the next carry imperative texts, unlike the state
                    /// descriptions above them.
                    /// </summary>
                    [Description("Apply Now")]
                    ActivateNow = 8,
                    [Description("Apply On Restart")]
                    ForOnRestart = 9
                }
            }

            /// <summary>
            /// Property identifiers split into two enums whose numbers overlap, so one int can name
            /// one property in Ixm and another in Ixu.
            /// </summary>
            private static class CamProps
            {
                /// <summary>
                /// Values are listed in ascending order and each one is distinct, so a raw code
                /// maps back to at most one name; for example, 1257 is StatusAction.
                /// </summary>
                public enum Ixm : int
                {
                    Manufacturer = 1,
                    Model = 2,
                    Serial = 3,
                    Firmware = 4,
                    HardwareConfig = 6,
                    ModelId = 10,
                    SystemSerialNumber = 12,
                    UnitNumber = 13,
                    UnitName = 14,
                    Profile = 18,
                    ReleaseNote = 19,
                    /// <summary>
                    /// Codes 101 to 106 cover file output. Here 102 is FileFormat and 103 is
                    /// Compression, whereas Ixu uses 103 for FileFormat and 102 for FileExtension,
                    /// so the name FileFormat resolves to different numbers in the two enums.
                    /// </summary>
                    TypicalFileSize = 101,
                    FileFormat = 102,
                    Compression = 103,
                    ImageOrientation = 104,
                    StorageCapacity = 106,
                    ISO = 120,
                    WhiteBalance = 122,
                    WhiteBalanceSetCustom = 123,
                    WhiteBalanceCustom1 = 124,
                    WhiteBalanceCustom2 = 125,
                    WhiteBalanceCustom3 = 126,
                    BlackRefCreate = 127,
                    BlackRef = 128,
                    /// <summary>
                    /// Antiflickering is 141 here, but Ixu gives it 100005.
                    /// </summary>
                    Antiflickering = 141,
                    HDMIMode = 142,
                    CaptureCount = 200,
                    BackBatteryCapacity = 201,
                    SensorTemperature = 203,
                    BackBatteryState = 204,
                    CameraBatteryCapacity = 205,
                    CameraBatteryState = 206,
                    SystemBatteryCapacity = 207,
                    SystemBatteryState = 208,
                    SystemTime = 220,
                    StorageMode = 230,
                    Copyright = 232,
                    CurrentTime = 234,
                    SetTime = 235,
                    GPS = 250,
                    GPSReceiver = 251,
                    GPSBaudRate = 252,
                    DeviceType = 253,
                    DjiPsdkBaudRate = 255,
                    MavLinkBaudRate = 256,
                    SerialLink = 260,
                    DJIPositioningMode = 261,
                    ServiceCommand = 500,
                    /// <summary>
                    /// Codes from 1000 upward cover exposure and focus; ExposureProgram at 1000
                    /// shares its number with Ixu.ExposureMode.
                    /// </summary>
                    ExposureProgram = 1000,
                    EVSteps = 1001,
                    ShutterSpeed = 1002,
                    Aperture = 1003,
                    ExposureComp = 1004,
                    Meteringmode = 1006,
                    ShutterMode = 1008,
                    Drive = 1009,
                    AFMode = 1010,
                    AFDrive = 1011,
                    ShutterSpeed_us = 1012,
                    MirrorUp = 1020,
                    ExpError = 1021,
                    FocusAdjust_Discrete = 1022,
                    FocusAdjust_Continuous = 1023,
                    LeafShutterCount = 1025,
                    ApertureCount = 1026,
                    ShutterModeActual = 1028,
                    RemoteFocus = 1029,
                    FocusMarker = 1030,
                    FocusDriveEncoderTarget = 1032,
                    FocusDriveDistanceTarget = 1033,
                    FocusDriveEncoderCurrentValue = 1034,
                    FocusDriveDistanceCurrent = 1035,
                    AEPriority = 1040,
                    ISOMin = 1051,
                    ISOMax = 1052,
                    ShutterSpeedMin = 1053,
                    ShutterSpeedMax = 1054,
                    ApertureMin = 1055,
                    ApertureMax = 1056,
                    LeafShutterCountLimit = 1061,
                    LeafShutterTemperature = 1062,
                    LensModel = 1151,
                    LensFirmware = 1152,
                    ShutterSerialNo = 1155,
                    FocalLength = 1160,
                    LensSerial = 1161,
                    LensCenterOffsetX = 1165,
                    LensCenterOffsetY = 1166,
                    UnsavedImages = 1200,
                    ReadyForCapture = 1201,
                    LiveViewActive = 1205,
                    Message = 1206,
                    Acknowledge = 1207,
                    PreviewSize = 1208,
                    PowerXQD = 1210,
                    PowerUSB = 1211,
                    Power10G = 1212,
                    PoweriXLink = 1213,
                    HDMILiveView = 1220,
                    HDMIOverlay = 1221,
                    LowPowerMode = 1240,
                    HDMIPreview = 1241,
                    FormatXQD = 1242,
                    OverlayLayout = 1244,
                    Transparency = 1245,
                    HDMIPreviewTime = 1246,
                    HDMIPreviewOrientation = 1247,
                    HDMILiveViewZoom = 1248,
                    StaticSetup = 1251,
                    IPAddress = 1252,
                    Netmask = 1253,
                    Gateway = 1254,
                    DHCPEnabled = 1255,
                    DHCPAddress = 1256,
                    StatusAction = 1257,
                    DHCPMode = 1258,
                    BonjourIsRunning = 1260,
                    BonjourEnable = 1261,
                    BonjourEnabledAtPowerOn = 1262,
                    HostName = 1263,
                    CustomWB = 1290,
                    ActionRestore = 1291,
                    ToFromCard = 1292,
                    NetworkSetup = 1293,
                    LocalStorage = 1301,
                    HostStorage = 1302,
                    XQD = 1303,
                    SD = 1304,
                    SDStorage = 1305,
                    ZoomPanX = 1310,
                    ZoomPanY = 1311,
                    FocusPeaking = 1312,
                    FocusPeakingThreshold = 1313,
                    PTPIsRunning = 1320,
                    PTPEnable = 1321,
                    PTPEnabledAtPowerOn = 1322,
                    PTPStatus = 1323,
                    LastadjustmentfromPTPmaster_ns = 1324,
                    IPAuthentication = 1330,
                    SetIPAuthCode = 1331,
                    USBmassstoragesetup = 1340,
                    /// <summary>
                    /// DiagnosticsToStorageConfig, at 1401, is the highest code in this enum.
                    /// </summary>
                    DiagnosticsToStorageConfig = 1401
                }

                /// <summary>
                /// Declared out of numeric order, so a member's position says nothing about its
                /// value, though each value is still distinct. A number shared with Ixm does not
                /// always share its name: for example, 128 is BlackRef in Ixm but
                /// DigitalBack_BlackControl here.
                /// </summary>
                public enum Ixu : int
                {
                    ExposureMode = 1000,
                    ExposureCompensation = 1004,
                    ShutterSpeed = 1002,
                    Aperture = 1003,
                    /// <summary>
                    /// LongExposureMode takes 129, a code Ixm does not list; the same holds for 121
                    /// and for 130 to 132 below.
                    /// </summary>
                    LongExposureMode = 129,
                    ISO = 120,
                    SensorPlus = 121,
                    WhiteBalance = 122,
                    WhiteBalanceSetCustom = 123,
                    WhiteBalanceCustom1 = 124,
                    WhiteBalanceCustom2 = 125,
                    WhiteBalanceCustom3 = 126,
                    FileFormat = 103,
                    FileExtension = 102,
                    EVSteps = 1001,
                    GPSBaudRate = 252,
                    GPSReceiver = 251,
                    GPS = 250,
                    /// <summary>
                    /// ShutterInMX reuses 1008, which Ixm names ShutterMode.
                    /// </summary>
                    ShutterInMX = 1008,
                    FMCMode = 130,
                    GroundSpeedknots = 131,
                    GSDcm = 132,
                    AEPriority = 1040,
                    ISOMax = 1052,
                    ISOMin = 1051,
                    ApertureMax = 1056,
                    ApertureMin = 1055,
                    ShutterSpeedMax = 1054,
                    ShutterSpeedMin = 1053,
                    /// <summary>
                    /// The Back_FocusAdjust codes 1022 and 1023 match Ixm's FocusAdjust_Discrete
                    /// and FocusAdjust_Continuous, while the Back_ codes 1100 to 1105 below do not
                    /// appear in Ixm.
                    /// </summary>
                    Back_FocusAdjustDiscrete = 1022,
                    Back_FocusAdjustContinuous = 1023,
                    Back_Manufacturer = 1100,
                    Back_Model = 1101,
                    Back_Serial = 1103,
                    Back_Firmware = 1102,
                    Back_ModelId = 1105,
                    Back_ShutterCountFP = 1024,
                    Back_MirrorCount = 1027,
                    DigitalBack_StorageMode = 230,
                    DigitalBack_CameraMode = 229,
                    DigitalBack_ShutterLatency = 231,
                    DigitalBack_ImageOrientation = 104,
                    DigitalBack_AutoPreviewMode = 227,
                    DigitalBack_BlackControl = 128,
                    /// <summary>
                    /// The DigitalBack_ codes 1 to 12 use the same numbers as Ixm's identity codes,
                    /// with matching names; for example, 1 is the manufacturer and 10 the model id
                    /// in both. Ixu adds 5, 8, 9 and 11, which Ixm lacks.
                    /// </summary>
                    DigitalBack_Manufacturer = 1,
                    DigitalBack_Model = 2,
                    DigitalBack_Mount = 8,
                    DigitalBack_Serial = 3,
                    DigitalBack_Firmware = 4,
                    DigitalBack_ManufacturerId = 9,
                    DigitalBack_ModelId = 10,
                    DigitalBack_MountId = 11,
                    SystemSerialNumber = 12,
                    DigitalBack_Copyright = 232,
                    DigitalBack_HardwareConfig = 6,
                    DigitalBack_HardwareRev = 5,
                    DigitalBack_CaptureCount = 200,
                    DigitalBack_SensorType = 20,
                    DigitalBack_SensorBaseISO = 21,
                    DigitalBack_SensorArea = 24,
                    DigitalBack_SensorActiveRect = 25,
                    DigitalBack_SensorOrientation = 26,
                    DigitalBack_SensorTemperature = 203,
                    DigitalBack_CalibrationTimestamp = 23,
                    DigitalBack_SensorSourceArea = 27,
                    DigitalBack_SensorSourceActiveRect = 28,
                    DigitalBack_TypicalFileSize = 101,
                    DigitalBack_MaximumFileSize = 100,
                    DigitalBackDisplay_Brightness = 223,
                    DigitalBackDisplay_DisplayOffTime = 224,
                    DigitalBackPowerManagement_AutoPowerDown = 225,
                    /// <summary>
                    /// Lens_ codes reuse Ixm's lens numbers 1151, 1152, 1155, 1160 and 1161, and
                    /// add 1156, 1157, 1060, 1171 and 1172, which Ixm does not list.
                    /// </summary>
                    Lens_Serial = 1161,
                    Lens_ShutterSerial = 1155,
                    Lens_ProductionDate = 1156,
                    Lens_ProductionNote = 1157,
                    Lens_Model = 1151,
                    Lens_Firmware = 1152,
                    Lens_FocalLength = 1160,
                    Lens_ShutterCountLeaf = 1025,
                    Lens_ApertureCount = 1026,
                    Lens_ShutterCountWarningLeaf = 1060,
                    Lens_ShutterCountLimitLeaf = 1061,
                    LensAccessory_Model = 1171,
                    LensAccessory_Firmware = 1172,
                    /// <summary>
                    /// From here the values start at 100001 and run consecutively to 100007, far
                    /// above the largest other code in this enum (1172) and above Ixm's highest
                    /// (1401), so none of them collides with a number used elsewhere.
                    /// </summary>
                    Lens = 100001,
                    CaptureEnabled = 100002,
                    CanEnterLiveView = 100003,
                    DigitalBackPowerManagement_USBPowerMgmt = 100004,
                    /// <summary>
                    /// Antiflickering falls in this high range although Ixm lists it at 141, so the
                    /// same property name maps to unrelated numbers depending on the family.
                    /// </summary>
                    Antiflickering = 100005,
                    DigitalBack_CheckDisk = 100006,
                    DigitalBack_PreviewInLiveView = 100007,
                }
            }
        }
    }
}
