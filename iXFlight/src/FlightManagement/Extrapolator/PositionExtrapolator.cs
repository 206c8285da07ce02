/*
 * Turns GPS position, attitude and speed events into the own-ship position, heading, speed and
 * vertical speed values of the flight control event group. By default, each incoming GPS event
 * republishes the latest samples directly. After StartExtrapolation, a background thread runs
 * about every 20 ms. It moves the last received position forward by speed times the time since
 * that position arrived, and publishes the values on a rotating counter schedule. For real GPS
 * devices, a 400 ms timer also derives the turn rate. StopExtrapolation, also called on
 * termination, stops both and returns to direct publishing.
 */
using EngineUtils;
using SolviZa;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using System;
using System.Threading;
using System.Windows.Threading;
using iXFlight.EventGroups;

namespace iXFlight.FlightManagement.Extrapolator
{
	internal class PositionExtrapolator : IDataEventHandler
	{
		private readonly GpsDataEventGroup _gpsDataEventGroup;
		private readonly MountDataEventGroup _mountDataEventGroup;
		private readonly FlightControlEventGroup _flightControlEventGroup;

		private bool _stopPositionThread;
		private Thread _thread;
		private Timer _turnTimer;
		private readonly DataEventDispatcher _dataEventDispatcher;

		private enum EventID
		{
			kGpsPosition = 1,
			kGpsAttitude,
			kGpsSpeed
		};

		/// <summary>
		/// Stays true until a position event arrives after StartExtrapolation, so the thread
		/// publishes nothing from old or default samples.
		/// </summary>
		private bool _waitForPosition = true;
		/// <summary>
		/// False only between StartExtrapolation and StopExtrapolation. While true, HandleDataEvent
		/// publishes each event directly.
		/// </summary>
		private volatile bool _withoutExtrapolation = true;

		private GpsPosition _gpsPosition;
		private GpsAttitude _gpsAttitude;
		private GpsSpeed _gpsSpeed;
		/// <summary>
		/// Arrival time, in DateTime.Now ticks, of the latest position, attitude or speed event. It
		/// is published as GpsTimeStamp.
		/// </summary>
		private long _stamp;
		/// <summary>
		/// Arrival time of the latest position event only. The extrapolated distance is measured
		/// from this time.
		/// </summary>
		private long _positionStamp;

		private long _previousTimeStamp;
		private double _prevHeading;
		/// <summary>
		/// Incremented for each published extrapolated position. Its parity, and multiples of 4,
		/// decide which other values go out on that pass.
		/// </summary>
		private int _positionCounter;

		public PositionExtrapolator(GpsDataEventGroup gpsDataGroup, FlightControlEventGroup flightControlGroup,
			MountDataEventGroup mountDataEventGroup)
		{
			_gpsDataEventGroup = gpsDataGroup;
			_flightControlEventGroup = flightControlGroup;
			_mountDataEventGroup = mountDataEventGroup;
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

			_gpsDataEventGroup.Position.Subscribe(_dataEventDispatcher, (int)EventID.kGpsPosition);
			_gpsDataEventGroup.Attitude.Subscribe(_dataEventDispatcher, (int)EventID.kGpsAttitude);
			_gpsDataEventGroup.Speed.Subscribe(_dataEventDispatcher, (int)EventID.kGpsSpeed);

			// Makes sure the thread and the timer are stopped when the application terminates.
			Termination.OnTerminate += Terminate;
		}

		public void StartExtrapolation()
		{
			_waitForPosition = true;
			_withoutExtrapolation = false;

			// A second start only resets the flags and logs a warning. The running thread keeps
			// going.
			if (_thread != null)
			{
				Logger.LogWarning("Extrapolator started while already running");
			}
			else
			{
				_stopPositionThread = false;
				_thread = new Thread(ThreadMain)
				{
					Name = "Extrapolator", IsBackground = true, Priority = ThreadPriority.Highest
				};
				_thread.Start();
			}

			// Simulator and AutoPilot sources get no turn-rate timer. The timer fires at once and
			// then every 400 ms on a thread-pool thread.
			if (_flightControlEventGroup.GpsDeviceType.Data != GpsDevice.Simulator &&
				_flightControlEventGroup.GpsDeviceType.Data != GpsDevice.AutoPilot)
			{
				_turnTimer = new Timer(UpdateAircraftTurnRate, null, 0, 400); 
			}
		}

		private void ThreadMain()
		{
			Logger.LogDebug("Position Extrapolator started");
			var lastCall = DateTime.Now;
			while (!_stopPositionThread)
			{
				// lastCall is taken after each update, so took covers only the time since that
				// update ended. Each pass therefore sleeps close to the full 20 ms, and a cycle is
				// that sleep plus the update.
				var took = (DateTime.Now - lastCall).TotalMilliseconds;
				var remainingMs = 20 - took; // delay to ~20ms
				if (remainingMs > 1)
				{
					Thread.Sleep((int) remainingMs);
				}
				else
				{
					Logger.LogDebug($"Extrapolator came too late with {-remainingMs:F2}Ms");
				}

				UpdateAircraftPosition();
				lastCall = DateTime.Now;
			}

			Logger.LogDebug("Position Extrapolator stopped");
		}

