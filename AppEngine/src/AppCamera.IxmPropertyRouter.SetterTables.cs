/*
 * Builds the lookup tables that route each Ixm property ID to a lambda, and each lambda assigns an
 * incoming camera property object to the matching member of an AppCamera. There is one table per
 * value type: bool, int, uint, long, ulong, double, string, Enum and several structured value
 * types. Each table is written as a literal list, re-keyed from IxmPropertyId to
 * PropertyRouter.PropertyId with ToDictionary, and wrapped in a PropertySetters<T>. It is then
 * stored in its Setters property and passed to RegisterAndPerformInitializerForAppProperties
 * before the next table is built. Types with no Ixm entries get PropertySetters<T>.Empty but still
 * go through the same register call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARTARO.CameraSdk;
using C = AppEngine.AppCamera;
namespace AppEngine
{
    internal partial class AppCamera: EngineUtils.Disposable, AppEngine.Contract.IAppCamera
    {
        private static partial class PropertyRouterFactory
        {
            private sealed partial class IxmPropertyRouter : PropertyRouter
            {
                /// <summary>
                /// The constructor receives the camera only as a WeakReference, which goes straight
                /// to the base constructor. The setter lambdas below take the camera as their first
                /// parameter and capture nothing, so none of the tables built here holds a
                /// reference to an AppCamera.
                /// </summary>
                public IxmPropertyRouter(System.WeakReference<AppCamera> appCamera) : base(appCamera)
                {
                    // The bool table is written as an array of KeyValuePair rather than a
                    // Dictionary initializer, so a repeated ID does not fail here. It fails later,
                    // in ToDictionary. Each entry's property object is an
                    // ISelectableCameraProperty<bool>, not a plain ICameraProperty<bool>, so the
                    // delegate type differs from the int and uint tables.
                    var setters =
                        new[]
                        {
                            // BOOLEAN properties
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.Acknowledge, (c, p) => c.Acknowledge = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.ReadyForCapture, (c, p) => c.ReadyForCapture = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.LiveViewActive, (c, p) => c.LiveViewActive = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.PowerXQD, (c, p) => c.PowerXQD = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.PowerUSB, (c, p) => c.PowerUSB = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.Power10G, (c, p) => c.Power10G = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.PoweriXLink, (c, p) => c.PoweriXLink = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.HDMIOverlay, (c, p) => c.HDMIOverlay = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.FocusPeaking, (c, p) => c.FocusPeaking = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.StaticSetup, (c, p) => c.StaticSetup = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.DHCPEnabled, (c, p) => c.DHCPEnabled = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.PTPIsRunning, (c, p) => c.PTPIsRunning = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.PTPEnable, (c, p) => c.PTPEnable = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.BonjourEnabledAtPowerOn, (c, p) => c.BonjourEnabledAtPowerOn = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.IPAuthentication, (c, p) => c.IPAuthentication = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.BonjourEnable, (c, p) => c.BonjourEnable = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.HDMILiveView, (c, p) => c.HDMILiveView = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.PTPEnabledAtPowerOn, (c, p) => c.PTPEnabledAtPowerOn = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.CustomWB, (c, p) => c.CustomWB = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.NetworkSetup, (c, p) => c.NetworkSetup = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.ActionRestore, (c, p) => c.ActionRestore = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.FormatXQD, (c, p) => c.FormatXQD = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.BonjourIsRunning, (c, p) => c.BonjourIsRunning = p),
                            new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<bool>>>((IxmPropertyId)CamProps.Ixm.GPS, (c, p) => c.GPS = p),
                        };
                    // ToDictionary converts every IxmPropertyId key to PropertyRouter.PropertyId,
                    // the key type PropertySetters takes. If two entries end up with the same
                    // PropertyId, for example PowerUSB listed twice, ToDictionary throws
                    // ArgumentException and the whole router construction fails. The lambdas
                    // themselves are carried over unchanged as the dictionary values.
                    SettersBool = new PropertyRouter.PropertySetters<bool>(setters.ToDictionary(kv => (PropertyRouter.PropertyId)kv.Key, kv=>kv.Value));
                    // The table is passed as an argument right after it is assigned, so the
                    // register call sees exactly the instance now stored in SettersBool. The same
                    // assign-then-register pair repeats for every value type below, in a fixed
                    // order from bool through ValueRect.
                    this.RegisterAndPerformInitializerForAppProperties(SettersBool);
                    // The int table has a single entry and uses a Dictionary collection
                    // initializer. In this form each entry goes through Dictionary.Add, so a
                    // duplicate IxmPropertyId throws ArgumentException while the initializer runs,
                    // before ToDictionary is reached.
                    var settersInt = new Dictionary<IxmPropertyId, Action<C, CaptureEngine.Contract.ICameraProperty<int>>>
                    {
                        // NUMERIC BASED properties
                        { (IxmPropertyId)CamProps.Ixm.LastadjustmentfromPTPmaster_ns, (c, p) => c.LastadjustmentfromPTPmasterNs = p }
                    };
                    // The IxmPropertyId-keyed dictionary is only an intermediate. ToDictionary
                    // copies its entries into a new dictionary keyed by PropertyRouter.PropertyId,
                    // and only that new dictionary is handed to PropertySetters<int>.
                    SettersInt = new PropertyRouter.PropertySetters<int>(settersInt.ToDictionary(kv => (PropertyRouter.PropertyId)kv.Key, kv=>kv.Value));
                    // The int table is registered before the uint table is built. Each register
                    // call in this constructor receives only the table for its own value type.
                    this.RegisterAndPerformInitializerForAppProperties(SettersInt);
                    // Setters in the uint table take a plain ICameraProperty<uint>, not the
                    // selectable variant. Each one assigns that object to the AppCamera member
                    // named in its lambda, so the key and the assigned member must be kept in step
                    // by hand when an entry is added or renamed.
                    var settersUint = new Dictionary<IxmPropertyId, Action<C, CaptureEngine.Contract.ICameraProperty<uint>>>
                    {
                        { (IxmPropertyId)CamProps.Ixm.CaptureCount, (c, p) => c.CaptureCount = p },
                        { (IxmPropertyId)CamProps.Ixm.ShutterSpeed_us, (c, p) => c.ShutterSpeedMs = p },
                        { (IxmPropertyId)CamProps.Ixm.UnsavedImages, (c, p) => c.UnsavedImages = p },
                        { (IxmPropertyId)CamProps.Ixm.StorageCapacity, (c, p) => c.StorageCapacity = p},
                        { (IxmPropertyId)CamProps.Ixm.Transparency, (c, p) => c.Transparency = p },
                        { (IxmPropertyId)CamProps.Ixm.ZoomPanX, (c, p) => c.ZoomPanX = p },
                        { (IxmPropertyId)CamProps.Ixm.ZoomPanY, (c, p) => c.ZoomPanY = p },
                        { (IxmPropertyId)CamProps.Ixm.FocusPeakingThreshold, (c, p) => c.FocusPeakingThreshold = p },
                        { (IxmPropertyId)CamProps.Ixm.UnitNumber, (c, p) => c.UnitNumber = p },
                        { (IxmPropertyId)CamProps.Ixm.ModelId, (c, p) => c.ModelId = p },
                        { (IxmPropertyId)CamProps.Ixm.DiagnosticsToStorageConfig, (c, p) => c.DiagnosticsToStorageConfig = p },
                        { (IxmPropertyId)CamProps.Ixm.LeafShutterCount, (c, p) => c.LeafShutterCount = p},
                        { (IxmPropertyId)CamProps.Ixm.LeafShutterCountLimit, (c, p) => c.LeafShutterCountLimit = p},
                        { (IxmPropertyId)CamProps.Ixm.ApertureCount, (c, p) => c.ApertureCount = p},
                        { (IxmPropertyId)CamProps.Ixm.FocusDriveEncoderTarget, (c, p) => c.FocusDriveEncoderTarget = p},
                        { (IxmPropertyId)CamProps.Ixm.FocusDriveEncoderCurrentValue, (c, p) => c.FocusDriveEncoderCurrentValue = p},
                        { (IxmPropertyId)CamProps.Ixm.TypicalFileSize, (c, p) => c.TypicalFileSize = p}
                    };
                    // As with the int table, PropertySetters<uint> receives a copy re-keyed by
                    // PropertyRouter.PropertyId. The IxmPropertyId-keyed settersUint is not used
                    // after this line.
                    SettersUint = new PropertyRouter.PropertySetters<uint>(settersUint.ToDictionary(kv => (PropertyRouter.PropertyId)kv.Key, kv=>kv.Value));
                    // The uint setters are registered before the long table is built, keeping the
                    // fixed assign-then-register order per value type.
                    this.RegisterAndPerformInitializerForAppProperties(SettersUint);

                    // The long table is an array of anonymous objects with Id and Setter. Every
                    // lambda is cast to the same Action type because lambdas with untyped
                    // parameters have no type of their own. Without the cast, the anonymous type
                    // and the array's element type could not be inferred and the code would not
                    // compile. ToDictionary at the end of the expression then keys the table by
                    // PropertyRouter.PropertyId and throws on a repeated ID.
                    var settersLong = new[] {
                    // NUMERIC ENUM AND SELECTABLE  properties
                    new {Id = (IxmPropertyId)CamProps.Ixm.PreviewSize, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.PreviewSize = p) },
                    new {Id = (IxmPropertyId)CamProps.Ixm.WhiteBalance, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.WhiteBalance = p)},

                    new {Id = (IxmPropertyId)CamProps.Ixm.LocalStorage, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.LocalStorage = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.HostStorage, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.HostStorage = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.Compression, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.Compression = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.ImageOrientation, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.ImageOrientation = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.ShutterMode, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.ShutterMode = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.BlackRef, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.BlackRef = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.BlackRefCreate, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.BlackRefCreate = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.Antiflickering, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.Antiflickering = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.HDMIMode, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.HDMIMode = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.ExposureProgram, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.ExposureProgram = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.AEPriority, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.AEPriority = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.DeviceType, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.DeviceType = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.GPSReceiver, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.GPSReceiver = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.GPSBaudRate, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.GPSBaudRate = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.DjiPsdkBaudRate, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.DjiPsdkBaudRate = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.MavLinkBaudRate, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.MavLinkBaudRate = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.SerialLink, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.SerialLink = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.DJIPositioningMode, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.DJIPositioningMode = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.LowPowerMode, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.LowPowerMode = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.OverlayLayout, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.OverlayLayout = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.HDMIPreviewTime, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.HDMIPreviewTime = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.HDMIPreviewOrientation, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.HDMIPreviewOrientation = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.HDMIPreview, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.HDMIPreview = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.HDMILiveViewZoom, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.HDMILiveViewZoom = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.DHCPMode, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.DHCPMode = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.StatusAction, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.StatusAction = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.PTPStatus, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.PTPStatus = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.ToFromCard, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.ToFromCard = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.USBmassstoragesetup, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.USBmassstoragesetup = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.EVSteps, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.EVSteps = p)},
                    new {Id = (IxmPropertyId)CamProps.Ixm.StorageMode, Setter = (Action<C, CaptureEngine.Contract.ISelectableCameraProperty<long>>)((c, p) =>  c.StorageMode = p)}
                }.ToDictionary(entry => (PropertyRouter.PropertyId)entry.Id, entry => entry.Setter);
                    // settersLong is already keyed by PropertyRouter.PropertyId, because the
                    // ToDictionary call is part of the array expression above, so it is passed to
                    // PropertySetters<long> without further conversion.
                    SettersLong = new PropertyRouter.PropertySetters<long>(settersLong);
                    // The long setters, all of which take ISelectableCameraProperty<long>, are
                    // registered here before the ulong slot is filled.
                    this.RegisterAndPerformInitializerForAppProperties(SettersLong);
                    // No Ixm property maps to ulong, so the slot is filled with
                    // PropertySetters<ulong>.Empty instead of an empty dictionary built here.
                    SettersUlong = PropertyRouter.PropertySetters<ulong>.Empty; //No properties for ulong now
                    // The empty ulong table still goes through the register call, as every value
                    // type does in this constructor, so the sequence of calls does not depend on
                    // which types have entries.
                    this.RegisterAndPerformInitializerForAppProperties(SettersUlong);
                    // The first of two double tables holds properties delivered as plain
                    // ICameraProperty<double>. ToDictionary is chained onto the initializer, so a
                    // duplicate key throws in the initializer's Add and a colliding PropertyId
                    // throws in ToDictionary.
                    var settersDouble = new Dictionary<IxmPropertyId, Action<C, CaptureEngine.Contract.ICameraProperty<double>>>
                    {
                        { (IxmPropertyId)CamProps.Ixm.LensCenterOffsetX, (c, p) => c.LensCenterOffsetX = p },
                        { (IxmPropertyId)CamProps.Ixm.LensCenterOffsetY, (c, p) => c.LensCenterOffsetY = p },
                        { (IxmPropertyId)CamProps.Ixm.FocalLength, (c, p) => c.FocalLength = p },
                        { (IxmPropertyId)CamProps.Ixm.FocusDriveDistanceTarget, (c, p) => c.FocusDriveDistanceTarget = p },
                        { (IxmPropertyId)CamProps.Ixm.FocusDriveDistanceCurrent, (c, p) => c.FocusDriveDistanceCurrent = p },
                        { (IxmPropertyId)CamProps.Ixm.SensorTemperature, (c, p) => c.SensorTemperature = p },
                        { (IxmPropertyId)CamProps.Ixm.LeafShutterTemperature, (c, p) => c.ShutterTemperature = p}
                    }.ToDictionary(kv => (PropertyRouter.PropertyId)kv.Key, kv=>kv.Value);
                    // The second double table holds the properties delivered as
                    // ISelectableCameraProperty<double>. The two tables have different delegate
                    // types, which is why they are kept as separate dictionaries rather than
                    // merged into one.
                    var settersDoubleControl = new Dictionary<IxmPropertyId, Action<C, CaptureEngine.Contract.ISelectableCameraProperty<double>>>
                    {
                        { (IxmPropertyId)CamProps.Ixm.ISO, (c,p) => c.ISO = p},
                        { (IxmPropertyId)CamProps.Ixm.Aperture, (c,p) => c.Aperture = p},
                        { (IxmPropertyId)CamProps.Ixm.ShutterSpeed, (c,p) => c.ShutterSpeed = p},
                        { (IxmPropertyId)CamProps.Ixm.ExposureComp, (c,p) => c.ExposureComp = p},
                        { (IxmPropertyId)CamProps.Ixm.ISOMin, (c,p) => c.ISOMin = p},
                        { (IxmPropertyId)CamProps.Ixm.ISOMax, (c,p) => c.ISOMax = p},
                        { (IxmPropertyId)CamProps.Ixm.ShutterSpeedMin, (c,p) => c.ShutterSpeedMin = p},
                        { (IxmPropertyId)CamProps.Ixm.ShutterSpeedMax, (c,p) => c.ShutterSpeedMax = p},
                        { (IxmPropertyId)CamProps.Ixm.ApertureMin, (c,p) => c.ApertureMin = p},
                        { (IxmPropertyId)CamProps.Ixm.ApertureMax, (c,p) => c.ApertureMax = p},

                    }.ToDictionary(kv => (PropertyRouter.PropertyId)kv.Key, kv=>kv.Value);
                    // Double is the only value type here whose PropertySetters is built from two
                    // tables: the plain one first, then the selectable one. Neither dictionary is
                    // checked here for IDs present in both, so a new double property should go
                    // into exactly one of them according to its property interface.
                    SettersDouble = new PropertyRouter.PropertySetters<double>(settersDouble, settersDoubleControl);
                    // Both double tables are registered together through the single SettersDouble
                    // instance.
                    this.RegisterAndPerformInitializerForAppProperties(SettersDouble);
                    // String setters all take a plain ICameraProperty<string>. As with the double
                    // tables, the initializer's Add throws on a repeated IxmPropertyId, and the
                    // chained ToDictionary throws if two keys convert to the same
                    // PropertyRouter.PropertyId.
                    var settersString = new Dictionary<IxmPropertyId, Action<C, CaptureEngine.Contract.ICameraProperty<string>>>
                    {
                        { (IxmPropertyId)CamProps.Ixm.Message, (c,p) => c.Message = p},
                        { (IxmPropertyId)CamProps.Ixm.IPAddress, (c,p) => c.IPAddress = p},
                        { (IxmPropertyId)CamProps.Ixm.Netmask, (c,p) => c.Netmask = p},
                        { (IxmPropertyId)CamProps.Ixm.Gateway, (c,p) => c.Gateway = p},
                        { (IxmPropertyId)CamProps.Ixm.DHCPAddress, (c,p) => c.DHCPAddress = p},
                        { (IxmPropertyId)CamProps.Ixm.HostName, (c,p) => c.HostName = p},
                        { (IxmPropertyId)CamProps.Ixm.SetIPAuthCode, (c,p) => c.SetIPAuthCode = p},
                        { (IxmPropertyId)CamProps.Ixm.UnitName, (c,p) => c.UnitName = p},
                        { (IxmPropertyId)CamProps.Ixm.SystemSerialNumber, (c,p) => c.SystemSerialNumber = p},
                        { (IxmPropertyId)CamProps.Ixm.Manufacturer, (c,p) => c.Manufacturer = p},
                        { (IxmPropertyId)CamProps.Ixm.Model, (c,p) => c.Model = p},
                        { (IxmPropertyId)CamProps.Ixm.Profile, (c,p) => c.Profile = p},
                        { (IxmPropertyId)CamProps.Ixm.Serial, (c,p) => c.Serial = p},
                        { (IxmPropertyId)CamProps.Ixm.Firmware, (c,p) => c.Firmware = p},
                        { (IxmPropertyId)CamProps.Ixm.ReleaseNote, (c,p) => c.ReleaseNote = p},
                        { (IxmPropertyId)CamProps.Ixm.Copyright, (c,p) => c.Copyright = p},
                        { (IxmPropertyId)CamProps.Ixm.LensModel, (c,p) => c.LensModel = p},
                        { (IxmPropertyId)CamProps.Ixm.LensSerial, (c,p) => c.LensSerial = p},
                        { (IxmPropertyId)CamProps.Ixm.LensFirmware, (c,p) => c.LensFirmware = p},
                        { (IxmPropertyId)CamProps.Ixm.ShutterSerialNo, (c,p) => c.ShutterSerialNo = p},
                        { (IxmPropertyId)CamProps.Ixm.CurrentTime, (c,p) => c.CurrentTime = p},
                        { (IxmPropertyId)CamProps.Ixm.SetTime, (c,p) => c.SetTime = p},
                    }.ToDictionary(kv => (PropertyRouter.PropertyId)kv.Key, kv=>kv.Value);
                    // settersString is already keyed by PropertyRouter.PropertyId, so it goes
                    // directly into PropertySetters<string>.
                    SettersString = new PropertyRouter.PropertySetters<string>(settersString);
                    // The string table is registered before the Enum slot, keeping the same
                    // per-type order as above.
                    this.RegisterAndPerformInitializerForAppProperties(SettersString);
                    // No Ixm property is routed as Enum, so this slot gets the shared Empty table
                    // rather than one built in this constructor.
                    SettersEnum = PropertyRouter.PropertySetters<Enum>.Empty; //No properties for enum now
                    // Registering the empty Enum table keeps Enum in the same register sequence as
                    // the populated types.
                    this.RegisterAndPerformInitializerForAppProperties(SettersEnum);
                    // Color models 
                    var settersValueColorFloat = new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ICameraProperty<ValueColorFloat>>>[]
                    {
                        new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ICameraProperty<ValueColorFloat>>>((IxmPropertyId)CamProps.Ixm.WhiteBalanceSetCustom,         (c, p) => c.WhiteBalanceSetCustom = p),
                        new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ICameraProperty<ValueColorFloat>>>((IxmPropertyId)CamProps.Ixm.WhiteBalanceCustom1,          (c, p) => c.WhiteBalanceCustom1 = p),
                        new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ICameraProperty<ValueColorFloat>>>((IxmPropertyId)CamProps.Ixm.WhiteBalanceCustom2,          (c, p) => c.WhiteBalanceCustom2 = p),
                        new KeyValuePair<IxmPropertyId, Action<C, CaptureEngine.Contract.ICameraProperty<ValueColorFloat>>>((IxmPropertyId)CamProps.Ixm.WhiteBalanceCustom3,          (c, p) => c.WhiteBalanceCustom3 = p),
                    };
                    // The ValueColorFloat table uses the KeyValuePair array form, like the bool
                    // table, so duplicate IDs are only detected when ToDictionary runs on this
                    // line. Its setters take a plain ICameraProperty<ValueColorFloat>.
                    SettersValueColorFloat = new PropertyRouter.PropertySetters<ValueColorFloat>(settersValueColorFloat.ToDictionary(kv => (PropertyRouter.PropertyId)kv.Key, kv=>kv.Value));
                    // The ValueColorFloat table is registered here. It is the last populated
                    // table; every value type after it is assigned Empty.
                    this.RegisterAndPerformInitializerForAppProperties(SettersValueColorFloat);
                    // ValueArea has no Ixm properties, so its slot is assigned the Empty table.
                    SettersValueArea = PropertyRouter.PropertySetters<ValueArea>.Empty; 
                    // ValueArea is registered even though its table is empty, matching the pattern
                    // used for ulong and Enum.
                    this.RegisterAndPerformInitializerForAppProperties(SettersValueArea);
                    
                    // ValueAreaFloat likewise has no Ixm properties and gets the Empty table.
                    SettersValueAreaFloat = PropertyRouter.PropertySetters<ValueAreaFloat>.Empty; 
                    // The empty ValueAreaFloat table goes through the same register call as the
                    // populated tables.
                    this.RegisterAndPerformInitializerForAppProperties(SettersValueAreaFloat);

                    // ValueRange has no Ixm properties, so Empty is assigned here as well.
                    SettersValueRange = PropertyRouter.PropertySetters<ValueRange>.Empty; 
                    // The empty ValueRange table is registered in its place in the sequence.
                    this.RegisterAndPerformInitializerForAppProperties(SettersValueRange);
                    // ValueRangeFloat has no Ixm properties and is assigned Empty.
                    SettersValueRangeFloat = PropertyRouter.PropertySetters<ValueRangeFloat>.Empty; 
                    // The empty ValueRangeFloat table is registered in the same way as the tables
                    // before it.
                    this.RegisterAndPerformInitializerForAppProperties(SettersValueRangeFloat);

                    // ValuePoint has no Ixm properties and is assigned Empty.
                    SettersValuePoint = PropertyRouter.PropertySetters<ValuePoint>.Empty; 
                    // The empty ValuePoint table is registered before ValueRect, the last slot.
                    this.RegisterAndPerformInitializerForAppProperties(SettersValuePoint);
                    // ValueRect has no Ixm properties, so the final slot is also assigned Empty.
                    SettersValueRect = PropertyRouter.PropertySetters<ValueRect>.Empty; 
                    // The register call for ValueRect closes the constructor. Every Setters
                    // property in this constructor is assigned and registered once before the
                    // router instance is returned to its caller.
                    this.RegisterAndPerformInitializerForAppProperties(SettersValueRect);
                }
            }
        }
    }
}
