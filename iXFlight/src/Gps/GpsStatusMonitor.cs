/*
 * Runs a background thread that judges the selected GPS device's health every 250 ms and publishes
 * the result through GeneralStatus, StatusMessage, StatusDescription, MountDataStatus and
 * LoggingStatus. Each pass can average accumulated position and speed sums, and switches filtering
 * on or off with a speed hysteresis. It then compares the age of each data stream with the
 * timeouts for that device type. Quality warnings lower the state from Good to Connected, and
 * stale data lowers it to NotConnected. A reconnect is requested once all data stays missing past
 * the reconnect timeout.
 */
using System;
using System.Threading;
using P1Infrastructure.Logging;
using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;

namespace iXFlight.Gps
{
    class GpsStatusMonitor
    {
        #region Member Data

        private GpsDataEventGroup _gpsDataGroup;

        private GpsSettingsEventGroup _gpsSettingsGroup;

        private GpsPortSettingsEventGroup _gpsPortSettingsGroup;

        private MountSettingsEventGroup _mountSettingsGroup;

        private Thread _gpsMonitorThread;

        /// <summary>
        /// Read by the worker loop on each pass and cleared by Terminate; the loop exits only after
        /// finishing its current pass.
        /// </summary>
        private bool _isRunning = true;

        private ApplicationLog _gpsLog;

        private ApplicationLog _operationLog;

        /// <summary>
        /// Filtering switches on below this ground speed and off above _disableDataFilteringSpeed;
        /// between 3 and 4 the current mode is kept, so 3.5 changes nothing.
        /// </summary>
        const double _enableDataFilteringSpeed = 3;

        const double _disableDataFilteringSpeed = 4;

        #endregion

        #region Constructor

        /// <summary>
        /// All fields are assigned before the thread starts, so Main sees them on its first pass.
        /// </summary>
        public GpsStatusMonitor(GpsDataEventGroup gpsDataGroup, GpsSettingsEventGroup gpsSettingsGroup, GpsPortSettingsEventGroup gpsPortSettingsGroup, MountSettingsEventGroup mountSettingsGroup, ApplicationLog gpsLog, ApplicationLog operationLog)
        {
            _gpsDataGroup = gpsDataGroup;

            _gpsSettingsGroup = gpsSettingsGroup;

            _gpsPortSettingsGroup = gpsPortSettingsGroup;

            _mountSettingsGroup = mountSettingsGroup;

            _gpsLog = gpsLog;

            _operationLog = operationLog;

            // fire up the GPS monitor (not using the thread pool)
            _gpsMonitorThread = new Thread(Main);
            _gpsMonitorThread.Name = "GpsStatusMonitorThread";
            // A background thread does not keep the process alive if Terminate is never called.
            _gpsMonitorThread.IsBackground = true;
            _gpsMonitorThread.Start();
        }

        public void Terminate()
        {
            _isRunning = false;

            // Blocks until Main leaves its loop, which can take up to one 250 ms sleep plus the
            // rest of a pass.
            _gpsMonitorThread?.Join();
        }

        #endregion

