/*
 * Parses Applanix NMEA sentences on the device thread and folds event-triggered data into the
 * shared capture record. ProcessMessage routes by the first field: PAPLEVT and the EVNT1PA/EVNT2PA
 * sentences go to ProcessEventBasedMessage, PTNL,EVT goes to ProcessEvtMessage, other PTNL
 * sentences are dropped, and the rest go to the base NMEA parser. Both event handlers start from
 * the last valid capture, overwrite the parts they can parse, and stamp each part with the arrival
 * time, or zero on failure, before publishing.
 */
using System;
using System.Linq;
using System.Diagnostics;
using P1Infrastructure.Logging;
using iXFlight.EventGroups;

namespace iXFlight.Gps
{
	class GpsDeviceApplanixNmea : GpsDeviceNmea
	{
		public GpsDeviceApplanixNmea(GpsDataEventGroup dataEventGroup, ApplicationLog gpsLog, ApplicationLog gpsRawLog, bool isForGsof)
			: base(dataEventGroup, gpsLog, gpsRawLog, isForGsof)
		{
		}

		public override void EnableDevice()
		{
			StartDeviceThread("GpsApplanixNmeaThread");
		}

		public override EventGroups.GpsDevice GetDeviceType()
		{
			return EventGroups.GpsDevice.ApplanixNmea;
		}

		protected override void ProcessMessage(string msgStr)
		{
			int startCommaPos = msgStr.IndexOf(",");
			if (startCommaPos < 0)
				return;

			// The ID is the text before the first comma, for example "$PAPLEVT"; Contains
			// tolerates the leading "$".
			string msgId = msgStr.Substring(0, startCommaPos);

			if (msgId.Contains("PAPLEVT"))
			{
				ProcessEventBasedMessage(msgStr, true);
			}
			else if (msgId.Contains("EVNT1PA") || msgId.Contains("EVNT2PA")) // GAPPS
			{
				ProcessEventBasedMessage(msgStr, false);
			}
			else if (msgId.Contains("PTNL"))
			{
				int commaPos = msgStr.IndexOf(",", startCommaPos + 1);
				if (commaPos < 0)
					return;

				// PTNL carries its subtype in the second field, so "$PTNL,EVT,..." yields "EVT".
				msgId = msgStr.Substring(startCommaPos + 1, commaPos - startCommaPos - 1);
				if (msgId.Contains("EVT"))
				{
					ProcessEvtMessage(msgStr);
				}
			}
			else
			{
				base.ProcessMessage(msgStr);
			}

			// Skipped by the early returns, so sentences without the expected commas do not
			// refresh the NMEA timestamp.
			_gpsDataEventGroup.NmeaTimeStampTicks.Data = DateTime.Now.Ticks;
		}

