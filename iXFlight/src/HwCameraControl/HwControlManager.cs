/*
 * Triggers image capture on the opened cameras and reports each result as a MEP status on the
 * camera event group. If the enabled flag is set, it goes through the Commutator hardware I/O
 * controller; otherwise it triggers each opened camera in software. Init routes data events
 * through a DataEventSteward. Capture and black-calibration requests go to the trigger methods,
 * and MEP and GPS capture events are paired so that one TakenImageInfo is published per successful
 * MEP. Camera open and close callbacks keep a list of opened cameras and their shutter speeds; the
 * largest speed sets how long the hardware path waits before checking for the MEP. Camera and
 * accessory power requests switch a line only when its checked state differs from the request, and
 * controller changes republish the hardware and power state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppEngine.Contract;
using EngineUtils;
using iXCapture.WebProtocol;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
using CaptureEngine.Contract;

namespace iXFlight.HwCameraControl
{
	internal sealed class HwControlManager: IHwControlManager, IOpenCameraObserver
	{
		/// <summary>
		/// The setter re-queries the controller's hardware and power state only when a different
		/// event group instance is assigned; assigning the same instance again does nothing.
		/// </summary>
		private CameraSystemEvents CameraEvents
		{
			get => _cameraEvents;
			set
			{
				if (ReferenceEquals(_cameraEvents, value))
					return;
				_cameraEvents = value;
				OnCameraEventsChanged();
			}
		}

		/// <summary>
		/// Can be called more than once: the previous steward is disposed, the opened-camera list
		/// is cleared, and the enabled flag is read at once so it holds a value before the first
		/// event arrives.
		/// </summary>
		public void Init(
			/*
			 * DataEvents
			 */
			DataEvent<bool> enabledEvent,               // for now Hw is active while flying
			DataEvent<FlightLineId> lineNoEvent,
			DataEvent<GpsCaptureInfo> gpsCaptureInfoEvent,
			/*
			 * EventGroups
			 */
			CameraSystemEvents cameraEvents,            // updated with Controller instance properties
			CaptureEngineEvents captureEngineEvents)
		{
			DataEvent<MepInfo> mepEvent = cameraEvents.MepEvent;
			// Resets the last reported MEP, so a MEP equal to one seen before re-initialisation is
			// not dropped as already reported.
			_mepInfoOfLastTakenImage = MepInfo.Unknown;
			OnEnabledEvent(enabledEvent);
			_steward?.Dispose();
			_openedCameras.Clear();
			// Black calibration reads the line number from lineNoEvent when the request is
			// handled. The GPS and MEP handlers both call the same pairing method, so whichever of
			// the two arrives last publishes the taken image.
			_steward = new DataEventSteward(nameof(HwControlManager))
				.ForEvent(
					enabledEvent, DataEventSteward.HandlerType.Sync,
					OnEnabledEvent)
				.ForEvent(
					cameraEvents.CaptureEvent, DataEventSteward.HandlerType.Sync,
					e => TriggerHardwareCapture(TimeSpan.Zero, e.Data))
				.ForEvent(
					cameraEvents.RequestBlackCalibrationEvent, DataEventSteward.HandlerType.Sync,
					_ => DoBlackCalibration(lineNoEvent.Data))
				.ForEvent(
					gpsCaptureInfoEvent, DataEventSteward.HandlerType.Async,
					_ =>
					{
						// Invalid GPS data cannot be paired; skipping it here avoids the pairing
						// method's debug log for every partial update.
						if (!gpsCaptureInfoEvent.Data.IsValid)
							return;
						CheckAndSendTakenImageMessage(
							gpsCaptureInfoEvent,
							mepEvent,
							cameraEvents.TakenImageEvent);
					})
				.ForEvent(
					mepEvent, DataEventSteward.HandlerType.Async,
					_ =>
					{
						// An MEP still Unknown (reset before each capture) cannot be paired with GPS time yet; only a final status is
						// worth checking.
						if (mepEvent.Data.Status == MepStatus.Unknown)
							return;
						CheckAndSendTakenImageMessage(
							gpsCaptureInfoEvent,
							mepEvent,
							cameraEvents.TakenImageEvent);
					})
				.ForEvent(
					cameraEvents.CameraPowerEvent,
					DataEventSteward.HandlerType.Async,
					OnCameraPowerEvent)
				.ForEvent(
					cameraEvents.AccessoriesPowerEvent,
					DataEventSteward.HandlerType.Async,
					OnAccessoriesPowerEvent
				);

			// Assigned only after the steward exists; a new group triggers OnControllerChanged,
			// which publishes IoHardwareState and the power states into it.
			CameraEvents = cameraEvents;

			// Adds the camera under the lock used by software capture, records its current shutter
			// speed, and then follows only "Value" changes of that property through a weak handler
			// that is passed this manager as ss.
			_onCameraOpened = appCamera =>
			{
				lock (_openedCamerasLock)
				{
					 _openedCameras.Add(appCamera);
				}
				var camera = appCamera.Camera;
				var cameraId = camera.CameraId;
				OnCameraShutterSpeedChanged(cameraId, appCamera.ShutterSpeed.Value.Raw);
				WeakEventHandler.PropertyChanged<ISelectableCameraProperty<double>, HwControlManager>(
					appCamera.ShutterSpeed,
					this,
					(p, ss, args) =>
					{
						if (args.PropertyName != "Value")
							return;
						ss.OnCameraShutterSpeedChanged(cameraId, p.Value.Raw);
					}
				);
			};
			// A closed camera's speed is set to 0 rather than removed. Because the maximum is
			// aggregated from 0.0, that camera no longer lengthens the MEP wait. The wasRemoved
			// flag is not used here.
			_onCameraClosed = (appCamera, wasRemoved) =>
			{
				lock (_openedCamerasLock)
				{
					_openedCameras.Remove(appCamera);
				}
				string cameraId = appCamera.CameraId;
				if (_shutterSpeeds.ContainsKey(cameraId))
				{
					OnCameraShutterSpeedChanged(cameraId, 0.0);
				}
			};
			captureEngineEvents.SubscribeForCameraOpened(this);
		}
		
		/// <summary>
		/// Returns the delegates built in Init; they are null until Init has run.
		/// </summary>
		Action<IAppCamera> IOpenCameraObserver.OnCameraOpened => _onCameraOpened;
		Action<IAppCamera, bool> IOpenCameraObserver.OnCameraClosed => _onCameraClosed;
		
		/// <summary>
		/// Recomputes the maximum over every known camera, closed ones included at 0. With speeds
		/// 0.002 and 0.008 the maximum is 0.008; after the second camera closes it becomes 0.002.
		/// An empty dictionary gives 0.
		/// </summary>
		private void OnCameraShutterSpeedChanged(string cameraId, double speed)
		{
			_shutterSpeeds[cameraId] = speed;
			_maxShutterSpeed = _shutterSpeeds.Values.Aggregate(0.0, Math.Max);
		}

		private bool TriggerSoftwareCapture(TimeSpan timeout)
		{
			/*
			 * Two stage process to ensure that all cameras captured the image.
			 * First, ensure that they all are ready for capture (e.g. no previous
			 * capture is pending), and after that make them capture frames.
			 */
			lock (_openedCamerasLock)
			{
				// The whole wait runs under the lock, so camera open and close callbacks block
				// until this capture finishes or times out.
				DateTime t0 = DateTime.Now;
				bool isReady;
				do
				{
					isReady = true;
					foreach (IAppCamera appCamera in _openedCameras)
					{
						if (!appCamera.ReadyForCapture.Value.Raw)
						{
							isReady = false;
							break;
						}
					}
					if (!isReady)
					{
						Thread.Sleep(20);
					}
				} while (!isReady && DateTime.Now - t0 < timeout);
				if (!isReady)
				{
					// No camera is triggered unless every opened camera reported ready.
					return false;
				}
				
				foreach (IAppCamera appCamera in _openedCameras)
				{
					appCamera.Camera.TriggerCapture();
				}
				return true;
			}
		}
		
		private void DoBlackCalibration(FlightLineId lineNum)
		{
			if (!_isEnabled)
			{
				bool success = TriggerSoftwareCapture(TimeSpan.Zero);
				// we need some delay here for software trigger, to let it show MEP event for
				// UI and reset it for subsequent capture
				Task.Delay(100).ContinueWith(
					_ => RaiseMepEvent(
						success ? MepStatus.Succeeded : MepStatus.Timeout,
						MepReason.BlackCalibration,
						lineNum,
						0
					),
					TaskContinuationOptions.RunContinuationsAsynchronously
				);
				return;
			}
			
			// Cancels any hardware trigger still in flight before starting a new one, so only the
			// latest request can reach its onMep callback. The cancelled request reports through
			// its own continuation.
			_triggerTaskCancellation?.Cancel();
			_triggerTaskCancellation?.Dispose();
			_triggerTaskCancellation = new CancellationTokenSource();
			Task triggerTask = TriggerHardwareBlackCalibrationAsync(
				TimeSpan.Zero,
				_triggerTaskCancellation.Token,
				() =>
				{
					Logger.LogDebug("H/W IO: succeeded to perform black calibration.");
					RaiseMepEvent(MepStatus.Succeeded, MepReason.BlackCalibration, lineNum, 0);
				});
			
			// NotOnRanToCompletion combined with NotOnCanceled leaves only the faulted case, which
			// is reported as Timeout; the next continuation runs only when the task was cancelled
			// and reports Canceled.
			triggerTask.ContinueWith(
				t =>
				{
					Logger.LogError(t.Exception?.InnerException, "H/W IO: failed to perform black calibration");
					RaiseMepEvent(MepStatus.Timeout, MepReason.BlackCalibration, lineNum, 0);
				},
				TaskContinuationOptions.RunContinuationsAsynchronously
				| TaskContinuationOptions.NotOnRanToCompletion
				| TaskContinuationOptions.NotOnCanceled
			);
			triggerTask.ContinueWith(
				t =>
				{
					Logger.LogError("H/W IO: black calibration been canceled.");
					RaiseMepEvent(MepStatus.Canceled, MepReason.BlackCalibration, lineNum, 0);
				},
				TaskContinuationOptions.RunContinuationsAsynchronously
				| TaskContinuationOptions.NotOnRanToCompletion
				| TaskContinuationOptions.NotOnFaulted
			);
		}
		
		/// <summary>
		/// The reason is ManualCapture or RegularCapture depending on IsManual, and it is carried
		/// into every MEP raised below. In this method the cancelled branch also raises Timeout.
		/// </summary>
		private void TriggerHardwareCapture(TimeSpan systemReadyTimeout, CaptureInfo captureInfo)
		{
			/*
			 * Have some hope it is used not from HW IO thread, but from main or trigger one.
			 */
			MepReason reason = captureInfo.IsManual ? MepReason.ManualCapture : MepReason.RegularCapture;
			if (!_isEnabled)
			{
				bool success = TriggerSoftwareCapture(systemReadyTimeout);
				// we need some delay here for software trigger, to let it show MEP event for
				// UI and reset it for subsequent capture
				Task.Delay(100).ContinueWith(
					_ => RaiseMepEvent(
						success ? MepStatus.Succeeded : MepStatus.Timeout,
						reason,
						captureInfo.LineNumber,
						captureInfo.NumberInLine
					),
					TaskContinuationOptions.RunContinuationsAsynchronously
				);
				return;
			}
			
			_triggerTaskCancellation?.Cancel();
			_triggerTaskCancellation?.Dispose();
			_triggerTaskCancellation = new CancellationTokenSource();
			// Capture events pass TimeSpan.Zero, so the system-ready wait is only the controller's
			// maximum command time.
			Task triggerTask = TriggerHardwareCaptureAsync(systemReadyTimeout, _triggerTaskCancellation.Token, () =>
			{
				Logger.LogDebug("H/W IO: trigger task succeeded.");
				RaiseMepEvent(MepStatus.Succeeded, reason, captureInfo.LineNumber, captureInfo.NumberInLine);
			});
			triggerTask.ContinueWith(
				t =>
				{
					Logger.LogError("H/W IO: trigger task failed. Message: " + t.Exception?.InnerException?.Message);
					RaiseMepEvent(MepStatus.Timeout, reason, captureInfo.LineNumber, captureInfo.NumberInLine);
				},
				TaskContinuationOptions.RunContinuationsAsynchronously
				| TaskContinuationOptions.NotOnRanToCompletion
				| TaskContinuationOptions.NotOnCanceled
			);
			triggerTask.ContinueWith(
				t =>
				{
					Logger.LogError("H/W IO: trigger task canceled.");
					RaiseMepEvent(MepStatus.Timeout, reason, captureInfo.LineNumber, captureInfo.NumberInLine);
				},
				TaskContinuationOptions.RunContinuationsAsynchronously
				| TaskContinuationOptions.NotOnRanToCompletion
				| TaskContinuationOptions.NotOnFaulted
			);
		}

		/// <summary>
		/// Wakes the camera, waits 400 ms (cancellable), enables forced black update, and runs the
		/// normal capture. The finally block disables forced black update even when the capture
		/// throws or is cancelled. A missing controller faults the task, which the caller reports
		/// as Timeout.
		/// </summary>
		private async Task TriggerHardwareBlackCalibrationAsync(TimeSpan systemReadyTimeout, CancellationToken token, Action onMep)
		{
			/*
			 * Have some hope it is used not from HW IO thread, but from main or trigger one.
			 */
			var controller = Commutator.Instance.Controller;
			if (controller == null)
			{
				throw new Exception("No H/W I/O controller is available.");
			}

			try
			{
				await controller.WakeCamera().ConfigureAwait(false);
				await Task.Delay(400, token).ConfigureAwait(false); // just for a camera to wake up
            
				await controller.EnableForcedBlackUpdate().ConfigureAwait(false);
				try
				{
					// Passes the token this calibration was started with, so a newer trigger
					// cancels this capture too.
					await TriggerHardwareCaptureAsync(systemReadyTimeout, token, onMep).ConfigureAwait(false);
				}
				finally
				{
					await controller.DisableForcedBlackUpdate().ConfigureAwait(false);
				}
			}
			catch (AggregateException ae)
			{
				Exception e = ae.InnerException;
				if (e != null)
				{
					throw e;
				}

				Logger.LogError(ae, "AggregateException without inner exception (???)");
			}
		}
		
		/// <summary>
		/// Checks the token after each awaited step, so a newer trigger stops this one at the next
		/// checkpoint. The MEP delay also observes the token.
		/// </summary>
		private async Task TriggerHardwareCaptureAsync(TimeSpan systemReadyTimeout, CancellationToken token, Action onMep)
		{
			/*
			 * Have some hope it is used not from HW IO thread, but from main or trigger one.
			 */
			var controller = Commutator.Instance.Controller;
			if (controller == null || !await controller.HasHardware().ConfigureAwait(false))
			{
				throw new Exception("H/W IO: control is unavailable.");
			}
			
			token.ThrowIfCancellationRequested();
			
			// If MaxCommandExecutionTimeout is 500 ms and systemReadyTimeout is zero, the
			// controller gets 500 ms to report the system ready.
			var systemReadyTimeoutMs = (int)((systemReadyTimeout + controller.MaxCommandExecutionTimeout()).TotalMilliseconds);
			if (!await controller.CheckSystemReady(systemReadyTimeoutMs).ConfigureAwait(false))
			{
				throw new Exception(
					$"H/W IO: system not ready within hardware trigger timeout {systemReadyTimeoutMs} ms.");
			}
			
			token.ThrowIfCancellationRequested();
			
			Logger.LogDebug("H/W IO: triggering capture...");
			await controller.TriggerCapture().ConfigureAwait(false);
			
			token.ThrowIfCancellationRequested();
			
			Logger.LogDebug("H/W IO: triggering capture succeeded.");
			// Half of the largest shutter speed times 1000, rounded half up: a maximum of 0.005
			// gives (int)(2.5 + 0.5) = 3 ms.
			var mepDelay = (int)(1E3 * _maxShutterSpeed / 2 + 0.5); // note we take MAX from currently opened cameras
			Logger.LogDebug($"H/W IO: waiting for MEP {mepDelay} ms.");
			await Task.Delay(mepDelay, token).ConfigureAwait(false);
			
			token.ThrowIfCancellationRequested();
			
			const int mepTimeoutReserveMs = 300;
			// A fixed 300 ms reserve plus the maximum command time; with 500 ms the MEP flag is
			// awaited for up to 800 ms.
			var mepTimeout = mepTimeoutReserveMs + (int)(controller.MaxCommandExecutionTimeout()).TotalMilliseconds;
			if (!await controller.CheckAndResetMepFlag(mepTimeout).ConfigureAwait(false))
			{
				throw new Exception($"H/W IO: no MEP within timeout {mepTimeout} ms.");
			}
			
			// Called only after the MEP flag was confirmed and reset, so the success MEP never
			// comes before the hardware reports one.
			onMep();
		}
		
		private void RaiseMepEvent(
			MepStatus status,
			MepReason reason,
			FlightLineId lineNumber,
			int numberInLine)
		{
			// Requires Init to have set CameraEvents. The timestamp makes each MepInfo distinct,
			// and the pairing method relies on that to drop duplicates.
			CameraEvents.MepEvent.Data = new MepInfo(status, reason, lineNumber, numberInLine, DateTime.Now);
		}
		
		/// <summary>
		/// Publishes NotAvailable unless the controller reports hardware; otherwise Local or Remote
		/// depending on IsLocalController. Each check's exception is logged and leaves the default
		/// value in place.
		/// </summary>
		private async void OnControllerChanged(object a, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "Controller")
				return;
			// Before Init there is no event group to publish into.
			if (CameraEvents == null)
				return;
			var com = Commutator.Instance;
			IoHardwareState hwState = IoHardwareState.NotAvailable;
			try
			{
				if (com.Controller != null && await com.Controller.HasHardware())
				{
					hwState = com.IsLocalController ? IoHardwareState.Local : IoHardwareState.Remote;
				}
			}
			catch (Exception ex)
			{
				Logger.LogDebug($"HWControlManager: hardware check failed. {ex.Message}");
			}
			Logger.LogDebug($"IoHardwareStateEvent new value {hwState}");
			CameraEvents.IoHardwareStateEvent.Data = hwState;
			
			try
			{
				// Returns without touching the power states only when power control hardware is
				// reported absent. If this check throws, the catch does not return, so the power
				// queries below still run.
				if (com?.Controller == null || !(await com?.Controller.HasPowerControlHardware()))
				{
					Logger.LogDebug($"HWControlManager: isPowerControlEnabled not available");
					return;
				}
				Logger.LogDebug($"HWControlManager: isPowerControlEnabled:true");
			}
			catch (Exception ex)
			{
				Logger.LogDebug($"HWControlManager: isPowerControlEnabled init failed. {ex.Message}");
			}
			
			try
			{
				var isCamPowerOn = await com?.Controller.CheckCameraPower();
				// Available with true marks power control as present and carries the line's
				// current state.
				CameraEvents.CameraPowerEvent.Data = new Available<bool>(true, isCamPowerOn);
				Logger.LogDebug($"HWControlManager: isCamPowerOn:{isCamPowerOn}");
			}
			catch (Exception ex)
			{
				Logger.LogDebug($"HWControlManager: failed init isCamPowerOn.{ex.Message}");
			}
			
			try
			{
				var isAccPowerOn = await com?.Controller.CheckAccessoriesPower();
				CameraEvents.AccessoriesPowerEvent.Data = new Available<bool>(true, isAccPowerOn);
				Logger.LogDebug($"HWControlManager: isAccPowerOn:{isAccPowerOn}");
			}
			catch (Exception ex)
			{
				Logger.LogDebug($"HWControlManager: failed init isAccPowerOn.{ex.Message}");
			}
		}
		
		private void OnCameraEventsChanged()
		{
			OnControllerChanged(Commutator.Instance, new PropertyChangedEventArgs("Controller"));
		}
		
		/// <summary>
		/// Selects the hardware path when true and the software path when false, for both captures
		/// and calibration.
		/// </summary>
		private void OnEnabledEvent(DataEvent<bool> e)
		{
			_isEnabled = e.Data;
		}
		
		/// <summary>
		/// Switches the accessories power line only when its current state differs from the
		/// request. Unwrap makes the outcome of EnableAccessoriesPower or DisableAccessoriesPower
		/// decide which continuation below runs.
		/// </summary>
		private void OnAccessoriesPowerEvent(DataEvent<Available<bool>> e)
		{
			var controller = Commutator.Instance.Controller;
			if (controller == null)
			{
				Logger.LogInformation("No H/W I/O controller is available.");
				return;
			}
			if (!e.Data.IsEnabled)
			{
				Logger.LogInformation("H/W IO: No accessories power control is available.");
				return;
			}

			var shouldAccessoriesPowerOn = e.Data.Data;
			var task = controller.CheckAccessoriesPower()
				.ContinueWith(t =>
				{
					if (t.IsFaulted || t.IsCanceled)
					{
						Logger.LogError("H/W IO: failed to check state of accessories power line.");
						return Task.CompletedTask;
					}

					if (shouldAccessoriesPowerOn == t.Result)
					{
						Logger.LogInformation(
							"H/W IO: nothing to change in accessories power line state (" + (shouldAccessoriesPowerOn ? "ON" : "OFF") + ")");
						return Task.CompletedTask;
					}

					// The returned task is unwrapped, so the success and failure continuations
					// follow the switch itself.
					return shouldAccessoriesPowerOn ? controller.EnableAccessoriesPower() : controller.DisableAccessoriesPower();
				}, TaskContinuationOptions.RunContinuationsAsynchronously).Unwrap();
			task.ContinueWith(
				t => { Logger.LogDebug("H/W IO: succeeded to switch accessories power line " + (shouldAccessoriesPowerOn ? "ON" : "OFF"));},
				TaskContinuationOptions.OnlyOnRanToCompletion);
			task.ContinueWith(
				t =>
				{
					Logger.LogDebug("H/W IO: failed to switch accessories power line " + (shouldAccessoriesPowerOn ? "ON" : "OFF"));
					// After a failed switch, the event is set back to available and off.
					e.Data = new Available<bool>(true, false);
				},
				TaskContinuationOptions.NotOnRanToCompletion);
		}

		/// <summary>
		/// Does the same for the camera power line as OnAccessoriesPowerEvent does for accessories:
		/// check the state, switch only on a difference, and report off after a failure.
		/// </summary>
		private void OnCameraPowerEvent(DataEvent<Available<bool>> e)
		{
			var controller = Commutator.Instance.Controller;
			if (controller == null)
			{
				Logger.LogInformation("No H/W I/O controller is available.");
				return;
			}
			if (!e.Data.IsEnabled)
			{
				Logger.LogInformation("H/W IO: No camera power control is available.");
				return;
			}

			var shouldPowerCameraOn = e.Data.Data;
			var task = controller.CheckCameraPower().ContinueWith(t =>
			{
				if (t.IsFaulted || t.IsCanceled)
				{
					Logger.LogError("H/W IO: failed to check state of cameras power line.");
					return Task.CompletedTask;
				}

				if (shouldPowerCameraOn == t.Result)
				{
					Logger.LogInformation(
						"H/W IO: nothing to change in cameras power line state (" + (shouldPowerCameraOn ? "ON" : "OFF") + ")");
					return Task.CompletedTask;
				}

				return shouldPowerCameraOn ? controller.EnableCameraPower() : controller.DisableCameraPower();
			}, TaskContinuationOptions.RunContinuationsAsynchronously).Unwrap();
			task.ContinueWith(
				t => { Logger.LogDebug("H/W IO: succeeded to switch cameras power line " + (shouldPowerCameraOn ? "ON" : "OFF"));},
				TaskContinuationOptions.OnlyOnRanToCompletion);
			task.ContinueWith(
				t =>
				{
					Logger.LogDebug("H/W IO: failed to switch cameras power line " + (shouldPowerCameraOn ? "ON" : "OFF"));
					e.Data = new Available<bool>(true, false);
				},
				TaskContinuationOptions.NotOnRanToCompletion);
		}
		
		/// <summary>
		/// Publishes only when GPS data is valid, the MEP succeeded, and it is not the MEP already
		/// reported. Line, number-in-line and the manual flag come from the MEP, and the time comes
		/// from GPS.
		/// </summary>
		private void CheckAndSendTakenImageMessage(
			DataEvent<GpsCaptureInfo> gpsCaptureInfoEvent,
			DataEvent<MepInfo> mepInfoEvent,
			DataEvent<TakenImageInfo> takenImageEvent)
		{
			GpsCaptureInfo gpsInfo = gpsCaptureInfoEvent.Data;
			MepInfo mepInfo = mepInfoEvent.Data;
			if (!gpsInfo.IsValid || mepInfo.Status != MepStatus.Succeeded)
			{
				Logger.LogDebug($"Won't raise TakenImage. GPS data ready: {gpsInfo.IsValid}, MEP status {mepInfo.Status}.");
				return;
			}

			// Both the GPS and MEP handlers reach this point for one capture; comparing with the
			// last reported MepInfo keeps it to one TakenImage per MEP.
			if (mepInfo.Equals(_mepInfoOfLastTakenImage))
			{
				Logger.LogDebug($"TakenImage is already sent for MEP raised at {mepInfo.When:HH:mm:ss.fff}.");
				return;
			}

			FlightLineId lineNumber = mepInfo.LineNumber;
			int numberInLine = mepInfo.NumberInLine;
			bool isManual = mepInfo.Reason == MepReason.ManualCapture;
			_mepInfoOfLastTakenImage = mepInfo;
			long utcMicroSeconds = GetUtcMicroseconds(gpsInfo);
			takenImageEvent.Data = new TakenImageInfo
			{
				GpsEventId = gpsInfo.eventId.EventId,
				UtcMicroSeconds = utcMicroSeconds,
				LineNumber = lineNumber,
				NumberInLine = numberInLine,
				IsManual = isManual
			};
		}

		/// <summary>
		/// Returns 0 for invalid data. A nonzero leap-second value updates the shared
		/// DateTimeExtensions.GpsLeapSeconds, which affects later conversions. Week 0 is replaced
		/// by the current GPS week. TimeTag 'U' selects UTC conversion; any other tag is treated as
		/// GPS time.
		/// </summary>
		private static long GetUtcMicroseconds(GpsCaptureInfo data)
		{
			if (!data.IsValid)
				return 0;
			
			if (Math.Abs(data.weeksSeconds.LeapSeconds) > double.Epsilon)
			{
				// a dirty hack rather than checking if the double is an integer
				DateTimeExtensions.GpsLeapSeconds = (ushort)data.weeksSeconds.LeapSeconds;
			}
			uint weeks = data.weeksSeconds.Weeks;
			if (weeks == 0)
			{
				// Week may have been not computed just yet.
				DateTimeExtensions.GpsWeeksAndSeconds(
					DateTimeExtensions.GpsDate.ToUniversalTime(),
					out weeks,
					out _
				);
			}

			DateTime t = data.weeksSeconds.TimeTag == 'U'
				? DateTimeExtensions.FromUtcWeeksAndSeconds(weeks, data.weeksSeconds.WeekSeconds)
				: DateTimeExtensions.FromGpsWeeksAndSeconds(weeks, data.weeksSeconds.WeekSeconds);
			return t.ToUnixMicroseconds();
		}
		
		private readonly object _openedCamerasLock = new object();
		/// <summary>
		/// Guarded by _openedCamerasLock; it is read during software capture and changed by the
		/// open and close callbacks.
		/// </summary>
		private readonly IList<IAppCamera> _openedCameras = new List<IAppCamera>(7);
		/// <summary>
		/// Keyed by camera id; entries stay after a camera closes, with speed 0.
		/// </summary>
		private readonly Dictionary<string, double> _shutterSpeeds = new Dictionary<string, double>(7);
		private DataEventSteward _steward;
		/// <summary>
		/// Belongs to the most recent hardware trigger; it is cancelled and replaced whenever a new
		/// one starts.
		/// </summary>
		private CancellationTokenSource _triggerTaskCancellation;
		/// <summary>
		/// The last MepInfo for which a TakenImage was published.
		/// </summary>
		private MepInfo _mepInfoOfLastTakenImage;
		private CameraSystemEvents _cameraEvents;
		private bool _isEnabled;
		private Action<IAppCamera> _onCameraOpened;
		private Action<IAppCamera, bool> _onCameraClosed;
		/// <summary>
		/// Derived from _shutterSpeeds, and used to size the MEP wait in hardware capture.
		/// </summary>
		private double _maxShutterSpeed;
		
		#region Singleton
		/// <summary>
		/// The constructor runs on the first read of Instance.
		/// </summary>
		private static readonly Lazy<HwControlManager> _instance = 
			new Lazy<HwControlManager>(() => new HwControlManager());
		
		/// <summary>
		/// Needs Application.Current to be App, because the I/O log is placed in its MissionFolder.
		/// It blocks on HasHardware().Result, which only logs an error if there is no hardware, and
		/// then follows controller changes.
		/// </summary>
		private HwControlManager()
		{
			var log = new ApplicationLog("IOLog",
				((App)System.Windows.Application.Current).MissionFolder,
				"IOLog.txt");
			log.LogInformation("****************************************");
			log.LogInformation("******        I/O LOG START         ****");
			log.LogInformation("****************************************");
			// Information messages, and errors that carry an exception, go to the I/O log. Errors
			// without an exception and all other levels go to the main Logger.
			Commutator.Logger = (l, s, ex) =>
			{
				switch (l)
				{
					case LogLevel.Information: log.LogInformation(s);break;
					case LogLevel.Error: {
						if (ex != null)
						{
							log.LogError($"{s} {ex}");
						}
						else
						{
							Logger.LogError(s);
						}
					}; break;
					default: Logger.LogInformation(s); break;
				}
			};
			Commutator com = Commutator.Instance;
			if (com.Controller == null || !com.Controller.HasHardware().Result)
			{
				Logger.LogError("H/W IO control is unavailable.");
			}
			
			com.PropertyChanged += OnControllerChanged;
		}

		public static IHwControlManager Instance => _instance.Value;
		#endregion
	}
}