		private void Terminate()
		{
			StopExtrapolation();
		}

		public void StopExtrapolation()
		{
			_waitForPosition = true;
			_withoutExtrapolation = true;

			if (_thread != null)
			{
				_stopPositionThread = true;
				// Join waits for the current pass, including a sleep of up to 20 ms, before the
				// thread reference is dropped.
				_thread?.Join();
				_thread = null;
			}

			if (_turnTimer != null)
			{
				_turnTimer.Dispose();
				_turnTimer = null;
			}
		}

		private void UpdateAircraftPositionWithoutExtrapolation()
		{
			if (_withoutExtrapolation)
			{
				// Reads the event group values rather than the cached fields, so all three are
				// current whichever event triggered the call.
				GpsPosition gpsPosition = _gpsDataEventGroup.Position.Data;
				GpsSpeed gpsSpeed = _gpsDataEventGroup.Speed.Data;
				GpsAttitude gpsAttitude = _gpsDataEventGroup.Attitude.Data;
				MountAngles mountAngles = _mountDataEventGroup.Angles.Data;

				// Roll is corrected by subtracting the mount roll, while pitch and heading are
				// used unchanged.
				Position position = new Position
				{
					Latitude = gpsPosition.Latitude,
					Longitude = gpsPosition.Longitude,
					Altitude = gpsPosition.Altitude,
					Yaw = gpsAttitude.Heading,
					Roll = gpsAttitude.Roll - mountAngles.Roll,
					Pitch = gpsAttitude.Pitch
				};

				var timeStamp = DateTime.Now.Ticks;
				_flightControlEventGroup.OwnShipExtrapolatedPosition.Data = new PositionWithTimeStamp
				{
					Position = position,
					TimeStamp = timeStamp,
					GpsTimeStamp = _stamp,
					Count = _positionCounter++,
				};
				
				_flightControlEventGroup.OwnShipPosition.Data = position;
				_flightControlEventGroup.OwnShipSpeed.Data = new Knots(gpsSpeed.GroundSpeed).MetersPerSecondValue;
				// Brings tracks from -360 upward into 0 to 360, e.g. -10 becomes 350 and 370
				// becomes 10.
				_flightControlEventGroup.OwnShipHeading.Data = (gpsSpeed.GroundTrack + 360) % 360;
				_flightControlEventGroup.OwnShipVerticalSpeed.Data = gpsSpeed.VerticalSpeed;
			}
		}

		private void UpdateAircraftPosition()
		{
			if (_waitForPosition)
			{
				return;
			}

			long timeStamp = System.DateTime.Now.Ticks;
			// Time since the last GPS position message, from which the position is extrapolated.
			long elapsed = timeStamp - _positionStamp;
			var timeSpan = new TimeSpan(elapsed);

			MountAngles mountAngles = _mountDataEventGroup.Angles.Data;

			Position position = new Position
			{
				Latitude = _gpsPosition.Latitude,
				Longitude = _gpsPosition.Longitude,
				Altitude =  _gpsPosition.Altitude,
				Pitch = _gpsAttitude.Pitch,
				Roll = _gpsAttitude.Roll - mountAngles.Roll,
				Yaw = _gpsAttitude.Heading,
			};

			// Example: a ground speed worth 50 m/s and 40 ms since the last position give 2 m.
			// This distance is passed with the ground track to CalculatePointWithDisplacement.
			double distance = new Knots(_gpsSpeed.GroundSpeed).MetersPerSecondValue *
				timeSpan.TotalSeconds;

			var extrapolatedPosition = MathExtended.CalculatePointWithDisplacement(position,
				_gpsSpeed.GroundTrack, distance);

			_flightControlEventGroup.OwnShipExtrapolatedPosition.Data = new PositionWithTimeStamp
			{
				Position = extrapolatedPosition,
				TimeStamp = timeStamp,
				GpsTimeStamp = _stamp,
				Count = _positionCounter++,
			};
			// Count took the value from before the increment. On the ~50 Hz loop, position goes
			// out on odd counts and heading on even ones, about 25 Hz each, and the speeds on
			// every fourth pass.
			if (_positionCounter % 2 == 1)
			{
				_flightControlEventGroup.OwnShipPosition.Data = extrapolatedPosition;
			}

			if (_positionCounter % 2 == 0)
			{
				_flightControlEventGroup.OwnShipHeading.Data = (_gpsSpeed.GroundTrack + 360) % 360; // update at 25Hz, from signal: 50Hz
			}

			if (_positionCounter % 4 == 0)
			{
				double metersPerSecond = new Knots(_gpsSpeed.GroundSpeed).MetersPerSecondValue;
				_flightControlEventGroup.OwnShipSpeed.Data = metersPerSecond;
				_flightControlEventGroup.OwnShipVerticalSpeed.Data = _gpsSpeed.VerticalSpeed; // update at 12Hz, from signal: 25Hz
			}
		}

