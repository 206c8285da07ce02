/*
 * Builds the "Camera System" device status panel and its pre-flight checklist. Each opened camera
 * gets a CameraStatus that owns five status lines, colors each line and folds them into one
 * per-camera status that raises PropertyChanged; the view model listens and recomputes the
 * system-wide status it publishes on CameraSystemEvents. Data events for capture enabling, skin
 * changes and the expected cameras count arrive through a dispatcher tagged with EventId client
 * ids and are routed in DataEventHandler. UpdateCamerasCount does nothing until SetUpDataEvents
 * has attached the current project's flight plan event group. RunTests runs the selected
 * pre-flight tests in list order and stops at the first failure or warning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AppEngine.Contract;
using CaptureEngine.Contract;
using EngineUtils;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.ImageManagement;
using iXFlight.ProjectManagement;
using iXFlight.UiDevice.DeviceStatusItems;
using iXFlight.UiPreFlight.ChecklistItems;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1WindowsFoundation.Utils;
using static iXFlight.UiPreFlight.ChecklistItems.IPreFlightTest;

namespace iXFlight.UiDevice;

class CamerasStatusViewModel : DeviceStatusViewModel, IOpenCameraObserver
{
	/// <summary>
	/// Per-camera state: keeps the camera's status lines, observes camera properties or capture
	/// engine events to update their text and color, and exposes the lowest-ordered status of its
	/// lines as Status.
	/// </summary>
	private class CameraStatus : INotifyPropertyChanged, IDataEventHandler
	{
		/// <summary>
		/// Pairs one displayed status line with the CameraSystemStatus last set on it, so the
		/// camera status can be aggregated without reading colors back.
		/// </summary>
		private class StatusItem
		{
			public DeviceStatusItemBase DeviceStatusItem { get; }
			public CameraSystemStatus Status { get; private set; }

			public StatusItem(DeviceStatusItemBase deviceStatusItem)
			{
				DeviceStatusItem = deviceStatusItem;
				// Lines start as Good, so a line with no observer never pulls the aggregated
				// camera status down.
				Status = CameraSystemStatus.Good;
			}

			public void SetStatus(CameraSystemStatus status)
			{
				// Each status maps to one color; any value outside the three known ones throws
				// before Status is changed.
				DeviceStatusItem.ForegroundName = status switch
				{
					CameraSystemStatus.Bad => BadColor,
					CameraSystemStatus.Warning => WarningColor,
					CameraSystemStatus.Good => GoodColor,
					_ => throw new ArgumentOutOfRangeException(
						nameof(status),
						status,
						$"Unknown status {status} of device status item {DeviceStatusItem.Title}")
				};

				Status = status;
			}
		}

		/// <summary>
		/// Thresholds are counts of files that still fit, not bytes: fewer than 10 is Bad, 10 to 99
		/// is Warning, 100 or more is Good.
		/// </summary>
		private const uint StorageCapacityWarning = 100;
		private const uint StorageCapacityBad = 10;
		/// <summary>
		/// Milliseconds the camera may stay not ready before its line turns Bad.
		/// </summary>
		private const int NotReadyForCaptureTimeout = 3 * 1000;
		private CameraSystemStatus _status;
		private readonly List<StatusItem> _items;
		private Action? _diskFreeSpaceUnsubscribe;
		private DeviceStatusItemText? _readyForCaptureItem;
		private CancellationTokenSource? _notifyAboutCameraNotReadyToken;
		private DataEventDispatcher? _dataEventDispatcher;
		private DataEvent<ulong>? _localDiskFreeSpaceEvent;
		/// <summary>
		/// Held weakly so the status lines do not keep the camera alive; once it is collected the
		/// disk line shows "Not connected".
		/// </summary>
		private WeakReference<IAppCamera> _weakCamera;
		private DeviceStatusItemButton _diskFreeSpace;

		public CameraStatus(
			IAppCamera camera,
			CaptureEngineEvents captureEngineEvents,
			DeviceStatusItemText header,
			DeviceStatusItemText connectionType,
			DeviceStatusItemText unsavedImages,
			DeviceStatusItemText readyForCapture,
			DeviceStatusItemButton diskFreeSpace)
		{
			// Only lines in this list take part in SetItemStatus and in the aggregated status.
			_items = new List<StatusItem>
			{
				new(header),
				new(connectionType),
				new(unsavedImages),
				new(readyForCapture),
				new(diskFreeSpace)
			};
			_readyForCaptureItem = readyForCapture;

			CameraLinkType = camera.Camera.LinkType;
			// An unknown LinkType value throws, so construction of the camera status fails.
			connectionType.Text = CameraLinkType switch
			{
				LinkType.Unknown => "Unknown",
				LinkType.Usb => "USB (unknown)",
				LinkType.Usb2 => "USB 2",
				LinkType.Usb3 => "USB 3",
				LinkType.GigECamera => "Network",
				_ => throw new ArgumentOutOfRangeException("LinkType")
			};
			SetupUnsavedImagesObserver(camera, unsavedImages);
			SetupReadyForCaptureObserver(camera);
			SetupStorageCapacityObserver(camera, captureEngineEvents, diskFreeSpace);

			// Only Network and USB 3 count as Good; Unknown, generic USB and USB 2 give a Warning,
			// matching the rule in CameraConnectionTypeTest.
			if (camera.Camera.LinkType != LinkType.GigECamera && camera.Camera.LinkType != LinkType.Usb3)
				SetItemStatus(connectionType, CameraSystemStatus.Warning);
			else
				SetItemStatus(connectionType, CameraSystemStatus.Good);

			// Computes the initial aggregate from the line statuses set above; PropertyChanged
			// fires only if it differs from the field's default value.
			CalculateCameraStatus();
		}

		public CameraSystemStatus Status => _status;

		public event PropertyChangedEventHandler? PropertyChanged;


		public LinkType CameraLinkType { get; }

		/// <summary>
		/// Client id 0 is the id used when subscribing to the local disk free space event; the free
		/// space is re-read from that event's current data.
		/// </summary>
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			if (clientId == 0)
			{
				UpdateDiskFreeSpaceStatusBasedDataEvent(_diskFreeSpace, _localDiskFreeSpaceEvent!);
			}
		}

		/// <summary>
		/// Aggregate keeps the lowest-ordered status, starting from Good, so with statuses Good,
		/// Warning and Good the result is whichever of Good and Warning the enum orders lower; an
		/// empty list yields Good.
		/// </summary>
		private void CalculateCameraStatus()
		{
			var result = _items
			             .Select(i => i.Status)
			             .Aggregate(CameraSystemStatus.Good,
			                        (cameraStatus, itemStatus) => cameraStatus > itemStatus
				                                              ? itemStatus
				                                              : cameraStatus);
			// Skips raising PropertyChanged when nothing changed, which saves the view model a
			// system status recalculation.
			if (_status == result)
				return;
			SetField(ref _status, result, nameof(Status));
		}

		/// <summary>
		/// Lets the caller remove each line from the panel, then cancels a pending not-ready timer
		/// so it cannot mark a removed line Bad, clears the list so later SetItemStatus calls find
		/// nothing, and drops the disk space subscription.
		/// </summary>
		public void RemoveAllLines(Action<DeviceStatusItemBase> runBeforeRemove)
		{
			foreach (var item in _items)
			{
				runBeforeRemove(item.DeviceStatusItem);
			}

			_notifyAboutCameraNotReadyToken?.Cancel();
			_notifyAboutCameraNotReadyToken?.Dispose();
			_notifyAboutCameraNotReadyToken = null;
			_readyForCaptureItem = null!;
			_items.Clear();
			_diskFreeSpaceUnsubscribe?.Invoke();
			_diskFreeSpaceUnsubscribe = null;
		}

		private void SetupStorageCapacityObserver(
			IAppCamera camera,
			CaptureEngineEvents captureEngineEvents,
			DeviceStatusItemButton diskFreeSpace)
		{
			_weakCamera = new WeakReference<IAppCamera>(camera);
			_diskFreeSpace = diskFreeSpace;

			// Disk space comes from the camera's StorageCapacity property when enabled, otherwise
			// from the capture engine's local disk free space event in bytes.
			if (camera.StorageCapacity.IsEnabled)
			{
				WeakEventHandler.PropertyChanged(
					camera.StorageCapacity,
					diskFreeSpace,
					(_, item, __) => { UpdateDiskFreeSpaceStatus(item); });


				// The enabled branch updates once here and returns, so the shared call at the end
				// only runs for the data event branch.
				UpdateDiskFreeSpaceStatus(diskFreeSpace);
				return;
			}
			else
			{
				_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
				_localDiskFreeSpaceEvent =
					captureEngineEvents.GetCameraSettingsEventGroup(camera.CameraId).LocalDiskFreeSpace;

				// Subscribes with client id 0, which HandleDataEvent checks for.
				var key = _localDiskFreeSpaceEvent.Subscribe(_dataEventDispatcher, 0);


				// The unsubscribe action captures the key so RemoveAllLines can end this
				// subscription without keeping the key in a field.
				_diskFreeSpaceUnsubscribe = () => _localDiskFreeSpaceEvent.Unsubscribe(key);
			}

			// Shows an initial value from the event's current data instead of waiting for the
			// first change.
			UpdateDiskFreeSpaceStatusBasedDataEvent(_diskFreeSpace, _localDiskFreeSpaceEvent!);
		}

		private void UpdateDiskFreeSpaceStatusBasedDataEvent(DeviceStatusItemButton item, DataEvent<ulong> e)
		{
			if (!_weakCamera.TryGetTarget(out var camera))
			{
				item.Text = "Not connected";
				return;
			}

			// The event carries free bytes, and dividing by the typical file size gives the number
			// of images that still fit. For example, 5,000,000,000 bytes / 50,000,000 bytes per
			// file = 100 files. A typical file size of zero gives 0 files.
			var storageCapacity = camera.TypicalFileSize.Value.Raw == 0 ? 0 : e.Data / camera.TypicalFileSize.Value.Raw;
			UpdateDiskFreeSpaceStatus(item, storageCapacity, camera.TypicalFileSize.Value.Raw);
		}

		private void UpdateDiskFreeSpaceStatus(DeviceStatusItemButton item)
		{
			if (!_weakCamera.TryGetTarget(out var camera))
			{
				item.Text = "Not connected";
				return;
			}

			UpdateDiskFreeSpaceStatus(item, camera.StorageCapacity.Value.Raw, camera.TypicalFileSize.Value.Raw);
		}

		/// <summary>
		/// Example: 100 files at 50,000,000 bytes each is Good and shows 5,000,000,000 /
		/// 1,073,741,824 = "4.657 GB  / 100 files"; 50 files is Warning and 5 files is Bad.
		/// </summary>
		private void UpdateDiskFreeSpaceStatus(DeviceStatusItemButton item, ulong storageCapacity,
		                                       uint typicalFileSize)
		{
			if (storageCapacity < StorageCapacityBad)
				SetItemStatus(item, CameraSystemStatus.Bad);
			else if (storageCapacity < StorageCapacityWarning)
				SetItemStatus(item, CameraSystemStatus.Warning);
			else
				SetItemStatus(item, CameraSystemStatus.Good);

			var gbleft = storageCapacity * (double)typicalFileSize / 1024.0 / 1024.0 / 1024.0;
			item.Text = $"{gbleft:F3} GB  / {storageCapacity} files";
			// Recalculates after every disk update because the line's status may have changed.
			CalculateCameraStatus();
		}

		private static void SetupUnsavedImagesObserver(IAppCamera camera, DeviceStatusItemText unsavedImages)
		{
			// Shows the raw unsaved image count, or "Unknown" when the camera reports the property
			// as not enabled.
			void UpdateUnsavedImages(ICameraProperty<uint> prop, DeviceStatusItemText item,
			                         PropertyChangedEventArgs args) =>
				item.Text = prop.IsEnabled ? prop.Value.Raw.ToString() : "Unknown";

			WeakEventHandler.PropertyChanged(camera.UnsavedImages, unsavedImages, UpdateUnsavedImages);
			// Called once directly so the line is filled before the first property change arrives.
			UpdateUnsavedImages(camera.UnsavedImages, unsavedImages, new PropertyChangedEventArgs(nameof(camera.UnsavedImages.Value)));
		}

		/// <summary>
		/// Ready shows "Yes" and Good at once; not ready shows "No" at once but turns Bad only if
		/// no further change arrives within the timeout.
		/// </summary>
		private void SetupReadyForCaptureObserver(IAppCamera camera)
		{
			void ObserveReadyForCapture(ISelectableCameraProperty<bool> property)
			{
				// The handler is tied weakly to this CameraStatus, and the current value is
				// applied right away.
				WeakEventHandler.PropertyChanged(property, this, OnChange);
				OnChange(property, this, new PropertyChangedEventArgs(nameof(property.Value)));
			}


			void OnChange(
				ISelectableCameraProperty<bool> prop,
				CameraStatus owner,
				PropertyChangedEventArgs args)
			{
				// Locking on the owner serializes changes, so only one not-ready timer exists at a
				// time.
				lock (owner)
				{
					// Any change cancels the previous timer; for example false then true within 2
					// seconds never shows Bad.
					if (owner._notifyAboutCameraNotReadyToken != null)
					{
						owner._notifyAboutCameraNotReadyToken.Cancel();
						owner._notifyAboutCameraNotReadyToken.Dispose();
						owner._notifyAboutCameraNotReadyToken = null;
					}

					if (prop.Value.Raw)
					{
						owner._readyForCaptureItem!.Text = "Yes";
						owner.SetItemStatus(owner._readyForCaptureItem, CameraSystemStatus.Good);
						owner.CalculateCameraStatus();
						return;
					}

					owner._readyForCaptureItem!.Text = "No";
					owner._notifyAboutCameraNotReadyToken = new CancellationTokenSource();
					var token = owner._notifyAboutCameraNotReadyToken.Token;
					// Both the token passed to ContinueWith and the IsCompletedSuccessfully check
					// stop a canceled delay from setting Bad; the continuation runs on the default
					// scheduler, off the UI thread.
					Task.Delay(NotReadyForCaptureTimeout, token)
					    .ContinueWith(t =>
					                  {
						                  if (t.IsCompletedSuccessfully && !token.IsCancellationRequested)
						                  {
							                  owner.SetItemStatus(owner._readyForCaptureItem!, CameraSystemStatus.Bad);
							                  owner.CalculateCameraStatus();
						                  }
					                  },
					                  token,
					                  TaskContinuationOptions.RunContinuationsAsynchronously,
					                  TaskScheduler.Default);
				}
			}

			// ReadyForCapture is preferred and CaptureEnabled is the fallback; with neither, the
			// line reads "Unknown" and its status stays Good.
			if (camera.ReadyForCapture.IsEnabled)
				ObserveReadyForCapture(camera.ReadyForCapture);
			else if (camera.CaptureEnabled.IsEnabled)
				ObserveReadyForCapture(camera.CaptureEnabled);
			else
				_readyForCaptureItem!.Text = "Unknown";
		}

		/// <summary>
		/// Lines are matched by reference; a line not in the list, such as after RemoveAllLines, is
		/// ignored.
		/// </summary>
		private void SetItemStatus(DeviceStatusItemBase item, CameraSystemStatus status)
		{
			var statusItem = _items.FirstOrDefault(statusItem => statusItem.DeviceStatusItem == item);
			statusItem?.SetStatus(status);
		}

		private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Assigns and raises PropertyChanged only when the value differs by the default comparer,
		/// returning whether it changed.
		/// </summary>
		private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}

	/// <summary>
	/// Client ids that tell apart the view model's subscriptions when events reach
	/// DataEventHandler.
	/// </summary>
	private enum EventId { kEnableCapturing, kSkinEvent, kExpectedCamerasCount }

	/// <summary>
	/// Triggers the camera system once and waits for an MEP event, passing only if one arrives
	/// within 2 seconds with Succeeded status.
	/// </summary>
	private class TakeImageTest : PreFlightTestBase, IDataEventHandler
	{
		private readonly CameraSystemEvents _cameraSystemEvents;
		private readonly DataEventDispatcher _dataEventDispatcher;

		public TakeImageTest(CameraSystemEvents cameraSystemEvents, CamerasStatusViewModel parent) : base("Try Take Image",
		                                                                                                  "Try triggering the camera system and check whether MEP arrived on time",
		                                                                                                  parent)
		{
			_cameraSystemEvents = cameraSystemEvents;
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
			cameraSystemEvents.MepEvent.Subscribe(_dataEventDispatcher, 0);
		}
		/// <summary>
		/// An MEP event whose data is not MepInfo.Unknown clears IsRunning, which ends the polling
		/// loop in StartTest.
		/// </summary>
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			if (clientId == 0)
				IsRunning = _cameraSystemEvents.MepEvent.Data.Equals(MepInfo.Unknown);
		}

		/// <summary>
		/// Runs on a pool thread because the loop blocks with Thread.Sleep while polling.
		/// </summary>
		public override Task StartTest() =>
			Task.Factory.StartNew(() =>
			{
				IsRunning = true;
				Result = TestResult.Unknown;
				ResultText = "";

				var ci = new CaptureInfo
				{
					LineNumber = FlightManagement.Common.PositionedModels.FlightLineModel.FlightLineId.Default,
					NumberInLine = 0,
					When = DateTime.Now
				};

				_cameraSystemEvents.RaiseCaptureEvent(ci);
				var ms = 0;
				// Polls every 100 ms; after 20 polls, that is 2000 ms, with IsRunning still true
				// it fails with no MEP.
				while (IsRunning)
				{
					Thread.Sleep(100);
					ms += 100;

					if (ms >= 2000)
					{
						IsRunning = false;
						Result = TestResult.Fail;
						ResultText = "Didn't receive MEP event";
						return;
					}
				}

				// Statuses not listed here keep the Unknown result set at the start of the test.
				switch (_cameraSystemEvents.MepEvent.Data.Status)
				{
					case MepStatus.Unknown:
					case MepStatus.Timeout:
					case MepStatus.Canceled:
						Result = TestResult.Fail;
						ResultText = "Bad MEP event";
						break;
					case MepStatus.Succeeded:
						Result = TestResult.Pass;
						ResultText = "Received MEP on time";
						break;
				}
			});
	}

	/// <summary>
	/// Fails naming the first camera whose link type is neither USB 3 nor Network.
	/// </summary>
	private class CameraConnectionTypeTest : PreFlightTestBase
	{
		private readonly IDictionary<string, CameraStatus> _cameras;

		public CameraConnectionTypeTest(IDictionary<string, CameraStatus> cameras, ICheckListItem parent) : base(
			"Connection Type", "Check whether all cameras connection type is USB-3 or Network", parent)
		{
			_cameras = cameras;
		}

		public override Task StartTest()
		{
			// When every camera passes, FirstOrDefault returns the default pair with a null key
			// and value, which gives Pass and "Ok".
			var result = _cameras.FirstOrDefault(s => s.Value.CameraLinkType != LinkType.Usb3 && s.Value.CameraLinkType != LinkType.GigECamera);
			var ( name, value) = result;
			Result = value != null ? TestResult.Fail : TestResult.Pass;
			ResultText = name != null ? $"{name} camera failed" : "Ok";

			return Task.CompletedTask;
		}
	}

	/// <summary>
	/// Checks that the most recent image from each image handler carries a GPS timestamp; it
	/// depends on TakeImageTest, which runs earlier in the list and provides the images.
	/// </summary>
	private class GPSInIIQTest : PreFlightTestBase
	{
		private ImageHandlerFactory _imageHandlerFactory;
		private TakeImageTest _takeImageTest;

		public GPSInIIQTest(ImageHandlerFactory imageHandlerFactory, TakeImageTest takeImageTest, ICheckListItem parent) :
			base("GPS In Images", "Check if we have GPS data in all the incoming IIQ image files", parent)
		{
			_imageHandlerFactory = imageHandlerFactory;
			_takeImageTest = takeImageTest;
			// Deselecting TakeImageTest also deselects this test, since it cannot run without a
			// fresh capture.
			WeakEventHandler.PropertyChanged(_takeImageTest, this, (test, owner, args) =>
			{
				if (args.PropertyName == nameof(test.IsSelected) && !test.IsSelected)
					owner.IsSelected = false;
			});
		}

		public override bool IsSelected
		{
			get => _isSelected;
			set
			{
				// Selecting this test also selects TakeImageTest.
				if (value)
					_takeImageTest.IsSelected = true;
				Set(ref _isSelected, value);
			}
		}

		public override Task StartTest()
		{
			Result = TestResult.Unknown;
			ResultText = "Waiting for images...";
			return Task.Factory.StartNew(() =>
			{
				// Waits 3 seconds for images from the capture to arrive before inspecting them.
				Thread.Sleep(3000);

				var items = _imageHandlerFactory.ImageHandlers;
				var result = true;
				var missingGpsCamera = "";
				foreach (var iXImage in items)
				{
					// A missing camera serial is taken as missing metadata and fails at once.
					if (iXImage.LastImageMetadata.CameraSerialNo is null)
					{
						Result = TestResult.Fail;
						ResultText = "Missing data from " + iXImage.CameraId + ". Please try again";
						return;
					}

					if (iXImage.PreflightCheckInDone && !iXImage.PreflightCheckResult.IsSaved)
					{
						Result = TestResult.Fail;
						ResultText = "Image cannot be saved from " + iXImage.CameraId + ". Please check the harddrives";
						return;
					}

					// DateTime.MinValue stands for no GPS timestamp; the first such camera is
					// recorded and the loop stops.
					if (iXImage.LastImageMetadata.GpsTimeStampUTC == DateTime.MinValue)
					{
						result = false;
						missingGpsCamera =
							$"{iXImage.CameraId} - capture number: {iXImage.LastImageMetadata.CaptureNumber}";
						break;
					}
				}

				Result = result ? TestResult.Pass : TestResult.Fail;
				// Example: two handlers give "Found GPS in 2 files", one gives "1 file".
				var imageCountText = items.Count > 1 ? "files" : "file";
				ResultText = result ? $"Found GPS in {items.Count} {imageCountText}" : "Missing GPS in " + missingGpsCamera;
			});
		}
	}

	/// <summary>
	/// Requires each live camera to have a non-empty installed orientation not shared with another
	/// live camera.
	/// </summary>
	private class CameraPositionsTest : PreFlightTestBase
	{
		private readonly CaptureEngineEvents _captureEngineEvents;

		public CameraPositionsTest(CaptureEngineEvents captureEngineEvents, ICheckListItem parent) : base(
			"Installation Positions", "Check if all active cameras has valid camera position", parent)
		{
			_captureEngineEvents = captureEngineEvents;
		}

		public override Task StartTest()
		{
			var positions = new Dictionary<string, string>();
			try
			{
				foreach (var settingsEventGroup in _captureEngineEvents.GetAllCamerasSettingsEventGroups())
				{
					if (settingsEventGroup.IsCameraLive.Data)
						positions.Add(settingsEventGroup.InstalledOrientation.Data, settingsEventGroup.Serial.Data);
				}
			}
			catch (Exception)
			{
				Result = TestResult.Fail;
				ResultText = "More than one camera assigned to the same position";
				return Task.CompletedTask;
			}

			// An empty orientation means a live camera has no position; its serial is shown.
			if (positions.ContainsKey(""))
			{
				Result = TestResult.Fail;
				ResultText = positions[""] + " missing position";
				return Task.CompletedTask;
			}

			Result = TestResult.Pass;
			ResultText = "Found all positions";
			return Task.CompletedTask;
		}
	}

	/// <summary>
	/// Passes only when the active camera system's camera count equals the number of open cameras.
	/// </summary>
	private class CameraSystemAgainstConnectedTest : PreFlightTestBase
	{
		private readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;
		private readonly IDictionary<string, CameraStatus> _cameras;

		public CameraSystemAgainstConnectedTest(
			CameraSystemConfigurationManager cameraSystemConfigurationManager,
			IDictionary<string, CameraStatus> cameras,
			ICheckListItem parent) :
			base("Camera System", "Compare the selected camera system and how many cameras are connected", parent)
		{
			_cameraSystemConfigurationManager = cameraSystemConfigurationManager;
			_cameras = cameras;
		}

		public override Task StartTest()
		{
			try
			{
				var camerasCount = _cameraSystemConfigurationManager.ActiveCameraSystem.Cameras.Count;
				var connectedCount = _cameras.Count;
				Result = (camerasCount == connectedCount) ? TestResult.Pass : TestResult.Fail;
				ResultText = $"Camera system cameras: {camerasCount}. Connected: {connectedCount}";
			}
			catch (Exception e)
			{
				// Any exception, for example reading the active camera system, is logged and
				// reported as a failure.
				Logger.LogWarning($"CameraSystemAgainstConnectedTest: failed running test. {e.Message}");
				Result = TestResult.Fail;
				ResultText = "Failed running test";
			}

			return Task.CompletedTask;
		}
	}

	/// <summary>
	/// Open cameras keyed by serial, shared with the connection type and camera system tests.
	/// </summary>
	private readonly Dictionary<string, CameraStatus> _cameras;
	private readonly DataEvent<string> _skinDataEvent;
	private readonly DeviceStatusItemText _camerasCount;
	private readonly DeviceStatusItemText _captureEnabled;
	private readonly CameraSystemEvents _cameraSystemEvents;
	private readonly CaptureEngineEvents _captureEngineEvents;
	private readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;
	private readonly IEnumerable<IPreFlightTest> _preFlightTests;
	private readonly ProjectManager _projectManager;
	/// <summary>
	/// Null until SetUpDataEvents runs; while null, count and status updates are skipped.
	/// </summary>
	private FlightPlanDataEventGroup? _eventGroup;


	public CamerasStatusViewModel(
		CaptureEngineEvents captureEngineEvents,
		CameraSystemEvents cameraSystemEvents,
		ImageHandlerFactory imageHandlerFactory,
		CameraSystemConfigurationManager cameraSystemConfigurationManager,
		ProjectManager projectManager,
		DataEvent<string> skinDataEvent) : base("Camera System")
	{
		_captureEngineEvents = captureEngineEvents;
		_cameraSystemEvents = cameraSystemEvents;
		// Capture enabling changes are routed to DataEventHandler with the kEnableCapturing id.
		_cameraSystemEvents.EnableCapturing.Subscribe(_dataEventDispatcher, (int)EventId.kEnableCapturing);
		_cameras = new Dictionary<string, CameraStatus>();
		_projectManager = projectManager;
		_cameraSystemConfigurationManager = cameraSystemConfigurationManager;
		_skinDataEvent = skinDataEvent;

		_captureEnabled = new DeviceStatusItemText("Capturing Enabled", string.Empty, NormalColor, _skinDataEvent);
		StatusItems.Add(_captureEnabled);
		_camerasCount = new DeviceStatusItemText("Connected Cameras", string.Empty, NormalColor, _skinDataEvent);
		StatusItems.Add(_camerasCount);

		var takeImageTest = new TakeImageTest(_cameraSystemEvents, this);
		// List order is the run order in RunTests, so TakeImageTest runs before GPSInIIQTest.
		_preFlightTests = new List<IPreFlightTest>
		{
			new CameraConnectionTypeTest(_cameras, this),
			new CameraPositionsTest(captureEngineEvents, this),
			takeImageTest,
			new CameraSystemAgainstConnectedTest(cameraSystemConfigurationManager, _cameras, this),
			new GPSInIIQTest(imageHandlerFactory, takeImageTest, this)
		};

		Tests.AddRange(_preFlightTests);

		captureEngineEvents.SubscribeForCameraOpened(this);
		// _eventGroup is still null here, so this call returns at once.
		UpdateCamerasCount();
		_skinDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kSkinEvent);
	}

	protected override void DataEventHandler(int clientId, DataEventBase dataEvent)
	{
		// Unknown ids are ignored; expected count changes update the counts without resetting test
		// selection.
		switch ((EventId)clientId)
		{
			default:
				return;
			case EventId.kEnableCapturing: UpdateCamerasCount(); break;
			case EventId.kSkinEvent:
				foreach (var statusItem in StatusItems)
					statusItem.LoadBrush();
				break;

			case EventId.kExpectedCamerasCount: UpdateCamerasCount(false); break;
		}
	}

	/// <summary>
	/// Moves the expected cameras count subscription to the current project's flight plan group,
	/// dropping any earlier one, then refreshes counts and test state.
	/// </summary>
	public void SetUpDataEvents()
	{
		if (_eventGroup is not null)
		{
			_eventGroup.ExpectedCamerasCount.Unsubscribe(_dataEventDispatcher, (int)EventId.kExpectedCamerasCount);
		}

		var eventGroup = _projectManager.CurrentProject.FlightPLanEventGroup;

		_eventGroup = eventGroup;

		_eventGroup.ExpectedCamerasCount.Subscribe(_dataEventDispatcher, (int)EventId.kExpectedCamerasCount);
		UpdateCamerasCount();
	}

	/// <summary>
	/// Releases the subscriptions made in the constructor and in SetUpDataEvents.
	/// </summary>
	protected override void OnTerminate()
	{
		_cameraSystemEvents.EnableCapturing.Unsubscribe(_dataEventDispatcher, (int)EventId.kEnableCapturing);
		_skinDataEvent.Unsubscribe(_dataEventDispatcher, (int)EventId.kSkinEvent);
		
		if (_eventGroup is not null)
		{
			_eventGroup.ExpectedCamerasCount.Unsubscribe(_dataEventDispatcher, (int)EventId.kExpectedCamerasCount);
		}
	}

	/// <summary>
	/// Adds five lines per camera in display order and keys the camera by serial; Dictionary.Add
	/// throws if that serial is already present.
	/// </summary>
	public Action<IAppCamera> OnCameraOpened => camera =>
												{
													var key = camera.Serial.Value.Raw;
													var item = new DeviceStatusItemText(key ?? string.Empty, string.Empty, NormalColor, _skinDataEvent);
													StatusItems.Add(item);
													var connectionType = new DeviceStatusItemText("  Connection type", string.Empty, NormalColor, _skinDataEvent);
													StatusItems.Add(connectionType);
													var unsavedImages = new DeviceStatusItemText("  Unsaved Images", string.Empty, NormalColor, _skinDataEvent);
													StatusItems.Add(unsavedImages);
													var readyForCaptureItem = new DeviceStatusItemText("  Ready For Capture",
																									   string.Empty,
																									   NormalColor, _skinDataEvent);
													StatusItems.Add(readyForCaptureItem);
													// The Update button asks the camera to send its disk
													// free space, which arrives through the observers
													// set up in CameraStatus.
													RelayCommand updateCommand = new(_ => { camera.Camera.SendDiskFreeSpace(); });
													var diskFreeSpaceItem =
														new DeviceStatusItemButton("  Disk Free Space", string.Empty, "Update", updateCommand,
																				   NormalColor, _skinDataEvent);
													StatusItems.Add(diskFreeSpaceItem);
													var status = new CameraStatus(camera, _captureEngineEvents, item, connectionType, unsavedImages,
																				  readyForCaptureItem, diskFreeSpaceItem);
													// A change in a camera's aggregated status
													// recalculates the system status without resetting
													// pre-flight test selection.
													EngineUtils.WeakEventHandler.PropertyChanged(status, this,
																								 (status, l, args) =>
																								 {
																									 if (args.PropertyName != nameof(CameraStatus.Status))
																										 return;
																									 UpdateCamerasCount(false);
																								 });
													_cameras.Add(key, status);
													UpdateCamerasCount();
												};

	/// <summary>
	/// Closing a camera whose serial is not tracked does nothing; otherwise its lines leave the
	/// panel before the entry is removed.
	/// </summary>
	public Action<IAppCamera, bool> OnCameraClosed => (camera, wasRemoved) =>
													  {
														  var key = camera.Serial.Value.Raw;
														  if (!_cameras.ContainsKey(key))
															  return;
														  _cameras[key].RemoveAllLines(l => { StatusItems.Remove(l); });
														  _cameras.Remove(key);
														  UpdateCamerasCount();
													  };

	/// <summary>
	/// Shows connected and expected counts, for example "2 (3)"; the expected number comes from the
	/// active camera system, and is 0 before SetUpDataEvents.
	/// </summary>
	private void UpdateExpectedCameras()
	{
		var expectedCamerasCount = _eventGroup != null ? _cameraSystemConfigurationManager.ActiveCameraSystem.Cameras.Count : 0;
		_camerasCount.Text = $"{_cameras.Count} ({expectedCamerasCount})";
	}

	/// <summary>
	/// With resetTestStatus true, tests are cleared and selected only when at least one camera is
	/// connected, and the checklist status is reset.
	/// </summary>
	private void UpdateCamerasCount(bool resetTestStatus = true)
	{
		if (_eventGroup is null) return;

		UpdateExpectedCameras();
		var connectedCameraCount = _cameras.Count;

		UpdateCameraSystemStatus();
		if (resetTestStatus)
		{
			foreach (var test in _preFlightTests)
			{
				test.ClearData();
				test.IsSelected = connectedCameraCount > 0;
			}

			ResetTestStatus();
		}

		// Runs after UpdateCameraSystemStatus so disabled capturing overrides any status computed
		// there with Bad.
		if (!_cameraSystemEvents.EnableCapturing.Data)
		{
			_cameraSystemEvents.CameraSystemStatus.Data = CameraSystemStatus.Bad;
			_captureEnabled.Text = "No";
			_captureEnabled.ForegroundName = BadColor;
		}
		else
		{
			_captureEnabled.Text = "Yes";
			_captureEnabled.ForegroundName = GoodColor;
		}
	}

	private void UpdateCameraSystemStatus()
	{
		if (_eventGroup is null)
			return;
		var connectedCamerasCount = _cameras.Count;
		// Example: expected 2 and connected 1 gives Bad; connected 2 or more gives the
		// lowest-ordered camera status, the same rule as CalculateCameraStatus.
		if (connectedCamerasCount > 0 &&
			connectedCamerasCount >= _eventGroup.ExpectedCamerasCount.Data)
		{
			_camerasCount.ForegroundName = GoodColor;
			_cameraSystemEvents.CameraSystemStatus.Data = _cameras.Values.Select(c => c.Status)
			                                                      .Aggregate(CameraSystemStatus.Good,
			                                                                 (cameraStatus, itemStatus) =>
				                                                                 itemStatus > cameraStatus
					                                                                 ? cameraStatus
					                                                                 : itemStatus);
		}
		else
		{
			_camerasCount.ForegroundName = BadColor;
			_cameraSystemEvents.CameraSystemStatus.Data = CameraSystemStatus.Bad;
		}
	}

	/// <summary>
	/// Any connected camera leaves the result Unknown until tests run; none gives Bad.
	/// </summary>
	private void ResetTestStatus()
	{
		if (_cameras.Count > 0)
		{
			Status = ICheckListItem.CheckListItemStatus.Unknown;
			StatusText = $"{_cameras.Count} Cameras Connected";
		}
		else
		{
			Status = ICheckListItem.CheckListItemStatus.Bad;
			StatusText = "No Connected Cameras";
		}
	}

	/// <summary>
	/// Clears results, then on a pool thread marks the checklist Good and runs each selected test
	/// in order, stopping at the first Fail or Warning and naming that test.
	/// </summary>
	public override Task RunTests()
	{
		ResetTestStatus();

		foreach (var test in _preFlightTests)
		{
			test.ClearData();
		}


		return Task.Run(async () =>
		{
			if (_cameras.Count > 0)
			{
				Status = ICheckListItem.CheckListItemStatus.Good;
				foreach (var preFlightTest in _preFlightTests)
				{
					preFlightTest.ClearData();
					if (!preFlightTest.IsSelected)
						continue;
					await preFlightTest.StartTest();
					if (preFlightTest.Result == IPreFlightTest.TestResult.Fail ||
					    preFlightTest.Result == IPreFlightTest.TestResult.Warning)
					{
						Status = ICheckListItem.CheckListItemStatus.Bad;
						StatusText = preFlightTest.Name + " Test Failed";
						return Task.CompletedTask;
					}
				}
			}
			else
			{
				ResetTestStatus();
			}

			return Task.CompletedTask;
		});
	}

	/// <summary>
	/// Refreshes counts, which also resets test selection and status, then clears each test's
	/// results.
	/// </summary>
	public override void ClearOldData()
	{
		UpdateCamerasCount();

		foreach (var test in _preFlightTests)
		{
			test.ClearData();
		}
	}
}