        private void Main()
        {
            // timeoutCounter holds the millisecond time at which all data was first seen missing,
            // or 0 when no countdown runs; it persists across passes.
            long timeoutCounter = 0, binaryTimeout, nmeaTimeout, loggingTimeout;

            // Each flag records that a warning is active, so the warning is logged once when
            // raised and once when cleared, not on every pass.
            bool dopWarning = false, statusWarning = false, imuWarning = false, satelliteWarning = false, fixLevelWarning = false;

            GpsState state;

            // Starting at None means the first pass clears GPS data whenever a device is already
            // selected.
            EventGroups.GpsDevice currentDevice = EventGroups.GpsDevice.None;

            GpsStatus status = new GpsStatus();

            GpsPosition position = new GpsPosition();

            GpsSpeed speed = new GpsSpeed();

            GpsAttitude attitude = new GpsAttitude();

            GpsGimbalDataAndStatus gimbalData = new GpsGimbalDataAndStatus();

            // Logs the filter mode in force at startup; later changes are logged where the mode
            // flips.
            if (_gpsDataGroup.GpsDataFilterEnabled.Data)
            {
                _gpsLog.LogInformation("GPS data filter: enabled");
            }
            else
            {
                _gpsLog.LogInformation("GPS data filter: disabled");
            }

            // Each pass sleeps first, so the first evaluation happens about 250 ms after the
            // thread starts.
            while (_isRunning)
            {
                // sleep for a little
                System.Threading.Thread.Sleep(250);

                // assume that the GPS connection is good
                state = GpsState.Good;

                // check for device changed
                if (currentDevice != _gpsSettingsGroup.GpsDeviceType.Data)
                {
                    // A device change replaces the published data, so values from the old device
                    // are not taken as fresh.
                    ClearGpsData();
                }

                // With no device selected, the else branch forces NotConnected and stops any
                // reconnect countdown.
                if (_gpsSettingsGroup.GpsDeviceType.Data != EventGroups.GpsDevice.None)
                {
                    // One timestamp is taken per pass, so all ages below are measured against the
                    // same instant.
                    long currentTicks = DateTime.Now.Ticks;

                    if (_gpsDataGroup.GpsDataFilterEnabled.Data)
                    {
                        // Counter is the number of accumulated samples; the zero check avoids
                        // dividing by zero and leaves the last published value in place until
                        // samples arrive.
                        if (_gpsDataGroup.SpeedUnfiltered.Data.Counter > 0)
                        {
                            GpsSpeed speedFiltered = new GpsSpeed();

                            // The unfiltered fields hold sums, so each is divided by Counter: a
                            // ground-speed sum of 10 with Counter 5 publishes 2. The timestamp is
                            // copied unchanged.
                            speedFiltered.GroundSpeed = _gpsDataGroup.SpeedUnfiltered.Data.GroundSpeed / _gpsDataGroup.SpeedUnfiltered.Data.Counter;

                            speedFiltered.VerticalSpeed = _gpsDataGroup.SpeedUnfiltered.Data.VerticalSpeed / _gpsDataGroup.SpeedUnfiltered.Data.Counter;

                            speedFiltered.GroundTrack = _gpsDataGroup.SpeedUnfiltered.Data.GroundTrack / _gpsDataGroup.SpeedUnfiltered.Data.Counter;

                            speedFiltered.TimeStampTicks = _gpsDataGroup.SpeedUnfiltered.Data.TimeStampTicks;

                            _gpsDataGroup.Speed.Data = speedFiltered;
                        }

                        if (_gpsDataGroup.PositionUnfiltered.Data.Counter > 0)
                        {
                            GpsPosition positionFiltered = new GpsPosition();

                            positionFiltered.Longitude = _gpsDataGroup.PositionUnfiltered.Data.Longitude / _gpsDataGroup.PositionUnfiltered.Data.Counter;

                            positionFiltered.Latitude = _gpsDataGroup.PositionUnfiltered.Data.Latitude / _gpsDataGroup.PositionUnfiltered.Data.Counter;

                            positionFiltered.Altitude = _gpsDataGroup.PositionUnfiltered.Data.Altitude / _gpsDataGroup.PositionUnfiltered.Data.Counter;

                            positionFiltered.TimeStampTicks = _gpsDataGroup.PositionUnfiltered.Data.TimeStampTicks;

                            _gpsDataGroup.Position.Data = positionFiltered;
                        }

                        // The switch uses GroundSpeedUnfiltered, a separate value from the sums
                        // just averaged, and the log message reports it in knots.
                        if (_gpsDataGroup.GroundSpeedUnfiltered.Data > _disableDataFilteringSpeed)
                        {
                            _gpsDataGroup.GpsDataFilterEnabled.Data = false;

                            _gpsLog.LogInformation($"GPS data filter: disabled - ground speed {_gpsDataGroup.GroundSpeedUnfiltered.Data} knots");

                            // Clearing the accumulators means no old sums are averaged if
                            // filtering is switched back on later.
                            ClearUnfilteredGpsData();
                        }
                    }
                    else
                    {
                        if (_gpsDataGroup.GroundSpeedUnfiltered.Data < _enableDataFilteringSpeed)
                        {
                            _gpsDataGroup.GpsDataFilterEnabled.Data = true;

                            _gpsLog.LogInformation($"GPS data filter: enabled - ground speed {_gpsDataGroup.GroundSpeedUnfiltered.Data} knots");
                        }
                    }

                    // Timeouts are read on every pass, so settings changes take effect within one
                    // pass; they are compared with TotalMilliseconds below, so they are in
                    // milliseconds.
                    binaryTimeout = _gpsSettingsGroup.GpsBinaryTimeout.Data;

                    nmeaTimeout = _gpsSettingsGroup.GpsNmeaTimeout.Data;

                    loggingTimeout = _gpsSettingsGroup.GpsLoggingTimeout.Data;

                    // Decoded structures use the stricter of the two timeouts: binary 2000 and
                    // NMEA 1000 give 1000.
                    long timestampTimeout = Math.Min(binaryTimeout, nmeaTimeout);

                    // get the times (ticks) for the latest GPS data
                    status = _gpsDataGroup.Status.Data;

                    position = _gpsDataGroup.Position.Data;

                    speed = _gpsDataGroup.Speed.Data;

                    attitude = _gpsDataGroup.Attitude.Data;

                    gimbalData = _gpsDataGroup.GimbalData.Data;

                    // now is the current time as a TimeSpan, used only for its total milliseconds
                    // in the reconnect countdown.
                    TimeSpan now = new TimeSpan(currentTicks);

                    TimeSpan statusAge = new TimeSpan(currentTicks - status.TimeStampTicks);

                    TimeSpan positionAge = new TimeSpan(currentTicks - position.TimeStampTicks);

                    TimeSpan speedAge = new TimeSpan(currentTicks - speed.TimeStampTicks);

                    TimeSpan attitudeAge = new TimeSpan(currentTicks - attitude.TimeStampTicks);

                    TimeSpan gimbalAge = new TimeSpan(currentTicks - gimbalData.TimeStampTicks);

                    // Raw protocol ages use the last time each protocol's data was seen,
                    // separately from the decoded-structure ages above.
                    TimeSpan nmeaAge = new TimeSpan(currentTicks - _gpsDataGroup.NmeaTimeStampTicks.Data);

                    TimeSpan gsofAge = new TimeSpan(currentTicks - _gpsDataGroup.GsofTimeStampTicks.Data);

                    TimeSpan posavAge = new TimeSpan(currentTicks - _gpsDataGroup.PosavTimeStampTicks.Data);

                    TimeSpan loggingAge = new TimeSpan(currentTicks - _gpsDataGroup.GpsLoggingTicks.Data);

                    // check for timeout
                    bool timedOut = true;

                    // timedOut starts true and is set false when the device's raw stream is stale,
                    // so false means a stream timeout was found; device types not listed leave it
                    // true.
                    switch (_gpsSettingsGroup.GpsDeviceType.Data)
                    {
                        case EventGroups.GpsDevice.GenericNmea:
                        case EventGroups.GpsDevice.ApplanixNmea:
                        case EventGroups.GpsDevice.VectorNavNmea:
                            if (nmeaAge.TotalMilliseconds > nmeaTimeout)
                            {
                                timedOut = false;

                                _gpsLog.LogError("GPS NMEA: connection timeout");

                                _gpsDataGroup.StatusDescription.Data = "NMEA data missing";
                            }
                            break;

                        case EventGroups.GpsDevice.ApplanixGsof:
                            // For GSOF the checks overlap: when both streams are stale, all three
                            // fire, three errors are logged, and the description ends as "GSOF
                            // data missing" because the last write wins. These errors repeat on
                            // every pass while the data stays stale.
                            if (nmeaAge.TotalMilliseconds > nmeaTimeout && gsofAge.TotalMilliseconds > binaryTimeout)
                            {
                                timedOut = false;

                                _gpsLog.LogError("GPS GSOG+NMEA: connection timeout");

                                _gpsDataGroup.StatusDescription.Data = "GSOF+NMEA data missing";
                            }

                            if (nmeaAge.TotalMilliseconds > nmeaTimeout)
                            {
                                timedOut = false;

                                _gpsLog.LogError("GPS NMEA: connection timeout");

                                _gpsDataGroup.StatusDescription.Data = "NMEA data missing";
                            }

                            if (gsofAge.TotalMilliseconds > binaryTimeout)
                            {
                                timedOut = false;

                                _gpsLog.LogError("GPS GSOF: connection timeout");

                                _gpsDataGroup.StatusDescription.Data = "GSOF data missing";
                            }
                            break;

                        // POSAV is judged only against the binary timeout.
                        case EventGroups.GpsDevice.ApplanixPosav:
                            if (posavAge.TotalMilliseconds > binaryTimeout)
                            {
                                timedOut = false;

                                _gpsLog.LogError("GPS POSAV: connection timeout");

                                _gpsDataGroup.StatusDescription.Data = "POSAV data missing";
                            }
                            break;
                    }

                    // When set, stale speed or attitude no longer marks the device as not
                    // connected; because && binds tighter than ||, the flag qualifies only the
                    // speed and attitude terms.
                    bool ignoreSpeedAndAttitudeMissing = _gpsPortSettingsGroup.IgnoreSpeedAndAttitudeMissing.Data;

                    // check for device timeout
                    if (!timedOut || statusAge.TotalMilliseconds > timestampTimeout || positionAge.TotalMilliseconds > timestampTimeout || speedAge.TotalMilliseconds > timestampTimeout && !ignoreSpeedAndAttitudeMissing || attitudeAge.TotalMilliseconds > timestampTimeout && !ignoreSpeedAndAttitudeMissing)
                    {
                        // Any stale raw stream or decoded structure drops the state to
                        // NotConnected.
                        state = GpsState.NotConnected;

                        // The description is replaced only when no raw stream timed out, naming
                        // the first stale structure in the order status, position, attitude,
                        // speed.
                        if (timedOut)
                        {
                            if (statusAge.TotalMilliseconds > timestampTimeout)
                            {
                                _gpsDataGroup.StatusDescription.Data = "Status data missing";
                            }
                            else if (positionAge.TotalMilliseconds > timestampTimeout)
                            {
                                _gpsDataGroup.StatusDescription.Data = "Position data missing";
                            }
                            else if (attitudeAge.TotalMilliseconds > timestampTimeout)
                            {
                                _gpsDataGroup.StatusDescription.Data = "Attitude data missing";
                            }
                            else if (speedAge.TotalMilliseconds > timestampTimeout)
                            {
                                _gpsDataGroup.StatusDescription.Data = "Speed data missing";
                            }
                            else
                            {
                                _gpsDataGroup.StatusDescription.Data = "Unknown data missing";
                            }
                        }

                        // This test uses all four ages regardless of the ignore flag.
                        if (statusAge.TotalMilliseconds > timestampTimeout && positionAge.TotalMilliseconds > timestampTimeout && speedAge.TotalMilliseconds > timestampTimeout && attitudeAge.TotalMilliseconds > timestampTimeout)
                        {
                            _gpsDataGroup.StatusDescription.Data = "All data missing";

                            // A reconnect timeout of zero or less turns automatic reconnection
                            // off.
                            if (_gpsSettingsGroup.GpsReconnectTimeout.Data > 0)
                            {
                                if (timeoutCounter == 0)
                                {
                                    timeoutCounter = (long)now.TotalMilliseconds;
                                }

                                // Worked: with a reconnect timeout of 5000 and all data missing
                                // from time t, the first reconnect comes on the first pass after
                                // t+5000; resetting the counter to now keeps later attempts at
                                // least 5000 ms apart.
                                if ((long)now.TotalMilliseconds - timeoutCounter > _gpsSettingsGroup.GpsReconnectTimeout.Data)
                                {
                                    _gpsLog.LogError("GPS connection lost: Try to reconnect");

                                    _operationLog.LogError("GPS connection lost: Try to reconnect");

                                    _gpsDataGroup.StatusDescription.Data = "Connection lost, reconnecting";

                                    timeoutCounter = (long)now.TotalMilliseconds;

                                    // Replaces published data with new empty structures and sets
                                    // GeneralStatus to NotConnected before the reconnect is
                                    // requested.
                                    ClearGpsData();

                                    // No reconnect is signalled during a capture sequence, but the
                                    // counter and data are still reset, so the next attempt waits
                                    // another full timeout.
                                    if (!_gpsDataGroup.IsInCaptureSequence.Data)
                                    {
                                        _gpsSettingsGroup.GpsReconnect.Signal();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Fresh data stops the reconnect countdown.
                        timeoutCounter = 0;

                        // GPS is connected, check dop
                        if (status.HorizontalDilutionOfPrecision > 1.5)
                        {
                            // Quality checks lower the state to Connected but never to
                            // NotConnected; they run in order and each may overwrite
                            // StatusDescription, so the last one to write in a pass wins. The
                            // horizontal DOP limit is 1.5.
                            state = GpsState.Connected;
                            _gpsDataGroup.StatusDescription.Data = "Dilution Of Precision Warning";

                            if (!dopWarning)
                            {
                                _gpsLog.LogWarning("GPS status: Connected (Horizontal Dilution Of Precision {0}:{1})", status.HorizontalDilutionOfPrecision, 1.5);
                                dopWarning = true;
                            }
                        }
                        else if (dopWarning)
                        {
                            _gpsDataGroup.StatusDescription.Data = "";
                            _gpsLog.LogInformation("GPS status: Horizontal Dilution Of Precision {0}", status.HorizontalDilutionOfPrecision);
                            dopWarning = false;
                        }

                        // check the status
                        if (status.GnssStatus == 0 || status.GnssStatus > 5)
                        {
                            // A GNSS status of 0 or above 5 counts as a warning; values 1 to 5
                            // pass.
                            state = GpsState.Connected;
                            _gpsDataGroup.StatusDescription.Data = "GNSS Status Warning";

                            if (!statusWarning)
                            {
                                _gpsLog.LogWarning("GPS status: Connected (GNSS Status {0})", status.GnssStatus);
                                statusWarning = true;
                            }
                        }
                        else if (statusWarning)
                        {
                            _gpsDataGroup.StatusDescription.Data = "";
                            _gpsLog.LogInformation("GPS status: GNSS Status {0}", status.GnssStatus);
                            statusWarning = false;
                        }

                        // The IMU and gimbal checks apply only to the two Applanix binary devices;
                        // satellite count and fix type are checked for every other device.
                        if (_gpsSettingsGroup.GpsDeviceType.Data == EventGroups.GpsDevice.ApplanixGsof || _gpsSettingsGroup.GpsDeviceType.Data == EventGroups.GpsDevice.ApplanixPosav)
                        {
                            // An IMU alignment status below 3 is reported as not aligned.
                            if (status.ImuAlignmentStatus < 3)
                            {
                                state = GpsState.Connected;
                                _gpsDataGroup.StatusDescription.Data = "IMU Not Aligned";

                                if (!imuWarning)
                                {
                                    _gpsLog.LogWarning("GPS status: Connected (IMU Alignment Status {0})", status.ImuAlignmentStatus);
                                    imuWarning = true;
                                }
                            }
                            else if (imuWarning)
                            {
                                _gpsDataGroup.StatusDescription.Data = "";
                                _gpsLog.LogInformation("GPS status: IMU Alignment Status {0}", status.ImuAlignmentStatus);
                                imuWarning = false;
                            }

                            if (_gpsSettingsGroup.GpsDeviceType.Data == EventGroups.GpsDevice.ApplanixPosav)
                            {
                                if (_mountSettingsGroup.MountDeviceType.Data != MountDeviceEnum.None)
                                {
                                    // Gimbal data gets twice the per-message timeout, for example
                                    // 2000 ms when timestampTimeout is 1000. MountDataStatus is
                                    // written only when it changes, so its log line appears once
                                    // per transition, while the state is lowered on every stale
                                    // pass.
                                    if (gimbalAge.TotalMilliseconds > timestampTimeout * 2)
                                    {
                                        state = GpsState.Connected;

                                        if (_gpsDataGroup.MountDataStatus.Data != GpsMountDataState.Timeout)
                                        {
                                            _gpsDataGroup.MountDataStatus.Data = GpsMountDataState.Timeout;
                                            _gpsDataGroup.StatusDescription.Data = "Gimbal data missing";
                                            _gpsLog.LogWarning("GPS status: Connected (Gimbal data missing)");
                                        }
                                    }
                                    else if (_gpsDataGroup.MountDataStatus.Data != GpsMountDataState.Good)
                                    {
                                        _gpsDataGroup.MountDataStatus.Data = GpsMountDataState.Good;
                                        _gpsDataGroup.StatusDescription.Data = "";
                                        _gpsLog.LogInformation("GPS status: Gimbal data good");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Rewritten on every pass for non-Applanix devices.
                            _gpsDataGroup.MountDataStatus.Data = GpsMountDataState.Disabled;

                            // Fewer than 4 tracked satellites raises a warning.
                            if (status.NumSatellitesBeingTracked < 4)
                            {
                                state = GpsState.Connected;
                                _gpsDataGroup.StatusDescription.Data = "Low Number of Satellites";

                                if (!satelliteWarning)
                                {
                                    _gpsLog.LogWarning("GPS status: Connected (Number Satellites Being Tracked {0})", status.NumSatellitesBeingTracked);
                                    satelliteWarning = true;
                                }
                            }
                            else if (satelliteWarning)
                            {
                                _gpsDataGroup.StatusDescription.Data = "";
                                _gpsLog.LogInformation("GPS status: Number Satellites Being Tracked {0}", status.NumSatellitesBeingTracked);
                                satelliteWarning = false;
                            }

                            // A FixType below 2 raises a warning.
                            if (status.FixType < 2)
                            {
                                state = GpsState.Connected;
                                _gpsDataGroup.StatusDescription.Data = "GPS Status: No Fix";

                                if (!fixLevelWarning)
                                {
                                    _gpsLog.LogWarning("GPS status: Connected (Fix Type {0})", status.FixType);
                                    fixLevelWarning = true;
                                }
                            }
                            else if (fixLevelWarning)
                            {
                                _gpsDataGroup.StatusDescription.Data = "";
                                _gpsLog.LogInformation("GPS status: Fix Type {0}", status.FixType);
                                fixLevelWarning = false;
                            }
                        }
                    }

                    // Logging status is tracked only while logging is enabled in the port
                    // settings; otherwise it is set to Disabled once.
                    if (_gpsPortSettingsGroup.GpsApplanixLogging.Data)
                    {
                        // The status is written only when it differs, so each change is logged
                        // once.
                        if (loggingAge.TotalMilliseconds > loggingTimeout)
                        {
                            if (_gpsDataGroup.LoggingStatus.Data != GpsLoggingState.Timeout)
                            {
                                _gpsDataGroup.LoggingStatus.Data = GpsLoggingState.Timeout;

                                _gpsLog.LogError("GPS Logging: Timeout");

                                _operationLog.LogError("GPS Logging: Timeout");
                            }
                        }
                        else if (_gpsDataGroup.LoggingStatus.Data != GpsLoggingState.Logging)
                        {
                            _gpsDataGroup.LoggingStatus.Data = GpsLoggingState.Logging;

                            _gpsLog.LogInformation("GPS Logging: Logging Started");

                            _operationLog.LogError("GPS Logging: Logging Started");
                        }
                    }
                    else if (_gpsDataGroup.LoggingStatus.Data != GpsLoggingState.Disabled)
                    {
                        _gpsDataGroup.LoggingStatus.Data = GpsLoggingState.Disabled;

                        _gpsLog.LogWarning("GPS Logging: Logging Disabled");

                        _operationLog.LogWarning("GPS Logging: Logging Disabled");
                    }
                }
                else
                {
                    timeoutCounter = 0;

                    state = GpsState.NotConnected;
                }

                // Recorded at the end of the pass, so a device-type change is detected on the next
                // pass.
                currentDevice = _gpsSettingsGroup.GpsDeviceType.Data;

                // Changes are published and logged only on transitions, so a steady state produces
                // no repeated messages.
                if (_gpsDataGroup.GeneralStatus.Data != state)
                {
                    _gpsDataGroup.GeneralStatus.Data = state;

                    if (state == GpsState.NotConnected)
                    {
                        _gpsLog.LogError("GPS Not Connected: Timeout more than {0}ms", _gpsSettingsGroup.GpsBinaryTimeout.Data);

                        _operationLog.LogError("GPS status: Not Connected");

                        _gpsDataGroup.StatusMessage.Data = "Not Connected";
                    }
                    else if (state == GpsState.Connected)
                    {
                        _operationLog.LogWarning("GPS status: Connected, but Not Good");

                        _gpsDataGroup.StatusMessage.Data = "Connected, Not Good";
                    }
                    else
                    {
                        _gpsLog.LogInformation("GPS status: Connected and Good");

                        _operationLog.LogInformation("GPS status: Connected and Good");

                        _gpsDataGroup.StatusMessage.Data = "Connected and Good";

                        // Reaching Good clears any description left from an earlier warning.
                        _gpsDataGroup.StatusDescription.Data = "";
                    }
                }
            }
        }

        /// <summary>
        /// Resets published data and statuses; called on a device change and before a reconnect. It
        /// leaves the unfiltered accumulators untouched.
        /// </summary>
        private void ClearGpsData()
        {
            _gpsDataGroup.GeneralStatus.Data = GpsState.NotConnected;

            _gpsDataGroup.Status.Data = new GpsStatus();

            _gpsDataGroup.Time.Data = new GpsTime();

            _gpsDataGroup.TimeZone.Data = new GpsTimeZone();

            _gpsDataGroup.Date.Data = new GpsDate();

            _gpsDataGroup.WeeksSeconds.Data = new GpsWeeksAndSeconds();

            _gpsDataGroup.Position.Data = new GpsPosition();

            _gpsDataGroup.Geoid.Data = new GpsGeoid();

            _gpsDataGroup.Attitude.Data = new GpsAttitude();

            _gpsDataGroup.AttitudeAccuracy.Data = new GpsAttitudeAccuracy();

            _gpsDataGroup.Speed.Data = new GpsSpeed();

            _gpsDataGroup.Capture.Data = new GpsCaptureInfo();

            _gpsDataGroup.LoggingStatus.Data = GpsLoggingState.Disabled;

            _gpsDataGroup.MountDataStatus.Data = GpsMountDataState.Disabled;
        }

        /// <summary>
        /// Resets the accumulators when filtering is switched off.
        /// </summary>
        private void ClearUnfilteredGpsData()
        {
            _gpsDataGroup.PositionUnfiltered.Data = new GpsPositionUnfiltered();

            _gpsDataGroup.SpeedUnfiltered.Data = new GpsSpeedUnfiltered();
        }
    }
}
