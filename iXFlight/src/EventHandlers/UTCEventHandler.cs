/*
 * Publishes a UtcTime to the UTC event once at construction from the PC clock, then every second
 * from a DispatcherTimer. Each tick starts from the PC clock and overrides parts of it with GPS
 * time, date, or week-and-seconds data. A GPS value is used only when its TimeStampTicks changed
 * since the previous tick, and the result records which source won. HandleDataEvent is empty and
 * nothing is subscribed, so all inputs are read by polling.
 */
using System;
using EngineUtils;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System.Windows.Threading;

namespace iXFlight.EventHandlers
{

	internal struct UtcTime
	{
		public UtcSource Source { get; set; }
		public DateTime Time { get; set; }

	}

	internal class UTCEventHandler : IDataEventHandler
	{
		private enum EventId
		{
			kTimeEvent = 0,
			kDateEvent,
			kweeksAndSecondEvent
		}

		private DataEventDispatcher _dataEventDispatcher;

		private DataEvent<GpsTime> _timeEvent;
		private DataEvent<GpsDate> _dateEvent;
		private DataEvent<GpsWeeksAndSeconds> _weeksAndSecondsEvent;
		
		private DataEvent<UtcTime> _utcTimeEvent;

		/// <summary>
		/// Last samples seen. A tick uses a GPS value only when its TimeStampTicks differs from the
		/// one stored here.
		/// </summary>
		private GpsTime _lastTime;
		private GpsDate _lastDate;
		private GpsWeeksAndSeconds _lastWeekAndSeconds;

		/// <summary>
		/// Remaining qualifying ticks for which week-and-seconds data still counts as live after
		/// its last change.
		/// </summary>
		private int _receivingWeeksAndSecondsCount = 0;

		public UTCEventHandler(
			DataEvent<GpsTime> timeEvent,
			DataEvent<GpsDate> dateEvent,
			DataEvent<GpsWeeksAndSeconds> weeksAndSecondsEvent,
			DataEvent<UtcTime> utcTimeEvent
			)
		{
			_timeEvent = timeEvent;
			_dateEvent = dateEvent;
			_weeksAndSecondsEvent = weeksAndSecondsEvent;
			_utcTimeEvent = utcTimeEvent;
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Send);

			// Seeding from current data means values present before construction are not treated
			// as new on the first tick.
			_lastDate = _dateEvent.Data;
			_lastTime = _timeEvent.Data;


			UpdateFromPC();

			var timer = new DispatcherTimer();
			timer.Tick += OnTimeout;
			timer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
			timer.Start();
		}

		private void OnTimeout(object sender, EventArgs e)
		{
			UpdateUtcTime();
		}


		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
		}


		private void UpdateUtcTime()
		{
			UtcTime result = new UtcTime();
			result.Source = UtcSource.UtcSourcePC;
			result.Time = DateTime.UtcNow;
			try
			{
				var nextTime = _timeEvent.Data;
				if (nextTime.TimeStampTicks != _lastTime.TimeStampTicks)
				{
					_lastTime = nextTime;
					
					if (nextTime.TimeStampTicks != 0)
					{
						// Keeps the PC date and takes the GPS hours, minutes and seconds, with the
						// seconds floored, so 12:34:56.7 becomes 12:34:56.
						result.Time = new DateTime(result.Time.Year, result.Time.Month, result.Time.Day, (int)nextTime.Hours, (int)nextTime.Minutes, (int)Math.Floor(nextTime.Seconds));
						result.Source = UtcSource.UtcSourceGpsTime;
					}
				}
			
				var nextDate = _dateEvent.Data;
				if (nextDate.TimeStampTicks != _lastDate.TimeStampTicks)
				{
					_lastDate = nextDate;
					
					if (nextDate.TimeStampTicks != 0)
					{
						// Applied even when the time was not updated this tick. The result can
						// then carry a GPS date with PC time while Source stays UtcSourcePC.
						result.Time = new DateTime((int)nextDate.Year, (int)nextDate.Month, (int)nextDate.Day, result.Time.Hour, result.Time.Minute, result.Time.Second);
					}
				}

				// Runs only on ticks where fresh GPS time arrived, so the countdown below advances
				// only on those ticks.
				if(result.Source != UtcSource.UtcSourcePC)
				{
					var nextWeeksAndSeconds = _weeksAndSecondsEvent.Data;
					if (nextWeeksAndSeconds.TimeStampTicks != _lastWeekAndSeconds.TimeStampTicks)
					{
						// A change sets the counter to 10. Each later qualifying tick without a
						// change subtracts one, and once it reaches 0 the plain GPS time is kept.
						_receivingWeeksAndSecondsCount = 10;
					}
					else if(_receivingWeeksAndSecondsCount > 0)
					{
						_receivingWeeksAndSecondsCount--;
					}

					if(_receivingWeeksAndSecondsCount > 0)
					{
						result.Source = UtcSource.UtcSourceGpsWeekSeconds;
						result.Time = DateTimeExtensions.FromUtcWeeksAndSeconds((uint)nextWeeksAndSeconds.Weeks, nextWeeksAndSeconds.WeekSeconds);
					}
					_lastWeekAndSeconds = nextWeeksAndSeconds;
				}
			}
			catch (Exception e)
			{
				// An out-of-range component, such as hour 24 or month 0, throws here. The partly
				// built result is still published below.
				Logger.LogWarning("Unexpected date time format", e);
			}
			_utcTimeEvent.Data = result;
		}

		private void UpdateFromPC()
		{
			var time = DateTime.UtcNow;
			var result = new UtcTime();
			result.Source = UtcSource.UtcSourcePC;
			result.Time = time;
			_utcTimeEvent.Data = result;
		}
	}
}
