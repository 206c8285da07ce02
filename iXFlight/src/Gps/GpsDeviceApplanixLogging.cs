/*
 * Records the raw Applanix byte stream to disk, using the read thread and port handling of
 * GpsDeviceApplanixBinary. Each buffer the base reader hands to GetMessage is appended to two
 * optional binary logs. The event group's logging tick is refreshed only after both writes
 * succeed.
 */
using System;
using System.Linq;
using P1Infrastructure.Logging;
using iXFlight.EventGroups;

namespace iXFlight.Gps
{
	class GpsDeviceApplanixLogging : GpsDeviceApplanixBinary
	{
		private BinaryLog _gpsDataLog;
		private BinaryLog _gpsDataFullLog;

		public GpsDeviceApplanixLogging(GpsDataEventGroup dataEventGroup, 
			ApplicationLog gpsLog, ApplicationLog gpsRawLog,
			BinaryLog gpsDataLog, BinaryLog gpsDataFullLog)
			: base(dataEventGroup, gpsLog, gpsRawLog)
		{
			_gpsDataLog = gpsDataLog;
			_gpsDataFullLog = gpsDataFullLog;
		}


		public override void Terminate()
		{
			// Clearing the flag first lets the read loop exit on its next check; the interrupt
			// wakes a thread blocked in a port read, and Join waits for it to finish.
			_isRunning = false;

			if (_gpsDeviceReadThread != null)
			{
				if (_port?.IsInterruptable ?? false)
				{
					_gpsDeviceReadThread?.Interrupt();
				}
				_gpsDeviceReadThread?.Join();
			}
		}

		public override void EnableDevice()
		{
			StartDeviceThread("GpsApplanixLoggingReadThread");
		}

		public override EventGroups.GpsDevice GetDeviceType()
		{
			return EventGroups.GpsDevice.ApplanixLogging;
		}

		protected override void GetMessage(byte[] buffer, int bufferSize)
		{
			DateTime now = DateTime.Now;

			try
			{
				_gpsDataLog?.Write(buffer, bufferSize);
				_gpsDataFullLog?.Write(buffer, bufferSize);

				// Not reached when a write throws, so a stale tick shows that logging has stopped.
				_gpsDataEventGroup.GpsLoggingTicks.Data = DateTime.Now.Ticks;
			}
			catch
			{
				_gpsLog.LogWarning("GPS Applanix Logging: Cannot write data to file");
			}
		}
	}
}
