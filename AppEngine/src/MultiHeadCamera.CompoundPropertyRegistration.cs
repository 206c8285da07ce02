/*
 * Builds the list of property initializers that a multi-head camera uses for the properties of one
 * IAppCamera. Each property is sorted into one of five handling groups by the factory helper it is
 * passed to. RegisterCompoundProperties empties _propertyInitializers and then refills it, so the
 * list reflects only the latest appCamera passed in. Each helper reads one property object from
 * appCamera and returns an initializer, and the list keeps them in registration order. The
 * aggregator group also receives a combining function, and the synonym group adds a sequence of
 * initializers built from a pair of properties.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CaptureEngine;
using CaptureEngine.Contract;
using EngineUtils;
using AppEngine.Contract;

namespace AppEngine
{
	internal sealed partial class MultiHeadCamera : IMultiHeadCamera, ICamera, INotifyPropertyChanged
	{
		/// <summary>
		/// Expects the IAppCamera whose properties the initializers should wrap. If the argument is
		/// null, reading appCamera.ISO throws a NullReferenceException right after the Clear, which
		/// leaves the list empty rather than partly filled.
		/// </summary>
		private void RegisterCompoundProperties(IAppCamera appCamera)
		{
			// Clearing first means a second call replaces the earlier registrations instead of
			// appending to them. Without it, every property registered by an earlier call would
			// appear in the list a second time.
			_propertyInitializers.Clear();
			// Every property from here down to NetworkSetup goes through MakeSynchronized. Each of
			// these lines is otherwise identical, so a property's handling is decided only by
			// which helper it is passed to; moving a line into another group is the way to change
			// it.
			_propertyInitializers.Add(MakeSynchronized(appCamera.ISO));
			_propertyInitializers.Add(MakeSynchronized(appCamera.Aperture));
			_propertyInitializers.Add(MakeSynchronized(appCamera.ShutterSpeed));
			_propertyInitializers.Add(MakeSynchronized(appCamera.ShutterSpeedMs));
			_propertyInitializers.Add(MakeSynchronized(appCamera.PreviewSize));
			_propertyInitializers.Add(MakeSynchronized(appCamera.WhiteBalance));
			_propertyInitializers.Add(MakeSynchronized(appCamera.WhiteBalanceSetCustom));
			_propertyInitializers.Add(MakeSynchronized(appCamera.WhiteBalanceCustom1));
			_propertyInitializers.Add(MakeSynchronized(appCamera.WhiteBalanceCustom2));
			_propertyInitializers.Add(MakeSynchronized(appCamera.WhiteBalanceCustom3));
			_propertyInitializers.Add(MakeSynchronized(appCamera.LocalStorage));
			_propertyInitializers.Add(MakeSynchronized(appCamera.HostStorage));
			_propertyInitializers.Add(MakeSynchronized(appCamera.ImageOrientation));
			_propertyInitializers.Add(MakeSynchronized(appCamera.Compression));
			_propertyInitializers.Add(MakeSynchronized(appCamera.ShutterMode));
			_propertyInitializers.Add(MakeSynchronized(appCamera.BlackRef));
			_propertyInitializers.Add(MakeSynchronized(appCamera.BlackRefCreate));
			_propertyInitializers.Add(MakeSynchronized(appCamera.BlackControl));
			_propertyInitializers.Add(MakeSynchronized(appCamera.Antiflickering));
			_propertyInitializers.Add(MakeSynchronized(appCamera.LiveViewActive));
			_propertyInitializers.Add(MakeSynchronized(appCamera.Acknowledge));
			_propertyInitializers.Add(MakeSynchronized(appCamera.CurrentTime));
			_propertyInitializers.Add(MakeSynchronized(appCamera.CurrentTime));
			_propertyInitializers.Add(MakeSynchronized(appCamera.SetTime));
			_propertyInitializers.Add(MakeSynchronized(appCamera.GPS));
			_propertyInitializers.Add(MakeSynchronized(appCamera.DeviceType));
			_propertyInitializers.Add(MakeSynchronized(appCamera.GPSReceiver));
			_propertyInitializers.Add(MakeSynchronized(appCamera.GPSBaudRate));
			_propertyInitializers.Add(MakeSynchronized(appCamera.SerialLink));
			_propertyInitializers.Add(MakeSynchronized(appCamera.DJIPositioningMode));
			_propertyInitializers.Add(MakeSynchronized(appCamera.PowerXQD));
			_propertyInitializers.Add(MakeSynchronized(appCamera.PowerUSB));
			_propertyInitializers.Add(MakeSynchronized(appCamera.Power10G));
			_propertyInitializers.Add(MakeSynchronized(appCamera.PoweriXLink));
			_propertyInitializers.Add(MakeSynchronized(appCamera.LowPowerMode));
			_propertyInitializers.Add(MakeSynchronized(appCamera.HDMILiveView));
			_propertyInitializers.Add(MakeSynchronized(appCamera.HDMIOverlay));
			_propertyInitializers.Add(MakeSynchronized(appCamera.OverlayLayout));
			_propertyInitializers.Add(MakeSynchronized(appCamera.Transparency));
			_propertyInitializers.Add(MakeSynchronized(appCamera.HDMIMode));
			_propertyInitializers.Add(MakeSynchronized(appCamera.HDMIPreviewTime));
			_propertyInitializers.Add(MakeSynchronized(appCamera.HDMIPreviewOrientation));
			_propertyInitializers.Add(MakeSynchronized(appCamera.HDMIPreview));
			_propertyInitializers.Add(MakeSynchronized(appCamera.FocusPeaking));
			_propertyInitializers.Add(MakeSynchronized(appCamera.FocusPeakingThreshold));
			_propertyInitializers.Add(MakeSynchronized(appCamera.PTPStatus));
			_propertyInitializers.Add(MakeSynchronized(appCamera.CustomWB));
			_propertyInitializers.Add(MakeSynchronized(appCamera.ActionRestore));
			_propertyInitializers.Add(MakeSynchronized(appCamera.ToFromCard));
			_propertyInitializers.Add(MakeSynchronized(appCamera.FormatXQD));
			_propertyInitializers.Add(MakeSynchronized(appCamera.USBmassstoragesetup));
			_propertyInitializers.Add(MakeSynchronized(appCamera.StaticSetup));
			_propertyInitializers.Add(MakeSynchronized(appCamera.DHCPEnabled));
			_propertyInitializers.Add(MakeSynchronized(appCamera.BonjourEnable));
			_propertyInitializers.Add(MakeSynchronized(appCamera.BonjourEnabledAtPowerOn));
			_propertyInitializers.Add(MakeSynchronized(appCamera.BonjourIsRunning));
			_propertyInitializers.Add(MakeSynchronized(appCamera.NetworkSetup));
			// The group from ExposureProgram to SensorTemperature is passed to ForwardToMaster
			// instead. Like MakeSynchronized, it takes the property alone with no combining
			// function.
			_propertyInitializers.Add(ForwardToMaster(appCamera.ExposureProgram));
			_propertyInitializers.Add(ForwardToMaster(appCamera.ExposureComp));
			_propertyInitializers.Add(ForwardToMaster(appCamera.AEPriority));
			_propertyInitializers.Add(ForwardToMaster(appCamera.ISOMin));
			_propertyInitializers.Add(ForwardToMaster(appCamera.ISOMax));
			_propertyInitializers.Add(ForwardToMaster(appCamera.ShutterSpeedMin));
			_propertyInitializers.Add(ForwardToMaster(appCamera.ShutterSpeedMax));
			_propertyInitializers.Add(ForwardToMaster(appCamera.ApertureMin));
			_propertyInitializers.Add(ForwardToMaster(appCamera.ApertureMax));
			_propertyInitializers.Add(ForwardToMaster(appCamera.Manufacturer));
			_propertyInitializers.Add(ForwardToMaster(appCamera.Model));
			_propertyInitializers.Add(ForwardToMaster(appCamera.Profile));
			_propertyInitializers.Add(ForwardToMaster(appCamera.ModelId));
			_propertyInitializers.Add(ForwardToMaster(appCamera.CaptureCount));
			_propertyInitializers.Add(ForwardToMaster(appCamera.TypicalFileSize));
			_propertyInitializers.Add(ForwardToMaster(appCamera.IPAddress));
			_propertyInitializers.Add(ForwardToMaster(appCamera.Netmask));
			_propertyInitializers.Add(ForwardToMaster(appCamera.Gateway));
			_propertyInitializers.Add(ForwardToMaster(appCamera.DHCPAddress));
			_propertyInitializers.Add(ForwardToMaster(appCamera.ShutterTemperature));
			_propertyInitializers.Add(ForwardToMaster(appCamera.SensorTemperature));
			// NetStatusActionLogic is built from the camera's NamedRawValues before StatusAction
			// is registered, because its Aggregator and Selector members are passed to
			// MakeAggregator as two separate arguments. StatusAction is the only aggregated
			// property here that is given a selector in addition to a combining function.
			var netStatusActionLogic = new NetStatusActionLogic(appCamera.NamedRawValues);
			_propertyInitializers.Add(MakeAggregator(appCamera.StatusAction, netStatusActionLogic.Aggregator, netStatusActionLogic.Selector));
			_propertyInitializers.Add(MakeAggregator(appCamera.Message, Concatenate));
			// CaptureEnabled and ReadyForCapture share the And method group, so changing And
			// affects both registrations at once.
			_propertyInitializers.Add(MakeAggregator(appCamera.CaptureEnabled, And));
			_propertyInitializers.Add(MakeAggregator(appCamera.ReadyForCapture, And));
			_propertyInitializers.Add(MakeAggregator(appCamera.UnsavedImages, Add));
			// StorageCapacity is the only property combined with Min, and UnsavedImages the only
			// one combined with Add. Changing the method group on one of these lines changes the
			// combining function for that property alone.
			_propertyInitializers.Add(MakeAggregator(appCamera.StorageCapacity, Min));
			_propertyInitializers.Add(MakeAggregator(appCamera.Firmware, Concatenate));
			_propertyInitializers.Add(MakeAggregator(appCamera.ReleaseNote, Concatenate));
			_propertyInitializers.Add(MakeAggregator(appCamera.Copyright, Concatenate));
			_propertyInitializers.Add(MakeAggregator(appCamera.LensModel, Concatenate));
			_propertyInitializers.Add(MakeAggregator(appCamera.LensSerial, Concatenate));
			_propertyInitializers.Add(MakeAggregator(appCamera.LensFirmware, Concatenate));
			// LeafShutterCount and ApertureCount share Max, while FocalLength uses Average. Both
			// of these methods are referenced only from these lines within this file.
			_propertyInitializers.Add(MakeAggregator(appCamera.LeafShutterCount, Max));
			_propertyInitializers.Add(MakeAggregator(appCamera.ApertureCount, Max));
			_propertyInitializers.Add(MakeAggregator(appCamera.FocalLength, Average));
			_propertyInitializers.Add(MakeAggregator(appCamera.ShutterSerialNo, Concatenate));
			// From DHCPMode to MavLinkBaudRate, each property is passed to MakeDisabled, which,
			// like ForwardToMaster, takes just the property.
			_propertyInitializers.Add(MakeDisabled(appCamera.DHCPMode));
			_propertyInitializers.Add(MakeDisabled(appCamera.HostName));
			_propertyInitializers.Add(MakeDisabled(appCamera.IPAuthentication));
			_propertyInitializers.Add(MakeDisabled(appCamera.SetIPAuthCode));
			_propertyInitializers.Add(MakeDisabled(appCamera.PTPIsRunning));
			_propertyInitializers.Add(MakeDisabled(appCamera.PTPEnable));
			_propertyInitializers.Add(MakeDisabled(appCamera.PTPEnabledAtPowerOn));
			_propertyInitializers.Add(MakeDisabled(appCamera.LastadjustmentfromPTPmasterNs));
			_propertyInitializers.Add(MakeDisabled(appCamera.UnitName));
			_propertyInitializers.Add(MakeDisabled(appCamera.UnitNumber));
			_propertyInitializers.Add(MakeDisabled(appCamera.LensCenterOffsetX));
			_propertyInitializers.Add(MakeDisabled(appCamera.LensCenterOffsetY));
			_propertyInitializers.Add(MakeDisabled(appCamera.DiagnosticsToStorageConfig));
			_propertyInitializers.Add(MakeDisabled(appCamera.FocusDriveDistanceTarget));
			_propertyInitializers.Add(MakeDisabled(appCamera.FocusDriveDistanceCurrent));
			_propertyInitializers.Add(MakeDisabled(appCamera.FocusDriveEncoderTarget));
			_propertyInitializers.Add(MakeDisabled(appCamera.FocusDriveEncoderCurrentValue));
			_propertyInitializers.Add(MakeDisabled(appCamera.HDMILiveViewZoom));
			_propertyInitializers.Add(MakeDisabled(appCamera.ZoomPanX));
			_propertyInitializers.Add(MakeDisabled(appCamera.ZoomPanY));
			_propertyInitializers.Add(MakeDisabled(appCamera.DjiPsdkBaudRate));
			_propertyInitializers.Add(MakeDisabled(appCamera.MavLinkBaudRate));
			// MakeSynonym takes two properties, Serial and SystemSerialNumber, and returns a
			// sequence rather than a single initializer, so each element is added in turn. ToList
			// is needed because ForEach is a List<T> instance method, which the returned sequence
			// does not offer. It also enumerates that sequence fully before the first add.
			MakeSynonym(appCamera.Serial, appCamera.SystemSerialNumber)
				.ToList()
				.ForEach(s => _propertyInitializers.Add(s));
		}
	}
}