		/// <summary>
		/// PAPLEVT (isGeoSeparation true) has geoid separation in fields 10–11 and attitude in
		/// 12–14; the EVNT sentences have no geoid field, and their attitude is in fields 10–12.
		/// </summary>
		protected void ProcessEventBasedMessage(string msgStr, bool isGeoSeparation)
		{
			DateTime now = DateTime.Now;

			string[] msgParts = msgStr.Split(',');

			GpsCaptureInfo captureInfo = new GpsCaptureInfo();

			// Get last saved Gps Capture Info to fill lat/long fields (velocity components are not
			// available in Applanix PAPLEVT NMEA messages)
			if (_gpsDataEventGroup.Capture.Data.IsValid)
			{
				// Starting from the previous capture keeps the values of parts this message cannot
				// supply or fails to parse.
				captureInfo = _gpsDataEventGroup.Capture.Data;
			}

			// Time
			try
			{
				captureInfo.weeksSeconds.WeekSeconds = double.Parse(msgParts[1], _culture);
				captureInfo.weeksSeconds.TimeTag = Char.Parse(msgParts[2]);

				captureInfo.weeksSeconds.TimeStampTicks = now.Ticks;
			}
			catch
			{
				_gpsLog.LogWarning("{0} process: wrong time data", msgParts[0]);
				// A zero timestamp marks a part as not refreshed by this message; a short message
				// throws on indexing and also lands here.
				captureInfo.weeksSeconds.TimeStampTicks = 0;
			}

			// Event ID
			try
			{
				captureInfo.eventId.EventId = uint.Parse(msgParts[3]);

				captureInfo.eventId.TimeStampTicks = now.Ticks;
			}
			catch
			{
				_gpsLog.LogWarning("{0} process: wrong event ID data", msgParts[0]);
				captureInfo.eventId.TimeStampTicks = 0;
			}

			// PAPLEVT
			//	$PAPLEVT, wwwwww.sss, a, uuuuuu, ddmm.mmmmmmm, a, dddmm.mmmmmmm, a, hhhhh.hh, M, x.x, M, rrr.rrr, ppp.ppp, yyy.yyy*hh<CR><LF>

			// Position
			try
			{
				Double latitude;
				ParseLatitudeOrLongitude(msgParts[4], msgParts[5], out latitude);
				Double longitude;
				ParseLatitudeOrLongitude(msgParts[6], msgParts[7], out longitude);

				captureInfo.position.Latitude = latitude;
				captureInfo.position.Longitude = longitude;

				// Latitude and longitude are already stored before the unit check, but the
				// position timestamp stays zero unless field 9 is "M".
				if (msgParts[9] == "M")
				{
					captureInfo.position.Altitude = double.Parse(msgParts[8], _culture);

					captureInfo.position.TimeStampTicks = now.Ticks;
				}
				else
				{
					_gpsLog.LogWarning("{0} process: wrong position data", msgParts[0]);
					captureInfo.position.TimeStampTicks = 0;
				}
			}
			catch
			{
				_gpsLog.LogWarning("{0} process: wrong position data", msgParts[0]);
				captureInfo.position.TimeStampTicks = 0;
			}

			// Geoid
			try
			{
				// For EVNT sentences this block does nothing, so the geoid keeps its previous
				// value and timestamp.
				if (isGeoSeparation)
				{
					if (msgParts[11] == "M")
					{
						captureInfo.geoid.HeightOfGeoid = double.Parse(msgParts[10], _culture);

						captureInfo.geoid.TimeStampTicks = now.Ticks;
					}
					else
					{
						_gpsLog.LogWarning("{0} process: wrong geoid data", msgParts[0]);
						captureInfo.geoid.TimeStampTicks = 0;
					}
				}
			}
			catch
			{
				_gpsLog.LogWarning("{0} process: wrong geoid data", msgParts[0]);
				captureInfo.geoid.TimeStampTicks = 0;
			}

			// Attitude
			try
			{
				if (isGeoSeparation)
				{
					captureInfo.attitude.Roll = double.Parse(msgParts[12], _culture);
					captureInfo.attitude.Pitch = double.Parse(msgParts[13], _culture);
					captureInfo.attitude.Heading = double.Parse(msgParts[14], _culture);
				}
				else
				{
					captureInfo.attitude.Roll = double.Parse(msgParts[10], _culture);
					captureInfo.attitude.Pitch = double.Parse(msgParts[11], _culture);
					captureInfo.attitude.Heading = double.Parse(msgParts[12], _culture);
				}

				captureInfo.attitude.TimeStampTicks = now.Ticks;
			}
			catch
			{
				_gpsLog.LogWarning("{0} process: wrong attitude data", msgParts[0]);
				captureInfo.attitude.TimeStampTicks = 0;
			}

			// Set even when every part failed; readers must check the per-part timestamps.
			captureInfo.IsValid = true;

			_gpsDataEventGroup.Capture.Data = captureInfo;
		}

		/// <summary>
		/// Process $PTNL,EVT message. Get UTC week ant seconds and event ID.
		/// </summary>
		/// <param name="msgStr"> Message string.</param>
		/// <returns> True if success, false otherwise.</returns>
		protected bool ProcessEvtMessage(string msgStr)
		{
			DateTime now = DateTime.Now;

			string[] msgParts = msgStr.Split(',');

			GpsCaptureInfo captureInfo = new GpsCaptureInfo();

			// Get last saved Gps Capture Info to fill lat/long fields (velocity components are not
			// available in Applanix PAPLEVT NMEA messages)
			if (_gpsDataEventGroup.Capture.Data.IsValid)
			{
				captureInfo = _gpsDataEventGroup.Capture.Data;
			}

			// Event ID
			try
			{
				// Event ID is field 4 of $PTNL,EVT.
				captureInfo.eventId.EventId = uint.Parse(msgParts[4]);

				captureInfo.eventId.TimeStampTicks = now.Ticks;
			}
			catch
			{
				_gpsLog.LogWarning("PTNL,EVT process: wrong event ID data");
				captureInfo.eventId.TimeStampTicks = 0;
			}
			// Time
			try
			{
				// Field 2 is hhmmss.ss; a string shorter than four characters throws and is caught
				// below.
				byte hrs = byte.Parse(msgParts[2].Substring(0, 2));
				byte mins = byte.Parse(msgParts[2].Substring(2, 2));
				double secs = double.Parse(msgParts[2].Substring(4), _culture);
				captureInfo.weeksSeconds.Weeks = ushort.Parse(msgParts[5]);
				// Field 6 is taken as whole days into the week: "123015.50" with field 6 = "3"
				// gives 3*86400 + 12*3600 + 30*60 + 15.5 = 304215.5 seconds.
				captureInfo.weeksSeconds.WeekSeconds = double.Parse(msgParts[6], _culture) * 24 * 60 * 60 + 
					hrs * 60 * 60 + mins * 60 + secs;
				captureInfo.weeksSeconds.TimeTag = Char.Parse("U");

				captureInfo.weeksSeconds.TimeStampTicks = now.Ticks;
			}
			catch
			{
				_gpsLog.LogWarning("PTNL,EVT process: wrong time data");
				captureInfo.weeksSeconds.TimeStampTicks = 0;
			}

			captureInfo.IsValid = true;

			_gpsDataEventGroup.Capture.Data = captureInfo;

			// True on every path, and ProcessMessage ignores it; failures show only as zero
			// timestamps.
			return true;
		}
	}
}