		private void UpdateAircraftTurnRate(object stateInfo)
		{
			// The difference is wrapped into [-180, 180), so a track crossing 0/360 gives a small delta.
			var headingDelta = _gpsDataEventGroup.Speed.Data.GroundTrack - _prevHeading;
			// Example: previous track 350 and current track 10 give -340, and (-340 + 540) % 360 -
			// 180 = 20.
			headingDelta = ((headingDelta % 360) + 540) % 360 - 180;
			
			// Elapsed time comes from the GPS position timestamps, not the timer period, so it
			// reflects how far apart the two position samples were.
			var timespan = new TimeSpan(_gpsDataEventGroup.Position.Data.TimeStampTicks - _previousTimeStamp);
			double deltaTime = timespan.TotalMilliseconds;

			// Normalize the delta to a per second basis
			double turnRate = headingDelta * (1000 / deltaTime);
			// Example: 20 degrees over 400 ms gives 50 degrees per second. Under 10 ms, the method
			// returns before _previousTimeStamp is updated, so the next call measures from the
			// older sample.
			if (deltaTime < 10)
			{
				// Prevent very short update times, set turnRate to last value.
				return;
			}

			// _prevHeading moves only when a change is seen, so small changes add up until they
			// pass the threshold. The time stamp moves on every accepted call.
			if (Math.Abs(headingDelta) > 0.001)
			{
				_flightControlEventGroup.OwnShipTurnRate.Data = turnRate;
				_flightControlEventGroup.IsOwnShipTurning.Data = true;
				_prevHeading = _gpsDataEventGroup.Speed.Data.GroundTrack;
			}
			else
			{
				_flightControlEventGroup.IsOwnShipTurning.Data = false;
			}

			_previousTimeStamp = _gpsDataEventGroup.Position.Data.TimeStampTicks;
		}

		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			switch ((EventID)clientId)
			{
				case EventID.kGpsPosition:
					// The first position after a start releases the thread. Its arrival time, not
					// its GPS timestamp, becomes the extrapolation origin.
					_waitForPosition = false;
					_gpsPosition = _gpsDataEventGroup.Position.Data;
					_stamp = System.DateTime.Now.Ticks;
					_positionStamp = _stamp;
					if (_withoutExtrapolation)
					{
						UpdateAircraftPositionWithoutExtrapolation();
					}
					break;

				case EventID.kGpsAttitude:
					_gpsAttitude = _gpsDataEventGroup.Attitude.Data;
					_stamp = System.DateTime.Now.Ticks;
					if (_withoutExtrapolation)
					{
						UpdateAircraftPositionWithoutExtrapolation();
					}
					break;

				case EventID.kGpsSpeed:
					_gpsSpeed = _gpsDataEventGroup.Speed.Data;
					_stamp = System.DateTime.Now.Ticks;
					if (_withoutExtrapolation)
					{
						UpdateAircraftPositionWithoutExtrapolation();
					}
					break;
			}
		}

		/// <summary>
		/// Makes a one-off extrapolation for callers, using fresh position and speed but the cached
		/// attitude. Elapsed time is DateTime.Now ticks minus the position's own TimeStampTicks, so
		/// both must use the same clock. Count is left unset in the result.
		/// </summary>
		public PositionWithTimeStamp GetCurrentExtrapolatedPosition(bool print = false)
		{
			// Get latest flight data
			GpsPosition gpsPosition = _gpsDataEventGroup.Position.Data;
			GpsSpeed gpsSpeed = _gpsDataEventGroup.Speed.Data;
			MountAngles mountAngles = _mountDataEventGroup.Angles.Data;
			
			var now = DateTime.Now.Ticks;
			long elapsed = now - gpsPosition.TimeStampTicks; //timestamps delta in ticks.
			var timeSpan = new TimeSpan(elapsed);

			var position = new Position
			{
				Latitude = gpsPosition.Latitude,
				Longitude = gpsPosition.Longitude,
				Altitude = gpsPosition.Altitude,
				Pitch = _gpsAttitude.Pitch,
				Roll = _gpsAttitude.Roll - mountAngles.Roll,
				Yaw = _gpsAttitude.Heading,
			};
			double distance = new Knots(gpsSpeed.GroundSpeed).MetersPerSecondValue *
				timeSpan.TotalSeconds;

			var extrapolatedPosition = MathExtended.CalculatePointWithDisplacement(position, gpsSpeed.GroundTrack, distance);
			// With print set, it logs longitude before latitude for both points, then the distance
			// and the raw ground speed.
			if (print)
			{
				Logger.LogInformation("GetCurrentExtrapolatedPosition  ({0:0.0000000};{1:0.0000000}) -> ({2:0.0000000};{3:0.0000000})  distance={4:0.000} Speed={5:0.000} ",
					position.Longitude, position.Latitude,
					extrapolatedPosition.Longitude, extrapolatedPosition.Latitude,
					distance, gpsSpeed.GroundSpeed);
			}
			return new PositionWithTimeStamp
				{Position = extrapolatedPosition, TimeStamp = now, GpsTimeStamp = _stamp};
		}
	}
}
