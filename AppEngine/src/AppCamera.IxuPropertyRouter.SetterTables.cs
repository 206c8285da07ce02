/*
 * Builds, per property value type, a lookup from camera property id to an action that stores a
 * camera property object into the matching AppCamera member, and registers each lookup with the
 * router. Each table is first written keyed by IxuPropertyId, then re-keyed by FullPropertyId and
 * wrapped in a PropertySetters<T>, which is assigned to its SettersXxx slot and then passed to
 * RegisterAndPerformInitializerForAppProperties. Types with no Ixu properties still get an empty
 * PropertySetters<T> and go through the same registration call, so every slot is filled in the
 * same order. Only the double table is built from two dictionaries, one of ICameraProperty<double>
 * entries and one of ISelectableCameraProperty<double> entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CaptureEngine;
using CaptureEngine.Contract;
using EngineUtils;
using GARTARO.CameraSdk;
using ValueColorFloat = GARTARO.CameraSdk.ValueColorFloat;
using ValueArea = GARTARO.CameraSdk.ValueArea;
using ValueAreaFloat = GARTARO.CameraSdk.ValueAreaFloat;
using ValueRange = GARTARO.CameraSdk.ValueRange;
using ValueRangeFloat = GARTARO.CameraSdk.ValueRangeFloat;
using ValuePoint = GARTARO.CameraSdk.ValuePoint;
using ValueRect = GARTARO.CameraSdk.ValueRect;
using AppEngine.Contract;

namespace AppEngine
{
    internal partial class AppCamera : Disposable, IAppCamera
    {
        private static partial class PropertyRouterFactory
        {
            private sealed partial class IxuPropertyRouter : PropertyRouter
            {
                /// <summary>
                /// The AppCamera arrives as a WeakReference and goes straight to the base
                /// constructor. Each lambda built here takes the AppCamera as a parameter instead
                /// of capturing it.
                /// </summary>
                public IxuPropertyRouter(WeakReference<AppCamera> appCamera) : base(appCamera)
                {
                    // Keys are written either as a bare CamProps.Ixu member or as an IxuPropertyId
                    // built with a text label; both forms are IxuPropertyId keys. A repeated key
                    // makes the collection initializer throw ArgumentException while the router is
                    // being constructed.
                    Dictionary<IxuPropertyId, Action<AppCamera, ISelectableCameraProperty<bool>>> boolSetters =
                        new Dictionary<IxuPropertyId, Action<AppCamera, ISelectableCameraProperty<bool>>>
                        {
                            {
                                new IxuPropertyId(CamProps.Ixu.CaptureEnabled, "CaptureEnabled"),
                                (c, p) => c.CaptureEnabled = p
                            },
                            { new IxuPropertyId(CamProps.Ixu.CanEnterLiveView, "CanEnterLiveView"), (c, p) => c.CanEnterLiveView = p },
                            { CamProps.Ixu.GPS, (c, p) => c.GPS = p },
                            { new IxuPropertyId(CamProps.Ixu.DigitalBack_CheckDisk, "Check Disk"), (c, p) => c.CheckDisk = p},
                            { new IxuPropertyId(CamProps.Ixu.DigitalBackPowerManagement_USBPowerMgmt, "USB Power Mgm"), (c, p) => c.USBPowerMgmt = p },
                        };
                    // ToDictionary re-keys by FullPropertyId; if two distinct IxuPropertyId keys
                    // share a FullPropertyId it throws ArgumentException. Each lambda assigns the
                    // property object p itself to the AppCamera member, not a value read from it.
                    SettersBool = new PropertySetters<bool>(boolSetters.ToDictionary(kv => kv.Key.FullPropertyId, kv => kv.Value));
                    // SettersBool is assigned before this call, so the registration receives the
                    // same instance that the SettersBool slot holds.
                    RegisterAndPerformInitializerForAppProperties(SettersBool);

                    // No Ixu int properties exist, so an empty IxuPropertyId dictionary is
                    // re-keyed the same way as the others, giving an empty PropertySetters<int>
                    // built through the constructor rather than through Empty.
                    SettersInt = new PropertySetters<int>(new Dictionary<IxuPropertyId, Action<AppCamera, ICameraProperty<int>>>().ToDictionary(kv => kv.Key.FullPropertyId, kv => kv.Value));
                    RegisterAndPerformInitializerForAppProperties(SettersInt);

                    // These entries take ICameraProperty<uint>, not the selectable interface used
                    // by the bool and long tables, so a property cannot be moved between the two
                    // kinds without changing the AppCamera member's type.
                    Dictionary<IxuPropertyId, Action<AppCamera, ICameraProperty<uint>>> uintReadSetters =
                        new Dictionary<IxuPropertyId, Action<AppCamera, ICameraProperty<uint>>>
                        {
                            { CamProps.Ixu.DigitalBack_CaptureCount, (c, p) => c.CaptureCount = p },
                            { CamProps.Ixu.Lens_ShutterCountLeaf, (c, p) => c.LeafShutterCount = p },
                            { CamProps.Ixu.Lens_ShutterCountWarningLeaf, (c, p) => c.LeafShutterCountWarning = p },
                            { CamProps.Ixu.Lens_ShutterCountLimitLeaf, (c, p) => c.LeafShutterCountLimit = p },
                            { CamProps.Ixu.Lens_ApertureCount, (c, p) => c.ApertureCount = p },
                            { CamProps.Ixu.DigitalBack_ModelId, (c, p) => c.ModelId = p },
                            { CamProps.Ixu.DigitalBack_TypicalFileSize, (c, p) => c.TypicalFileSize = p },
                        };
                    // Example: the entry for CamProps.Ixu.Lens_ShutterCountLeaf is stored under
                    // its FullPropertyId, and invoking it with camera c and property p runs
                    // c.LeafShutterCount = p.
                    SettersUint = new PropertySetters<uint>(uintReadSetters.ToDictionary(kv => kv.Key.FullPropertyId, kv => kv.Value));
                    RegisterAndPerformInitializerForAppProperties(SettersUint);

                    // Several keys map to members with different names: ExposureMode goes to
                    // ExposureProgram, FileFormat to Compression, and
                    // DigitalBack_PreviewInLiveView to HDMIPreview. Search by the AppCamera
                    // member, not the key, when tracing a value.
                    Dictionary<IxuPropertyId, Action<AppCamera, ISelectableCameraProperty<long>>> longSetters =
                        new Dictionary<IxuPropertyId, Action<AppCamera, ISelectableCameraProperty<long>>>
                        {
                            { CamProps.Ixu.ExposureMode, (c, p) => c.ExposureProgram = p },
                            { CamProps.Ixu.LongExposureMode, (c, p) => c.LongExposureMode = p },
                            { CamProps.Ixu.SensorPlus, (c, p) => c.SensorPlus = p },
                            { CamProps.Ixu.WhiteBalance, (c, p) => c.WhiteBalance = p },
                            { CamProps.Ixu.FileFormat, (c, p) => c.Compression = p },
                            { CamProps.Ixu.FileExtension, (c, p) => c.FileExtension = p },
                            { CamProps.Ixu.EVSteps, (c, p) => c.EVSteps = p },
                            { CamProps.Ixu.GPSReceiver, (c, p) => c.GPSReceiver = p },
                            { CamProps.Ixu.GPSBaudRate, (c, p) => c.GPSBaudRate = p },
                            { CamProps.Ixu.FMCMode, (c, p) => c.FMCMode = p },
                            { CamProps.Ixu.AEPriority, (c, p) => c.AEPriority = p },
                            { CamProps.Ixu.DigitalBack_StorageMode, (c, p) => c.StorageMode = p },
                            { CamProps.Ixu.DigitalBack_CameraMode, (c, p) => c.CameraMode = p },
                            { CamProps.Ixu.DigitalBack_ShutterLatency, (c, p) => c.ShutterLatency = p },
                            { CamProps.Ixu.DigitalBack_ImageOrientation, (c, p) => c.ImageOrientation = p },
                            { CamProps.Ixu.DigitalBack_AutoPreviewMode, (c, p) => c.AutoPreviewMode = p },
                            { new IxuPropertyId(CamProps.Ixu.Antiflickering, "Antiflickering"), (c, p) => c.Antiflickering = p},
                            { CamProps.Ixu.DigitalBack_BlackControl, (c, p) => c.BlackControl = p },
                            { CamProps.Ixu.DigitalBackDisplay_Brightness, (c, p) => c.DisplayBrightness = p },
                            { CamProps.Ixu.DigitalBackDisplay_DisplayOffTime, (c, p) => c.DisplayOffTime = p },
                            { CamProps.Ixu.DigitalBackPowerManagement_AutoPowerDown, (c, p) => c.AutoPowerDown = p },
                            { CamProps.Ixu.DigitalBack_PreviewInLiveView, (c, p) => c.HDMIPreview = p },
                        };
                    // All twenty-two long properties end up in one PropertySetters<long>; adding a
                    // key here is enough to route it, as long as AppCamera has a member of type
                    // ISelectableCameraProperty<long> to receive it.
                    SettersLong = new PropertySetters<long>(longSetters.ToDictionary(kv => kv.Key.FullPropertyId, kv => kv.Value));
                    RegisterAndPerformInitializerForAppProperties(SettersLong);

                    // ulong has no Ixu properties and uses the shared Empty instance, yet is still
                    // registered like the populated types.
                    SettersUlong = PropertySetters<ulong>.Empty;
                    RegisterAndPerformInitializerForAppProperties(SettersUlong);

                    // These three double properties use the non-selectable
                    // ICameraProperty<double>, which is why they cannot sit in the doubleSetters
                    // dictionary below.
                    Dictionary<IxuPropertyId, Action<AppCamera, ICameraProperty<double>>> doubleReadSetters =
                        new Dictionary<IxuPropertyId, Action<AppCamera, ICameraProperty<double>>>
                        {
                            { CamProps.Ixu.GroundSpeedknots, (c, p) => c.GroundSpeedknots = p },
                            { CamProps.Ixu.GSDcm, (c, p) => c.GSDcm = p },
                            { CamProps.Ixu.Lens_FocalLength, (c, p) => c.FocalLength = p },
                        };
                    // Re-keyed into its own variable because the PropertySetters<double>
                    // constructor takes it as a separate first argument.
                    Dictionary<PropertyId, Action<AppCamera, ICameraProperty<double>>> readDoubleProps =
                        doubleReadSetters.ToDictionary(kv => kv.Key.FullPropertyId, kv => kv.Value);

                    // The ISO, shutter speed and aperture values and their Min and Max bounds all
                    // use ISelectableCameraProperty<double>, each with its own AppCamera member.
                    Dictionary<IxuPropertyId, Action<AppCamera, ISelectableCameraProperty<double>>> doubleSetters =
                        new Dictionary<IxuPropertyId, Action<AppCamera, ISelectableCameraProperty<double>>>
                        {
                            { CamProps.Ixu.ISO, (c, p) => c.ISO = p },
                            { CamProps.Ixu.ExposureCompensation, (c, p) => c.ExposureComp = p },
                            { CamProps.Ixu.ShutterSpeed, (c, p) => c.ShutterSpeed = p },
                            { CamProps.Ixu.Aperture, (c, p) => c.Aperture = p },
                            { CamProps.Ixu.ISOMin, (c, p) => c.ISOMin = p },
                            { CamProps.Ixu.ISOMax, (c, p) => c.ISOMax = p },
                            { CamProps.Ixu.ShutterSpeedMin, (c, p) => c.ShutterSpeedMin = p },
                            { CamProps.Ixu.ShutterSpeedMax, (c, p) => c.ShutterSpeedMax = p },
                            { CamProps.Ixu.ApertureMin, (c, p) => c.ApertureMin = p },
                            { CamProps.Ixu.ApertureMax, (c, p) => c.ApertureMax = p },
                        };
                    // Two-argument form: the ICameraProperty<double> table comes first, the
                    // ISelectableCameraProperty<double> table second; swapping them would not
                    // compile because the value types differ.
                    SettersDouble = new PropertySetters<double>(readDoubleProps, doubleSetters.ToDictionary(kv => kv.Key.FullPropertyId, kv => kv.Value));
                    // Registered once with the combined instance, so both double tables go through
                    // a single registration call.
                    RegisterAndPerformInitializerForAppProperties(SettersDouble);

                    // Identification strings for the digital back, lens and system are held as
                    // ICameraProperty<string>. Lens_ShutterSerial is stored in the member
                    // ShutterSerialNo.
                    Dictionary<IxuPropertyId, Action<AppCamera, ICameraProperty<string>>> stringSetters =
                        new Dictionary<IxuPropertyId, Action<AppCamera, ICameraProperty<string>>>
                        {
                            { CamProps.Ixu.SystemSerialNumber, (c, p) => c.SystemSerialNumber = p },
                            { CamProps.Ixu.DigitalBack_Manufacturer, (c, p) => c.Manufacturer = p },
                            { CamProps.Ixu.DigitalBack_Model, (c, p) => c.Model = p },
                            { CamProps.Ixu.DigitalBack_Mount, (c, p) => c.Mount = p },
                            { CamProps.Ixu.DigitalBack_Serial, (c, p) => c.Serial = p },
                            { CamProps.Ixu.DigitalBack_Firmware, (c, p) => c.Firmware = p },
                            { CamProps.Ixu.DigitalBack_Copyright, (c, p) => c.Copyright = p },
                            { CamProps.Ixu.Lens_Model, (c, p) => c.LensModel = p },
                            { CamProps.Ixu.Lens_Serial, (c, p) => c.LensSerial = p },
                            { CamProps.Ixu.Lens_Firmware, (c, p) => c.LensFirmware = p },
                            { CamProps.Ixu.Lens_ShutterSerial, (c, p) => c.ShutterSerialNo = p }
                        };
                    // Same re-keying as the other tables; a FullPropertyId clash with another
                    // string entry throws here.
                    SettersString = new PropertySetters<string>(stringSetters.ToDictionary(kv => kv.Key.FullPropertyId, kv => kv.Value));
                    RegisterAndPerformInitializerForAppProperties(SettersString);

                    // Enum has no Ixu properties, so the Empty instance is registered.
                    SettersEnum = PropertySetters<Enum>.Empty;
                    RegisterAndPerformInitializerForAppProperties(SettersEnum);

                    // The custom white balance slots 1 to 3 and the "set custom" property all
                    // carry a ValueColorFloat from the camera SDK. The using alias at the top of
                    // the file chooses the GARTARO type over any same-named contract type.
                    Dictionary<IxuPropertyId, Action<AppCamera, ICameraProperty<ValueColorFloat>>> valueColorFloatSetters =
                        new Dictionary<IxuPropertyId, Action<AppCamera, ICameraProperty<ValueColorFloat>>>
                        {
                            { CamProps.Ixu.WhiteBalanceSetCustom, (c, p) => c.WhiteBalanceSetCustom = p},
                            { CamProps.Ixu.WhiteBalanceCustom1, (c, p) => c.WhiteBalanceCustom1 = p },
                            { CamProps.Ixu.WhiteBalanceCustom2, (c, p) => c.WhiteBalanceCustom2 = p },
                            { CamProps.Ixu.WhiteBalanceCustom3, (c, p) => c.WhiteBalanceCustom3 = p },
                        };
                    // The four colour entries become one PropertySetters<ValueColorFloat>, the
                    // only populated table among the SDK value-struct types.
                    SettersValueColorFloat = new PropertySetters<ValueColorFloat>(valueColorFloatSetters.ToDictionary(kv => kv.Key.FullPropertyId, kv => kv.Value));
                    // Registered before the area, range, point and rect slots, which are all left
                    // empty for this router.
                    RegisterAndPerformInitializerForAppProperties(SettersValueColorFloat);

                    // Each remaining SDK value type from here down gets the Empty instance and the
                    // same registration call, keeping the pattern uniform across every slot.
                    SettersValueArea = PropertySetters<ValueArea>.Empty;
                    RegisterAndPerformInitializerForAppProperties(SettersValueArea);

                    SettersValueAreaFloat = PropertySetters<ValueAreaFloat>.Empty;
                    RegisterAndPerformInitializerForAppProperties(SettersValueAreaFloat);

                    SettersValueRange = PropertySetters<ValueRange>.Empty;
                    RegisterAndPerformInitializerForAppProperties(SettersValueRange);

                    SettersValueRangeFloat = PropertySetters<ValueRangeFloat>.Empty;
                    RegisterAndPerformInitializerForAppProperties(SettersValueRangeFloat);

                    SettersValuePoint = PropertySetters<ValuePoint>.Empty;
                    RegisterAndPerformInitializerForAppProperties(SettersValuePoint);

                    SettersValueRect = PropertySetters<ValueRect>.Empty;
                    // ValueRect is the last slot set and registered.
                    RegisterAndPerformInitializerForAppProperties(SettersValueRect);
                }
            }
        }
    }
}
