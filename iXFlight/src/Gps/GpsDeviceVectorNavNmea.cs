namespace iXFlight.Gps
{
  using System;
  using System.Diagnostics;
  using System.Linq;
  using iXFlight.EventGroups;
  using P1Infrastructure.Logging;

  /// <summary>
  /// VectorNav NMEA device processing class.
  /// </summary>
  internal class GpsDeviceVectorNavNmea : GpsDeviceNmea
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="GpsDeviceVectorNavNmea"/> class.
    /// </summary>
    /// <param name="dataEventGroup">the GPS data event group</param>
    /// <param name="gpsLog">the GPS log</param>
    /// <param name="gpsRawLog">the raw GPS log</param>
    public GpsDeviceVectorNavNmea(GpsDataEventGroup dataEventGroup, ApplicationLog gpsLog, ApplicationLog gpsRawLog)
      : base(dataEventGroup, gpsLog, gpsRawLog, false)
    {
    }

    /// <summary>
    /// Enable the device.
    /// </summary>
    public override void EnableDevice()
    {
      /// create new processing thread
      this.StartDeviceThread("GpsVectorNavNmeaThread");
    }

    /// <summary>
    /// Get the device type.
    /// </summary>
    /// <returns>the GPS device type</returns>
    public override EventGroups.GpsDevice GetDeviceType()
    {
      return EventGroups.GpsDevice.VectorNavNmea;
    }

    /// <summary>
    /// Process GPS NMEA message.
    /// </summary>
    /// <param name="msgStr">the GPS message string</param>
    protected override void ProcessMessage(string msgStr)
    {
      int indexFirstComma = msgStr.IndexOf(",");
      // Text with no comma cannot be an NMEA sentence and is dropped without updating the NMEA
      // time stamp.
      if (indexFirstComma < 0)
      {
        return;
      }

      // Only the header before the first comma is checked, so a "VNINS" appearing in a later field
      // never selects this path.
      if (msgStr.Substring(0, indexFirstComma).Contains("VNINS"))
      {
        this.ProcessVninsMessage(msgStr);
      }
      else
      {
        base.ProcessMessage(msgStr);
      }

      // This is stamped after both the VNINS path and the standard path, so it records the arrival
      // of any sentence that contains a comma.
      this._gpsDataEventGroup.NmeaTimeStampTicks.Data = DateTime.Now.Ticks;
    }

    /// <summary>
    /// Process VectorNav combined message.
    /// Example:
    /// $VNINS,213137.60,1,1977,60.441868,22.454472,37.800,334.61,0.083,-0.019,0.564,-1.854,-0.196,0.310,1.161,-0.048*52
    /// 
    /// Fields:
    ///   1    - Message ID.
    ///   2    - UTC time. hh is hours, mm is minutes, and ss.ss is seconds.
    ///   3    - Weeks.
    ///   4    - Seconds.
    ///   5    - Yaw. Vehicle body heading angle at output time.
    ///   6    - Pitch. Vehicle body pitch angle at output time.
    ///   7    - Roll. Vehicle body roll angle at output time.
    ///   8    - Latitude. Vehicle latitude at output time.
    ///   9    - Longitude. Vehicle longitude at output time.
    ///   10   - Altitude. Vehicle altitude at output time.
    ///   11   - NED velocity north.
    ///   12   - NED velocity east.
    ///   13   - NED velocity down.
    /// </summary>
    /// <param name="msgStr">the GPS VNINS message string</param>
    protected void ProcessVninsMessage(string msgStr)
    {
      // set data capture time
      DateTime curTime = DateTime.Now;

      // split the input string
      string[] message = msgStr.Split(',');

      // All parts start from default values, so a part whose parse fails keeps zeros apart from
      // the stale marker.
      iXFlight.EventGroups.GpsCaptureInfo gpsData = default(iXFlight.EventGroups.GpsCaptureInfo);

      // get weeks seconds data
      try
      {
        // Index 1 is the UTC time field of the sentence, so WeekSeconds takes the time-of-day
        // value rather than the seconds-of-week field.
        gpsData.weeksSeconds.WeekSeconds = double.Parse(message[1], _culture);
        gpsData.weeksSeconds.Weeks = ushort.Parse(message[2]);
        gpsData.weeksSeconds.TimeTag = char.Parse("G");
        gpsData.weeksSeconds.TimeStampTicks = curTime.Ticks;
      }
      catch
      {
        // Any parse failure, including a sentence too short for this index, is caught here, and a
        // zero time stamp marks this part as stale. The other parts are still published.
        this._gpsLog.LogWarning("VNINS process: wrong time data");
        gpsData.weeksSeconds.TimeStampTicks = 0;
      }

      // get attitude data
      try
      {
        // Heading, pitch and roll are read from indices 4 to 6 in that order.
        gpsData.attitude.Heading = double.Parse(message[4], _culture);
        gpsData.attitude.Pitch = double.Parse(message[5], _culture);
        gpsData.attitude.Roll = double.Parse(message[6], _culture);
        gpsData.attitude.TimeStampTicks = curTime.Ticks;
      }
      catch
      {
        this._gpsLog.LogWarning("VNINS process: wrong attitude data");
        gpsData.attitude.TimeStampTicks = 0;
      }

      // get position data
      try
      {
        // Position comes from indices 7 to 9 of the split array, because index 0 holds the
        // "$VNINS" id.
        gpsData.position.Latitude = double.Parse(message[7], _culture);
        gpsData.position.Longitude = double.Parse(message[8], _culture);
        gpsData.position.Altitude = double.Parse(message[9], _culture);
        gpsData.position.TimeStampTicks = curTime.Ticks;
      }
      catch
      {
        this._gpsLog.LogWarning("VNINS process: wrong position data");
        gpsData.position.TimeStampTicks = 0;
      }

      // get speed data
      // convert from NED horizontal to knots ground speed
      try
      {
        var northSpeed = double.Parse(message[10], _culture);
        var eastSpeed = double.Parse(message[11], _culture);
        var horVelocityMs = Math.Sqrt(northSpeed * northSpeed + eastSpeed * eastSpeed);
        // Ground speed is the horizontal magnitude of the north and east components, e.g. north 3
        // and east 4 give 5 m/s, which is then converted to knots.
        gpsData.speed.GroundSpeed = new SolviZa.Knots { MetersPerSecondValue = horVelocityMs }.KnotsValue;

        // convert from NED vertical speed
        gpsData.speed.VerticalSpeed = -double.Parse(message[12], _culture);

        // calculate Ground track
        gpsData.speed.GroundTrack = ((Math.Atan2(eastSpeed, northSpeed) / Math.PI) * 180.0);
        gpsData.speed.TimeStampTicks = curTime.Ticks;
      }
      catch
      {
        this._gpsLog.LogWarning("VNINS process: wrong speed data");
        gpsData.speed.TimeStampTicks = 0;
      }

      // set valid flag
      gpsData.IsValid = true;

      // publish the data
      _gpsDataEventGroup.Capture.Data = gpsData;
    }
  }
}
