/*
 * Parses a byte stream from a GPS/INS receiver framed as STX, status, type, length, data, checksum
 * and ETX, and publishes position, speed, attitude, dilution of precision, event markers and
 * gimbal data into the GPS data event group. GetMessage's state machine checks each packet and
 * dispatches it by type to the GENOUT, DCOL or logging handler. A separate write thread runs
 * WriteData, which drives a mount state machine by building DCOL request and set packets in the
 * shared _outBuffer and sending them through SendMessage. The threads meet through shared fields:
 * DCOL replies set _ydcConfigValid, _gimbalStabValid, _ydcEnabled and the mount GeneralStatus, and
 * the write loop polls these to advance. EnableDevice starts both threads, and Terminate sends an
 * optional logging stop before it ends and joins them.
 */
using System;
using System.Text;
using System.Threading;
using SolviZa;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;

namespace iXFlight.Gps
{
    /// <summary>
    /// Adds GSOF packet parsing, mount control over DCOL commands and receiver logging control to
    /// the binary device base, using the inherited port, buffers, logs and running flag.
    /// </summary>
    class GpsDeviceApplanixGsof : GpsDeviceApplanixBinary
    {
        /// <summary>
        /// States of the write thread's mount control loop. Undefined is 0, so a new instance
        /// starts there, and WriteData's default branch treats it as "send the initial requests".
        /// The name shadows iXFlight.EventGroups.MountState, which is why the published mount
        /// status is always written fully qualified.
        /// </summary>
        private enum MountState
        {
            Undefined = 0,
            Initializing,
            StoppingFlightLine,
            OutOfFlightLine,
            StartingFlightLine,
            InFlightLine,
            EndOfFlightLine,
        }

        /// <summary>
        /// Receive parser stages in byte order of a packet. GsofStx is 0, so the parser starts out
        /// hunting for a start byte; GetMessage handles it through its default branch.
        /// </summary>
        private enum GsofMsgState
        {
            GsofStx = 0,
            GsofStatus,
            GsofPackageType,
            GsofLength,
            GsofData,
            GsofChecksum,
            GsofEtx
        }

        /// <summary>
        /// Record type bytes inside a GENOUT (type 64) payload, where each record is a type byte, a
        /// body length byte and the body.
        /// </summary>
        private enum GsofGenoutMsgType
        {
            GsofGenoutPdop = 9,
            GsofGenoutIns = 49,
            GsofGenoutInsRms = 50,
            GsofGenoutEventMarkerInfo = 51,
            GsofGenoutGimbalData = 69
        }

        /// <summary>
        /// DCOL sub-command bytes. Replies are only parsed for the two Get values; the Set values
        /// appear only in outgoing packets.
        /// </summary>
        private enum GsofDcolMsgType
        {
            GsofDcolGetYdcConfig = 48,
            GsofDcolSetYdcConfig = 49,
            GsofDcolGetGimbalStab = 50,
            GsofDcolSetGimbalStab = 51
        }

        /// <summary>
        /// Written as a uint at payload offset 18 (packet byte 22) of a set YDC config command.
        /// </summary>
        private enum DcolCorrectionMethod
        {
            FollowMeanTrack = 0,
            FollowDesiredHeading = 1
        }

        /// <summary>
        /// Value of the byte after the sub-command in both the gimbal stab reply and the set
        /// command.
        /// </summary>
        private enum DcolGimbalStab
        {
            GimbalStabOff = 0,
            GimbalStabOn = 1
        }

        /// <summary>
        /// First payload byte of a logging packet, used both in commands sent and in replies
        /// accepted.
        /// </summary>
        private enum GsofLoggingMsgType
        {
            GsofLoggingStart = 8,
            GsofLoggingStop = 9
        }

        /// <summary>
        /// Each packet's checksum is the byte-wrapped sum of every byte between STX and the
        /// checksum itself, meaning status, type, length and data; both GetMessage and the Send
        /// methods compute it this way.
        /// </summary>
        private const byte GSOF_STX   = 0x02;    // start of record, Used with message type 64 and 200
        private const byte GSOF_ETX   = 0x03;    // end of record
        private const byte GSOF_GENOUT   = 64;    // Type of pkt containing Position Vel, Time
        private const byte GSOF_DCOL  = 200;      // Type of pkt containing Data Collection Command
        private const byte GSOF_LOGGING  = 76;     // Type of pkt containing Logging Command

        /// <summary>
        /// Runs WriteData. Terminate interrupts and joins it after the read thread.
        /// </summary>
        protected Thread _gpsDeviceWriteThread;

        protected GpsPortSettingsEventGroup _gpsPortEventGroup;
        private FlightViewEventGroup _flightViewEventGroup;
        private MountSettingsEventGroup _mountSettingsEventGroup;
        private MountDataEventGroup _mountDataEventGroup;
        /// <summary>
        /// Parser state lives in fields, not locals, so a packet split across several GetMessage
        /// calls is still assembled correctly.
        /// </summary>
        private GsofMsgState _msgState;
        /// <summary>
        /// Payload length from the length byte. GetMessage rejects any value of _msgData.Length or
        /// more, so data indexing stays inside _msgData.
        /// </summary>
        private byte _msgLength;
        /// <summary>
        /// Running byte sum that wraps modulo 256; it is compared with the received checksum byte.
        /// </summary>
        private byte _msgChecksum;
        private byte _msgDataIndex;
        /// <summary>
        /// Packet type byte (64, 200 or 76) kept so the checksum state knows which handler to call.
        /// </summary>
        private byte _msgCommandType;
        /// <summary>
        /// Scratch buffer shared by every outgoing command. Each Send or Request method clears it,
        /// fills the first bytes and hands a length to SendMessage. The largest packet is 28 bytes,
        /// so _bufferSize must be at least 28.
        /// </summary>
        protected byte[] _outBuffer;

        /// <summary>
        /// Mirrors the 22-byte YDC config record read by ProcessYdcConfigMessage: the enable byte
        /// at +1, four floats at +2, +6, +10 and +14, and the correction method uint at +18.
        /// </summary>
        private struct DcolYdcConfig
        {
            public byte Enable { get; set; }
            public float DesiredHeading { get; set; }
            public float ActivationThreshold { get; set; }
            public float CutOffPeriod { get; set; }
            public float Gain { get; set; }
            public UInt32 CorrectionMethod { get; set; }
        }

        /// <summary>
        /// Last config read from the device. SendYdcEnable and SendYdcDisable reuse its threshold,
        /// cut-off and gain, which stay zero until a config reply has been parsed.
        /// </summary>
        private DcolYdcConfig _ydcConfig;
        /// <summary>
        /// Read and written only by WriteData.
        /// </summary>
        private MountState _mountState;
        /// <summary>
        /// Set on the parsing side when a YDC config reply arrives. The write loop clears it when
        /// the port closes or the mount type is not the GNSS-controlled one.
        /// </summary>
        private bool _ydcConfigValid;
        /// <summary>
        /// Set true only by a config reply whose enable byte is 1. It is reset to false only in
        /// WriteData's disconnected branch.
        /// </summary>
        private bool _ydcEnabled;
        /// <summary>
        /// Set when a gimbal stab reply is parsed. WriteData's Initializing state waits for both
        /// this and _ydcConfigValid.
        /// </summary>
        private bool _gimbalStabValid;
        /// <summary>
        /// Tracks whether a logging start was sent, so StartGpsLogging and StopGpsLogging send a
        /// command only when the state changes.
        /// </summary>
        private bool _loggingEnabled;

        public GpsDeviceApplanixGsof(GpsDataEventGroup dataEventGroup, GpsPortSettingsEventGroup gpsPortEventGroup, FlightViewEventGroup flightViewGroup, MountSettingsEventGroup mountSettingsGroup, MountDataEventGroup mountDataGroup, ApplicationLog gpsLog, ApplicationLog gpsRawLog)
            :base (dataEventGroup, gpsLog, gpsRawLog)
        {
            _outBuffer = new byte[_bufferSize];
            _ydcConfig = new DcolYdcConfig();
            _gpsPortEventGroup = gpsPortEventGroup;
            _flightViewEventGroup = flightViewGroup;
            _mountSettingsEventGroup = mountSettingsGroup;
            _mountDataEventGroup = mountDataGroup;
        }

        /// <summary>
        /// Starts two background threads, so neither keeps the process alive: the read thread runs
        /// the inherited ReadData and the write thread runs WriteData. Both loops exit when
        /// _isRunning turns false.
        /// </summary>
        protected virtual void StartDeviceThread(string threadName, string writeThreadName)
        {
            _gpsDeviceReadThread = new Thread(ReadData)
            {
                Name = threadName,
                IsBackground = true
            };
            _gpsDeviceReadThread.Start();
            _gpsDeviceWriteThread = new Thread(WriteData)
            {
                Name = writeThreadName,
                IsBackground = true
            };
            _gpsDeviceWriteThread.Start();
        }

        /// <summary>
        /// Sends the logging stop first, while the port is open and _isRunning is still true. Then
        /// it clears _isRunning so both loops end, and waits for each thread in turn.
        /// </summary>
        public override void Terminate() 
        {
            // Sends the stop only when this setting is true and StopGpsLogging finds a start was
            // sent. Otherwise logging on the receiver is left as it is.
            if (_gpsPortEventGroup.GpsApplanixLoggingShouldStop.Data == true)
            {
                StopGpsLogging();
            }

            _isRunning = false;
            if (_gpsDeviceReadThread != null)
            {
                // Interrupt wakes a thread blocked in Thread.Sleep or a read. If the port is not
                // interruptible, Join relies on the loop noticing _isRunning; the write loop
                // sleeps at most 1000 ms per pass.
                if (_port?.IsInterruptable ?? false)
                {
                    _gpsDeviceReadThread?.Interrupt();
                }
                _gpsDeviceReadThread?.Join();
            }
            if (_gpsDeviceWriteThread != null)
            {
                if (_port?.IsInterruptable ?? false)
                {
                    _gpsDeviceWriteThread?.Interrupt();
                }
                _gpsDeviceWriteThread?.Join();
            }
        }

        public override void EnableDevice()
        {
            StartDeviceThread("GpsApplanixGsofReadThread", "GpsApplanixGsofWriteThread");
        }

        public override EventGroups.GpsDevice GetDeviceType()
        {
            return EventGroups.GpsDevice.ApplanixGsof;
        }

        /// <summary>
        /// Feeds each byte of the chunk through the packet state machine, so packets may span
        /// chunks or share one. A byte that causes a reset is dropped, not re-examined as a
        /// possible STX, and a bad packet costs every byte up to the next 0x02. Example: 02 00 40
        /// 03 09 AA BB cs 03 with cs = (0x00+0x40+0x03+0x09+0xAA+0xBB) &amp; 0xFF = 0xB1 passes and
        /// goes to ProcessGenoutMessage.
        /// </summary>
        protected override void GetMessage(byte[] buffer, int bufferSize)
        {
            for (int idx = 0; idx < bufferSize; idx++)
            {
                switch (_msgState)
                {
                    // Covers GsofStx. It resets the accumulators for a new packet and discards
                    // every byte until 0x02 appears.
                    default:
                        _msgDataIndex = 0;
                        _msgChecksum = 0;
                        _msgLength = 0;
                        _msgCommandType = 0;
                        if (buffer[idx] == GSOF_STX)
                        {
                            _msgState = GsofMsgState.GsofStatus;
                        }
                        break;
                    // The status byte is not stored; it only enters the checksum.
                    case GsofMsgState.GsofStatus:
                        _msgChecksum += buffer[idx];
                        _msgState = GsofMsgState.GsofPackageType;
                        break;
                    case GsofMsgState.GsofPackageType:
                        // Only packet types 64, 200 and 76 go on. Any other type is logged and the
                        // parser goes back to hunting for STX.
                        if (buffer[idx] == GSOF_GENOUT || buffer[idx] == GSOF_DCOL || buffer[idx] == GSOF_LOGGING)
                        {
                            _msgCommandType = buffer[idx];
                            _msgChecksum += buffer[idx];
                            _msgState = GsofMsgState.GsofLength;
                        }
                        else
                        {
                            _gpsLog.LogWarning("GPS Applanix GSOF: wrong report type {0} : {1}", buffer[idx], GSOF_GENOUT);
                            _msgState = GsofMsgState.GsofStx;
                        }
                        break;
                    case GsofMsgState.GsofLength:
                        _msgLength = buffer[idx];
                        // Rejecting the length here keeps _msgData[_msgDataIndex] in bounds in the
                        // data state.
                        if (_msgLength >= _msgData.Length)
                        {
                            _gpsLog.LogWarning("GPS Applanix GSOF: wrong length {0} : {1}", _msgLength, _msgData.Length);
                            _msgState = GsofMsgState.GsofStx;
                            break;
                        }
                        _msgChecksum += buffer[idx];
                        _msgState = GsofMsgState.GsofData;
                        break;
                    // Stores payload bytes until _msgLength of them are in. For example, a length
                    // of 3 takes three bytes and then expects the checksum.
                    case GsofMsgState.GsofData:
                        _msgData[_msgDataIndex] = buffer[idx];
                        _msgDataIndex++;
                        _msgChecksum += buffer[idx];
                        if (_msgDataIndex < _msgLength)
                        {
                            // more data to come
                            break;
                        }
                        _msgState = GsofMsgState.GsofChecksum;
                        break;                        
                    case GsofMsgState.GsofChecksum:
                        // Handlers run as soon as the checksum matches, before ETX is seen, so a
                        // bad ETX afterwards is only logged and cannot undo what was published.
                        if (buffer[idx] == _msgChecksum)
                        {
                            if (_msgCommandType == GSOF_GENOUT)
                            {
                                ProcessGenoutMessage(_msgData, _msgLength);
                            }
                            else if (_msgCommandType == GSOF_DCOL)
                            {
                                ProcessDcolMessage(_msgData, _msgLength);
                            }
                            else if (_msgCommandType == GSOF_LOGGING)
                            {
                                ProcessLoggingMessage(_msgData, _msgLength);
                            }
                            _msgState = GsofMsgState.GsofEtx;

                            //convert raw data to ASCII string & log to file                            
                            TimeSpan runTime = new TimeSpan(System.DateTime.Now.Ticks - _startTime.Ticks);
                            StringBuilder sb = new StringBuilder();

                            // Logs up to payload length plus 6 framing bytes (STX, status, type,
                            // length, checksum, ETX) as comma-separated decimal values, taken from
                            // the start of the received chunk and capped at the chunk size. For
                            // example, a 20-byte payload gives 26 values.
                            int rawCount = Math.Min(_msgLength + 6, bufferSize);
                            for (int forCnt = 0; forCnt < rawCount; forCnt++)
                            {
                                if (forCnt > 0)
                                {
                                    sb.Append(",");
                                }
                                sb.Append(buffer[forCnt]);
                            }

                            _gpsRawLog.LogInformation(":" + (long)runTime.TotalMilliseconds + ":GSOF:"+sb.ToString());
                            
                            break;
                        }
                        _gpsLog.LogWarning("GPS Applanix GSOF: wrong checksum {0} : {1}", buffer[idx], _msgChecksum);
                        _msgState = GsofMsgState.GsofStx;
                        break;
                    // Either way the next byte is treated as the hunt for a new STX.
                    case GsofMsgState.GsofEtx:
                        if (buffer[idx] != GSOF_ETX)
                        {
                            _gpsLog.LogWarning("GPS Applanix GSOF: wrong ETX {0} : {1}", buffer[idx], GSOF_ETX);
                        }
                        _msgState = GsofMsgState.GsofStx;
                        break;
                }
            }
        }

        /// <summary>
        /// The GENOUT payload has three header bytes, with bytes 1 and 2 checked as page indices,
        /// and records start at offset 3. Each record handler returns the offset of the next
        /// record, normally cmdPos + bodySize + 2 for type, length and body. The loop ends once
        /// that offset reaches the payload length. For example, a PDOP record at 3 with body 16 is
        /// followed by the next record at 21.
        /// </summary>
        private void ProcessGenoutMessage(byte[] buffer, int bufferSize)
        {
            // Only payloads whose two page bytes are both zero are parsed; any other page is
            // dropped whole.
            if (buffer[1] > 0 || buffer[2] > 0)
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: message {0} unsupported page index {1}:{2}", buffer[3], buffer[1], buffer[2]);
                return;
            }
            int cmdPos = 3;

            while (cmdPos < bufferSize)
            {
                switch ((GsofGenoutMsgType)buffer[cmdPos+0])
                {
                    case GsofGenoutMsgType.GsofGenoutPdop:
                        cmdPos = ProcessPdopMessage(buffer, cmdPos, bufferSize);
                        break;
                    case GsofGenoutMsgType.GsofGenoutIns:
                        cmdPos = ProcessInsMessage(buffer, cmdPos, bufferSize);
                        break;
                    case GsofGenoutMsgType.GsofGenoutInsRms:
                        cmdPos = ProcessInsRmsMessage(buffer, cmdPos, bufferSize);
                        break;
                    case GsofGenoutMsgType.GsofGenoutEventMarkerInfo:
                        cmdPos = ProcessEventMessage(buffer, cmdPos, bufferSize);
                        break;
                    case GsofGenoutMsgType.GsofGenoutGimbalData:
                        cmdPos = ProcessGimbalDataMessage(buffer, cmdPos, bufferSize);
                        break;
                    default:
                        _gpsLog.LogWarning("GPS Applanix GSOF GENOUT: unsapported message type {0}", buffer[cmdPos]);
                        // Unknown records are skipped using their own length byte, so records
                        // after them in the payload are still parsed.
                        cmdPos += (int)buffer[cmdPos+1]+2;
                        break;
                }
                // Stamps the time after every record, including skipped ones, so it records when
                // GENOUT data last arrived.
                _gpsDataEventGroup.GsofTimeStampTicks.Data = System.DateTime.Now.Ticks;
            }
        }


        /// <summary>
        /// The body holds four floats at +2, +6, +10 and +14 for overall, horizontal, vertical and
        /// time dilution of precision. On a bad length it skips by the nominal 16-byte body and
        /// publishes nothing.
        /// </summary>
        private int ProcessPdopMessage(byte[] buffer, int cmdPos, int bufferSize)
        {
            int bodySize = (int)buffer[cmdPos+1];

            if (bodySize < 16 || (cmdPos + bodySize) > bufferSize)
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: Message {0} PDOP wrong length {1}", buffer[cmdPos], buffer[cmdPos+1]);
                return cmdPos + 16 + 2;
            }

            DateTime now = System.DateTime.Now;

            try
            {
                // Starts from the published status, not the blank one, so the INS alignment and
                // GNSS status fields set by ProcessInsMessage survive this update.
                GpsStatus status;
                status = new GpsStatus();
                status = _gpsDataEventGroup.Status.Data;
                status.DilutionOfPrecision = GetFloat(buffer, cmdPos + 2, true);
                status.HorizontalDilutionOfPrecision = GetFloat(buffer, cmdPos + 6, true);
                status.VerticalDilutionOfPrecision = GetFloat(buffer, cmdPos + 10, true);
                status.TimeDilutionOfPrecision = GetFloat(buffer, cmdPos + 14, true);
                status.TimeStampTicks = now.Ticks;
                _gpsDataEventGroup.Status.Data = status;
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: PDOP wrong status data");
            }

            return cmdPos + bodySize + 2;
        }

        /// <summary>
        /// Body layout: GPS week ushort at +2, milliseconds of week uint at +4, IMU alignment byte
        /// at +8, GNSS status byte at +9, latitude, longitude and altitude doubles at +10, +18 and
        /// +26, north, east and down velocity floats at +34, +38 and +42, and roll, pitch and
        /// heading doubles at +50, +58 and +66. Each group has its own try block, so one failing
        /// read does not stop the others from being published.
        /// </summary>
        private int ProcessInsMessage(byte[] buffer, int cmdPos, int bufferSize)
        {
            int bodySize = (int)buffer[cmdPos+1];

            if (bodySize < 104 || (cmdPos + bodySize) > bufferSize)
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: Message {0} INS wrong length {1}", buffer[cmdPos], buffer[cmdPos+1]);
                return cmdPos + 104 + 2;
            }

            DateTime now = System.DateTime.Now;

            try
            {
                GpsWeeksAndSeconds weeksSeconds;
                weeksSeconds = new GpsWeeksAndSeconds();
                weeksSeconds.Weeks = GetUshort(buffer, cmdPos + 2, true);
                // Milliseconds become seconds, for example 345600500 gives 345600.5.
                weeksSeconds.WeekSeconds = GetUint(buffer, cmdPos + 4, true) / 1000.0;
                weeksSeconds.TimeTag = 'G';
                weeksSeconds.TimeStampTicks = now.Ticks;
                _gpsDataEventGroup.WeeksSeconds.Data = weeksSeconds;
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: INS wrong weeks_seconds data");
            }

            try
            {
                GpsStatus status;
                status = new GpsStatus();
                // Reads back the current status so the dilution of precision fields written by
                // ProcessPdopMessage are kept.
                status = _gpsDataEventGroup.Status.Data;
                status.ImuAlignmentStatus = (byte)buffer[cmdPos+8];
                status.GnssStatus = (byte)buffer[cmdPos+9];
                status.TimeStampTicks = now.Ticks;
                _gpsDataEventGroup.Status.Data = status;
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: INS wrong status data");
            }

            try
            {
                // The geoid height is subtracted only if the geoid data is less than 5 s old;
                // otherwise the altitude goes out uncorrected. For example, 512.3 with a fresh
                // geoid of 47.1 gives 465.2.
                var geoidSeparation = 0.0;
                var timeSpan = new TimeSpan(now.Ticks - _gpsDataEventGroup.Geoid.Data.TimeStampTicks);
                if (timeSpan.TotalMilliseconds < 5 * 1000)
                {
                    geoidSeparation = _gpsDataEventGroup.Geoid.Data.HeightOfGeoid;
                }

                // With filtering on, the stored value is a running sum. Samples are added until
                // Counter reaches _maxFilterCounter; after that each step scales the sum by (1 -
                // 1/N) and adds the new sample, so it settles near N times the mean. With N = 10
                // and constant 50.0, the sum reaches 500 and stays there because 500*0.9 + 50 =
                // 500.
                if (_gpsDataEventGroup.GpsDataFilterEnabled.Data == true)
                {
                    GpsPositionUnfiltered position;
                    position = new GpsPositionUnfiltered();
                    position = _gpsDataEventGroup.PositionUnfiltered.Data;
                    if (position.Counter < _maxFilterCounter)
                    {
                        position.Latitude += GetDouble(buffer, cmdPos + 10, true);
                        position.Longitude += GetDouble(buffer, cmdPos + 18, true);
                        position.Altitude += GetDouble(buffer, cmdPos + 26, true) - geoidSeparation;
                        position.TimeStampTicks = now.Ticks;
                        position.Counter++;
                    }
                    else
                    {
                        position.Latitude = position.Latitude * (1 - 1.0 / _maxFilterCounter) + GetDouble(buffer, cmdPos + 10, true);
                        position.Longitude = position.Longitude * (1 - 1.0 / _maxFilterCounter) + GetDouble(buffer, cmdPos + 18, true);
                        position.Altitude = position.Altitude * (1 - 1.0 / _maxFilterCounter) + GetDouble(buffer, cmdPos + 26, true) - geoidSeparation;
                        position.TimeStampTicks = now.Ticks;
                        position.Counter = _maxFilterCounter;
                    }
                    _gpsDataEventGroup.PositionUnfiltered.Data = position;
                }
                else
                {
                    // Without filtering, each record replaces the published position outright.
                    GpsPosition position;
                    position = new GpsPosition();
                    position.Latitude = GetDouble(buffer, cmdPos + 10, true);
                    position.Longitude = GetDouble(buffer, cmdPos + 18, true);
                    position.Altitude = GetDouble(buffer, cmdPos + 26, true) - geoidSeparation;
                    position.TimeStampTicks = now.Ticks;
                    _gpsDataEventGroup.Position.Data = position;
                }
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: INS wrong position data");
            }

            try
            {
                float velNorth = GetFloat(buffer, cmdPos + 34, true);
                float velEast = GetFloat(buffer, cmdPos + 38, true);
                // Down velocity is negated, so VerticalSpeed is positive when climbing.
                float velDown = -GetFloat(buffer, cmdPos + 42, true);
                Knots knotSpeed = new Knots();
                // Ground speed uses only the horizontal components. For example, north 3 m/s and
                // east 4 m/s give 5 m/s, which Knots converts.
                knotSpeed.MetersPerSecondValue = Math.Sqrt(velNorth * velNorth + velEast * velEast);

                if (_gpsDataEventGroup.GpsDataFilterEnabled.Data == true)
                {
                    GpsSpeedUnfiltered speedU;
                    speedU = new GpsSpeedUnfiltered();
                    speedU = _gpsDataEventGroup.SpeedUnfiltered.Data;
                    if (speedU.Counter < _maxFilterCounter)
                    {
                        speedU.GroundSpeed += knotSpeed.KnotsValue;
                        speedU.VerticalSpeed += velDown;
                        // Atan2(east, north) gives the track clockwise from north in -180..180
                        // degrees; for example, east 1 and north 0 give 90, and east -1 gives -90.
                        speedU.GroundTrack += (Math.Atan2(velEast, velNorth) * 180.0 / Math.PI);
                        speedU.TimeStampTicks = now.Ticks;
                        speedU.Counter++;
                    }
                    else
                    {
                        speedU.GroundSpeed = speedU.GroundSpeed * (1 - 1.0 / _maxFilterCounter) + knotSpeed.KnotsValue;
                        speedU.VerticalSpeed = speedU.VerticalSpeed * (1 - 1.0 / _maxFilterCounter) + velDown;
                        speedU.GroundTrack = speedU.GroundTrack * (1 - 1.0 / _maxFilterCounter) + (Math.Atan2(velEast, velNorth) * 180.0 / Math.PI);
                        speedU.TimeStampTicks = now.Ticks;
                        speedU.Counter = _maxFilterCounter;
                    }
                    _gpsDataEventGroup.SpeedUnfiltered.Data = speedU;
                    // The instantaneous speed is published to GroundSpeedUnfiltered in both modes,
                    // whatever the filter setting.
                    _gpsDataEventGroup.GroundSpeedUnfiltered.Data = knotSpeed.KnotsValue;
                }
                else
                {
                    GpsSpeed speed;
                    speed = new GpsSpeed();
                    speed.GroundSpeed = knotSpeed.KnotsValue;
                    speed.VerticalSpeed = velDown;
                    speed.GroundTrack = (Math.Atan2(velEast, velNorth) * 180.0 / Math.PI);
                    speed.TimeStampTicks = now.Ticks;
                    _gpsDataEventGroup.Speed.Data = speed;
                    _gpsDataEventGroup.GroundSpeedUnfiltered.Data = knotSpeed.KnotsValue;
                }
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: INS wrong speed data");
            }

            try
            {
                GpsAttitude attitude;
                attitude = new GpsAttitude();
                attitude.Roll = GetDouble(buffer, cmdPos + 50, true);
                attitude.Pitch = GetDouble(buffer, cmdPos + 58, true);
                attitude.Heading = GetDouble(buffer, cmdPos + 66, true);
                attitude.TimeStampTicks = now.Ticks;
                // Headings above 360 skip publishing, so the previous attitude stays in place;
                // negative headings are not filtered here.
                if (attitude.Heading > 360.0)
                {
                    Logger.LogDebug($"GPS data, heading is strange and will be ignored {attitude.Heading:F1}");
                }
                else
                {
                    _gpsDataEventGroup.Attitude.Data = attitude;
                }
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: INS wrong attitude data");
            }

            return cmdPos + bodySize + 2;
        }

        /// <summary>
        /// Takes a body of at least 44 bytes and reads week and milliseconds at +2 and +4, status
        /// bytes at +8 and +9, velocity floats at +22, +26 and +30, and attitude floats at +34, +38
        /// and +42. A short body is skipped by the nominal 44 bytes.
        /// </summary>
        private int ProcessInsRmsMessage(byte[] buffer, int cmdPos, int bufferSize)
        {
            int bodySize = (int)buffer[cmdPos+1];
            if (bodySize < 44 || (cmdPos + bodySize) > bufferSize)
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: Message {0} INS RMS wrong length {1}", buffer[cmdPos], buffer[cmdPos+1]);
                return cmdPos + 44 + 2;
            }

            DateTime now = System.DateTime.Now;

            try
            {
                GpsWeeksAndSeconds weeksSeconds;
                weeksSeconds = new GpsWeeksAndSeconds();
                weeksSeconds.Weeks = GetUshort(buffer, cmdPos + 2, true);
                weeksSeconds.WeekSeconds = GetUint(buffer, cmdPos + 4, true) / 1000.0;
                weeksSeconds.TimeTag = 'G';
                weeksSeconds.TimeStampTicks = now.Ticks;
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: INS RMS wrong weeks_seconds data");
            }

            try
            {
                GpsStatus status;
                status = new GpsStatus();
                status = _gpsDataEventGroup.Status.Data;
                status.ImuAlignmentStatus = (byte)buffer[cmdPos+8];
                status.GnssStatus = (byte)buffer[cmdPos+9];
                status.TimeStampTicks = now.Ticks;
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: INS RMS wrong status data");
            }

            try
            {
                float velNorth = GetFloat(buffer, cmdPos + 22, true);
                float velEast = GetFloat(buffer, cmdPos + 26, true);
                float velDown = -GetFloat(buffer, cmdPos + 30, true);
                Knots knotSpeed = new Knots();
                knotSpeed.MetersPerSecondValue = Math.Sqrt(velNorth * velNorth + velEast * velEast);

                if (_gpsDataEventGroup.GpsDataFilterEnabled.Data == true)
                {
                    GpsSpeedUnfiltered speedU;
                    speedU = new GpsSpeedUnfiltered();
                    speedU = _gpsDataEventGroup.SpeedUnfiltered.Data;
                    if (speedU.Counter < _maxFilterCounter)
                    {
                        speedU.GroundSpeed += knotSpeed.KnotsValue;
                        speedU.VerticalSpeed += velDown;
                        speedU.GroundTrack += (Math.Atan2(velEast, velNorth) * 180.0 / Math.PI);
                        speedU.TimeStampTicks = now.Ticks;
                        speedU.Counter++;
                    }
                    else
                    {
                        speedU.GroundSpeed = speedU.GroundSpeed * (1 - 1.0 / _maxFilterCounter) + knotSpeed.KnotsValue;
                        speedU.VerticalSpeed = speedU.VerticalSpeed * (1 - 1.0 / _maxFilterCounter) + velDown;
                        speedU.GroundTrack = speedU.GroundTrack * (1 - 1.0 / _maxFilterCounter) + (Math.Atan2(velEast, velNorth) * 180.0 / Math.PI);
                        speedU.TimeStampTicks = now.Ticks;
                        speedU.Counter = _maxFilterCounter;
                    }
                }
                else
                {
                    GpsSpeed speed;
                    speed = new GpsSpeed();
                    speed.GroundSpeed = knotSpeed.KnotsValue;
                    speed.VerticalSpeed = velDown;
                    speed.GroundTrack = (Math.Atan2(velEast, velNorth) * 180.0 / Math.PI);
                    speed.TimeStampTicks = now.Ticks;
                }
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: INS RSM wrong speed data");
            }

            try
            {
                GpsAttitude attitude;
                attitude = new GpsAttitude();
                attitude.Roll = GetFloat(buffer, cmdPos + 34, true);
                attitude.Pitch = GetFloat(buffer, cmdPos + 38, true);
                attitude.Heading = GetFloat(buffer, cmdPos + 42, true);
                attitude.TimeStampTicks = now.Ticks;
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: INS RMS wrong attitude data");
            }

            return cmdPos + bodySize + 2;
        }

        /// <summary>
        /// Body layout: GPS week ushort at +3, seconds of week as a double at +5 (not
        /// milliseconds), and event id uint at +13. The capture record is published with IsValid
        /// true even when a field fails; a failed part instead gets a zero TimeStampTicks.
        /// </summary>
        private int ProcessEventMessage(byte[] buffer, int cmdPos, int bufferSize)
        {
            int bodySize = (int)buffer[cmdPos+1];

            if (bodySize < 15 || (cmdPos + bodySize) > bufferSize)
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: Message {0} EVENT wrong length {1}", buffer[cmdPos], buffer[cmdPos+1]);
                return cmdPos + 15 + 2;
            }
            DateTime now = System.DateTime.Now;
            GpsCaptureInfo info;
            info = new GpsCaptureInfo();

            try
            {
                info.weeksSeconds.Weeks = GetUshort(buffer, cmdPos + 3, true);
                info.weeksSeconds.WeekSeconds = GetDouble(buffer, cmdPos + 5, true);
                info.weeksSeconds.TimeTag = 'G';
                info.weeksSeconds.TimeStampTicks = now.Ticks;
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: EVENT wrong weeks_seconds data");
                info.weeksSeconds.TimeStampTicks = 0;
            }

            try
            {
                info.eventId.EventId = GetUint(buffer, cmdPos + 13, true);
                info.eventId.TimeStampTicks = now.Ticks;
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: EVENT wrong eventId data");
                info.eventId.TimeStampTicks = 0;
            }

            info.IsValid = true;

            _gpsDataEventGroup.Capture.Data = info;

            return cmdPos + bodySize + 2;
        }

        /// <summary>
        /// Body layout: week and milliseconds at +2 and +4, gimbal type, interface, stabilization
        /// and YDC status bytes at +8 to +11, roll, pitch and yaw floats at +12, +16 and +20, and
        /// seven raw mount status bytes at +24 to +30.
        /// </summary>
        private int ProcessGimbalDataMessage(byte[] buffer, int cmdPos, int bufferSize)
        {
            int bodySize = (int)buffer[cmdPos+1];

            if (bodySize < 29 || (cmdPos + bodySize) > bufferSize)
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: Message {0} PDOP wrong length {1}", buffer[cmdPos], buffer[cmdPos+1]);
                return cmdPos + 16 + 2;
            }

            DateTime now = System.DateTime.Now;

            try
            {
                GpsWeeksAndSeconds weeksSeconds;
                weeksSeconds = new GpsWeeksAndSeconds();
                weeksSeconds.Weeks = GetUshort(buffer, cmdPos + 2, true);
                weeksSeconds.WeekSeconds = GetUint(buffer, cmdPos + 4, true) / 1000.0;
                weeksSeconds.TimeTag = 'G';
                weeksSeconds.TimeStampTicks = now.Ticks;
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: Raw Gimbal Data wrong weeks_seconds data");
            }

            try
            {
                GpsGimbalDataAndStatus gimbalData;
                gimbalData = new GpsGimbalDataAndStatus();
                // Starts from the published gimbal data so fields not set here keep their values.
                gimbalData = _gpsDataEventGroup.GimbalData.Data;
                gimbalData.Type = (byte)buffer[cmdPos+8];
                gimbalData.InterfaceStatus = (byte)buffer[cmdPos+9];
                gimbalData.Stabilization = (byte)buffer[cmdPos+10];
                gimbalData.YawDriftCorrectionStatus = (byte)buffer[cmdPos+11];
                gimbalData.GimbalRoll = GetFloat(buffer, cmdPos + 12, true);
                gimbalData.GimbalPitch = GetFloat(buffer, cmdPos + 16, true);
                gimbalData.GimbalYaw = GetFloat(buffer, cmdPos + 20, true);
                StringBuilder rawStatusBuilder = new StringBuilder();
                // The seven bytes are joined as decimal numbers with no separator, so bytes 1, 0,
                // 12 give "1012".
                for (int statusByte = 0; statusByte < 7; statusByte++)
                {
                    rawStatusBuilder.Append(buffer[cmdPos + 24 + statusByte]);
                }
                gimbalData.RawMountStatus = rawStatusBuilder.ToString();
                gimbalData.TimeStampTicks = now.Ticks;
                _gpsDataEventGroup.GimbalData.Data = gimbalData;
            }
            catch
            {
                _gpsLog.LogWarning("GPS Applanix GSOF: Raw Gimbal Data wrong status data");
            }

            return cmdPos + bodySize + 2;
        }

        /// <summary>
        /// DCOL replies are ignored unless the mount type is the GNSS-controlled one. Records start
        /// at offset 0, with no page header. An unknown sub-command ends parsing, because its
        /// length cannot be known, while short records make their handler return bufferSize to end
        /// the loop.
        /// </summary>
        private void ProcessDcolMessage(byte[] buffer, int bufferSize)
        {
            if (_mountSettingsEventGroup.MountDeviceType.Data != MountDeviceEnum.Somag_GNSS_Controlled)
            {
                return;
            }

            int cmdPos = 0;

            while (cmdPos < bufferSize)
            {
                switch ((GsofDcolMsgType)buffer[cmdPos + 0])
                {
                    case GsofDcolMsgType.GsofDcolGetYdcConfig:
                        cmdPos = ProcessYdcConfigMessage(buffer, cmdPos, bufferSize);
                        break;
                    case GsofDcolMsgType.GsofDcolGetGimbalStab:
                        cmdPos = ProcessGimbalStabMessage(buffer, cmdPos, bufferSize);
                        break;
                    default:
                        _gpsLog.LogWarning("GPS Applanix GSOF DCOL: unsapported message type {0}", buffer[cmdPos]);
                        return;
                }
                _gpsDataEventGroup.GsofTimeStampTicks.Data = System.DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// A YDC config record is a fixed 22 bytes: sub-command, enable byte, four floats and a
        /// uint. A short record returns bufferSize so the DCOL loop stops.
        /// </summary>
        private int ProcessYdcConfigMessage(byte[] buffer, int cmdPos, int bufferSize)
        {
            if (cmdPos + 22 > bufferSize)
            {
                _gpsLog.LogWarning("GPS Applanix GSOF DCOL: Message {0} YDC Config wrong length {1}", buffer[cmdPos], bufferSize - cmdPos);
                return bufferSize;
            }

            _ydcConfig.Enable = buffer[cmdPos+1];
            _ydcConfig.DesiredHeading = GetFloat(buffer, cmdPos + 2, true);
            _ydcConfig.ActivationThreshold = GetFloat(buffer, cmdPos + 6, true);
            _ydcConfig.CutOffPeriod = GetFloat(buffer, cmdPos + 10, true);
            _ydcConfig.Gain = GetFloat(buffer, cmdPos + 14, true);
            _ydcConfig.CorrectionMethod = GetUint(buffer, cmdPos + 18, true);

            // Marks the config as received even when it reports disabled; only an enable byte of
            // exactly 1 latches _ydcEnabled.
            _ydcConfigValid = true;
            if (_ydcConfig.Enable == 1)
            {
                _ydcEnabled = true;
            }

            _gpsLog.LogInformation("Get YDC Config: {0} {1} {2} {3} {4} {5}", _ydcConfig.Enable, 
                                                                             _ydcConfig.DesiredHeading, 
                                                                             _ydcConfig.ActivationThreshold, 
                                                                             _ydcConfig.CutOffPeriod, 
                                                                             _ydcConfig.Gain, 
                                                                             _ydcConfig.CorrectionMethod);

            return cmdPos + 22;
        }

        /// <summary>
        /// A two-byte record. 0 maps to GoodInManMode and any other value to GoodInStabMode, and
        /// WriteData's stopping and starting states wait for exactly these values.
        /// </summary>
        private int ProcessGimbalStabMessage(byte[] buffer, int cmdPos, int bufferSize)
        {
            if (cmdPos + 2 > bufferSize)
            {
                _gpsLog.LogWarning("GPS Applanix GSOF DCOL: Message {0} Gimbal Stab wrong length {1}", buffer[cmdPos], bufferSize - cmdPos);
                return bufferSize;
            }

            if (buffer[cmdPos+1] == (byte)DcolGimbalStab.GimbalStabOff)
            {
                _mountDataEventGroup.GeneralStatus.Data = iXFlight.EventGroups.MountState.GoodInManMode;
            }
            else
            {
                _mountDataEventGroup.GeneralStatus.Data = iXFlight.EventGroups.MountState.GoodInStabMode;
            }

            _gimbalStabValid = true;

            _gpsLog.LogInformation("Get Gimbal Stab: {0}", _mountDataEventGroup.GeneralStatus.Data);

            return cmdPos + 2;
        }


        /// <summary>
        /// Accepts a start or stop reply by its first byte only. Setting cmdPos to bufferSize ends
        /// the loop after one record, and _loggingEnabled is not changed by replies.
        /// </summary>
        private void ProcessLoggingMessage(byte[] buffer, int bufferSize)
        {
            int cmdPos = 0;

            while (cmdPos < bufferSize)
            {
                switch ((GsofLoggingMsgType)buffer[cmdPos + 0])
                {
                    case GsofLoggingMsgType.GsofLoggingStart:
                    case GsofLoggingMsgType.GsofLoggingStop:
                        break;
                    default:
                        _gpsLog.LogWarning("GPS Applanix GSOF DCOL: unsapported message type {0}", buffer[cmdPos]);
                        return;
                }
                _gpsDataEventGroup.GsofTimeStampTicks.Data = System.DateTime.Now.Ticks;
                cmdPos = bufferSize;
            }
        }

        /// <summary>
        /// Loops until _isRunning is false. Each pass first ensures logging is started if
        /// requested, then steps the mount state machine while the port is open and the mount type
        /// is GNSS-controlled, otherwise resets mount state. Every pass sleeps 100 to 200 ms, or
        /// 1000 ms when disconnected, except the state transitions that break without sleeping.
        /// </summary>
        protected virtual void WriteData()
        {
            // True only when time triggering controls start and stop and is also allowed to
            // activate the mount.
            bool isTimeTrigerring()
            {
                return _mountSettingsEventGroup.TimeTriggeringStartStop.Data && _mountSettingsEventGroup.TimeTriggeringActivatesMount.Data;
            }

            // True when the aircraft is on a line, outside the exit delay, and the next image is
            // due sooner than the stab mode lead time.
            bool isEnteringFlightLine()
            {
                return _flightViewEventGroup.OwnShipOnFlightLine.Data && !_flightViewEventGroup.InExitLineDelay.Data &&
                    (_flightViewEventGroup.TimeToNextImageDataEvent.Data < _mountSettingsEventGroup.TimeToStartStabMode.Data);
            }

            // stopTimeMs is an absolute millisecond deadline set near a line end; 0 means none.
            // ydcConfigInitialised records that YDC was enabled at initialization, so a disable is
            // sent once if the mount type later changes.
            long stopTimeMs = 0;
            bool ydcConfigInitialised = false;

            try
            {
                _gpsLog.LogInformation("{0} started", _gpsDeviceWriteThread.Name);
                // GetMessage's raw log times are measured from here too.
                _startTime = System.DateTime.Now;
                TimeSpan runTime = new TimeSpan(System.DateTime.Now.Ticks - _startTime.Ticks);
                _gpsRawLog.LogInformation(":" + (long)runTime.TotalMilliseconds + ":" + GetDeviceType().ToString());
                while (_isRunning)
                {
                    // Called every pass, but StartGpsLogging sends only while _loggingEnabled is
                    // false, so this results in one start command until a stop is sent.
                    if ((_port != null) && _port.IsPortOpen() && (_gpsPortEventGroup.GpsApplanixLogging.Data == true))
                    {
                        StartGpsLogging();
                    }

                    if (_port != null && _port.IsPortOpen() &&
                        (_mountSettingsEventGroup.MountDeviceType.Data == MountDeviceEnum.Somag_GNSS_Controlled))
                    {
                        switch (_mountState)
                        {
                            // Undefined: asks for both configs and marks the mount NotReady; the
                            // replies are handled by ProcessDcolMessage.
                            default:
                                RequestYdcConfig();
                                RequestGimbalStabilization();
                                _mountState = MountState.Initializing;
                                _mountDataEventGroup.GeneralStatus.Data = iXFlight.EventGroups.MountState.NotReady;
                                _gpsLog.LogInformation("Somag mount controlled via Applanix GPS");
                                Thread.Sleep(200);
                                break;
                            case MountState.Initializing:
                                // Waits for both replies, repeating the requests every 200 ms.
                                // Once both arrive it sends YDC enable with stab off and
                                // re-requests both. It leaves Initializing only after a config
                                // reply reports enable 1, so until then this block repeats every
                                // 100 ms.
                                if (_ydcConfigValid && _gimbalStabValid)
                                {
                                    AboutMount mountAbout = _mountDataEventGroup.About.Data;
                                    mountAbout.Type = "Somag GSM4000";
                                    _mountDataEventGroup.About.Data = mountAbout;
                                    _mountDataEventGroup.GeneralStatus.Data = iXFlight.EventGroups.MountState.NotReady;
                                    InitFlightLineControl(true);
                                    ydcConfigInitialised = true;
                                    if (_ydcEnabled)
                                    {
                                        _mountState = MountState.StoppingFlightLine;
                                        _gpsLog.LogInformation("Somag mount Initialised");
                                    }
                                    Thread.Sleep(100);
                                    break;
                                }
                                RequestYdcConfig();
                                RequestGimbalStabilization();
                                Thread.Sleep(200);
                                break;
                            // Resends stab off every 100 ms until a stab reply reports
                            // GoodInManMode.
                            case MountState.StoppingFlightLine:
                                if (_mountDataEventGroup.GeneralStatus.Data == iXFlight.EventGroups.MountState.GoodInManMode)
                                {
                                    _mountState = MountState.OutOfFlightLine;
                                    _gpsLog.LogInformation("Mount State: MAN mode");
                                    break;
                                }
                                StopFlightLine();
                                Thread.Sleep(100);
                                break;
                            case MountState.OutOfFlightLine:
                                // Starts stabilization only when the flight plan is not Bad and
                                // either time triggering or entering a line applies.
                                if (_flightViewEventGroup.FlightPlanStatusDataEvent.Data != FlightPlanState.Bad &&
                                    (isTimeTrigerring() || isEnteringFlightLine()))
                                {
                                    StartFlightLine();
                                    _mountState = MountState.StartingFlightLine;
                                    Thread.Sleep(100);
                                    break;
                                }
                                Thread.Sleep(100);
                                break;
                            // Resends the start every 100 ms until a stab reply reports
                            // GoodInStabMode.
                            case MountState.StartingFlightLine:
                                if (_mountDataEventGroup.GeneralStatus.Data == iXFlight.EventGroups.MountState.GoodInStabMode)
                                {
                                    _mountState = MountState.InFlightLine;
                                    _gpsLog.LogInformation("Mount State: STAB mode");
                                    break;
                                }
                                StartFlightLine();
                                Thread.Sleep(100);
                                break;
                            case MountState.InFlightLine:
                                // Stops at once when the plan turns Bad, or when the aircraft
                                // leaves the line without time triggering.
                                if ((_flightViewEventGroup.FlightPlanStatusDataEvent.Data == FlightPlanState.Bad) || 
                                    (!isTimeTrigerring() && !_flightViewEventGroup.OwnShipOnFlightLine.Data))
                                {
                                    StopFlightLine();
                                    _mountState = MountState.StoppingFlightLine;
                                    Thread.Sleep(100);
                                    break;
                                }
                                // Within 2 s of the line end, the deadline is now plus
                                // (TimeToStopStabMode + TimeToLineEnd) seconds, with the sum
                                // truncated by the long cast. For example, 3.0 + 1.5 gives 4 s, so
                                // now + 4000 ms.
                                if ((_flightViewEventGroup.FlightPlanStatusDataEvent.Data == FlightPlanState.Bad) || 
                                    (_flightViewEventGroup.OwnShipOnFlightLine.Data && (_flightViewEventGroup.TimeToLineEndDataEvent.Data < 2.0)))
                                {
                                    DateTime now = DateTime.Now;
                                    // Both this state and EndOfFlightLine take milliseconds from
                                    // DateTime ticks the same way, so the deadline and the check
                                    // share one scale.
                                    var timeNow = new TimeSpan((long)now.Ticks);
                                    stopTimeMs = (long)timeNow.TotalMilliseconds +
                                                 ((long)(_mountSettingsEventGroup.TimeToStopStabMode.Data + _flightViewEventGroup.TimeToLineEndDataEvent.Data) * 1000);
                                    _mountState = MountState.EndOfFlightLine;
                                    break;
                                }
                                Thread.Sleep(100);
                                break;
                            case MountState.EndOfFlightLine:
                                {
                                    DateTime now = DateTime.Now;
                                    var timeNow = new TimeSpan((long)now.Ticks);
                                    // The stop waits for the deadline and is held off while time
                                    // triggering is active; the stopTimeMs > 0 check ignores an
                                    // unset deadline.
                                    if (!isTimeTrigerring() && (stopTimeMs > 0) && ((long)timeNow.TotalMilliseconds >= stopTimeMs))
                                    {
                                        StopFlightLine();
                                        _mountState = MountState.StoppingFlightLine;
                                        Thread.Sleep(100);
                                        break;
                                    }
                                    Thread.Sleep(100);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Clearing the flags and state makes a reconnect re-run initialization
                        // from Undefined.
                        _ydcConfigValid = false;
                        _ydcEnabled = false;
                        _gimbalStabValid = false;
                        _mountState = MountState.Undefined;
                        if (_mountSettingsEventGroup.MountDeviceType.Data == MountDeviceEnum.Somag_GNSS_Controlled)
                        {
                            _mountDataEventGroup.GeneralStatus.Data = iXFlight.EventGroups.MountState.NotConnected;
                        }
                        // If the port is open but the mount type has changed away after
                        // initialization, YDC disable and stab off are sent once.
                        if ((_port != null) && _port.IsPortOpen() && 
                            (_mountSettingsEventGroup.MountDeviceType.Data != MountDeviceEnum.Somag_GNSS_Controlled))
                        {
                            if (ydcConfigInitialised)
                            {
                                InitFlightLineControl(false);
                                ydcConfigInitialised = false;
                            }
                        }
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (ThreadInterruptedException interruptedException)
            {
                // Terminate's Interrupt surfaces here, usually out of Thread.Sleep; finally logs
                // the stop in every exit path.
                _gpsLog.LogInformation("{0} interrupted: {1}", _gpsDeviceWriteThread.Name, interruptedException.Message);
            }
            finally
            {
                _gpsLog.LogInformation("{0} stopped", _gpsDeviceWriteThread.Name);
            }
        }

        /// <summary>
        /// Sends YDC enable or disable, always turns stabilization off, then re-requests both so
        /// the replies refresh the validity flags and mount status.
        /// </summary>
        public void InitFlightLineControl(bool isEnabled)
        {
            if (isEnabled )
            {
                SendYdcEnable();
            }
            else
            {
                SendYdcDisable();
            }
            SendStopGimbalStabilization();
            RequestYdcConfig();
            RequestGimbalStabilization();
        }

        /// <summary>
        /// In Average_Groundtrack heading mode it first re-sends YDC enable, which then carries the
        /// current line heading, and turns stab on. The stab reply is what moves WriteData out of
        /// StartingFlightLine.
        /// </summary>
        public void StartFlightLine()
        {
            if (_mountSettingsEventGroup.MountHeadingDirectionMode.Data == MountHeadingDirection.Average_Groundtrack)
            {
                SendYdcEnable();
            }
            SendStartGimbalStabilization();
            if (_mountSettingsEventGroup.MountHeadingDirectionMode.Data == MountHeadingDirection.Average_Groundtrack)
            {
                RequestYdcConfig();
            }
            RequestGimbalStabilization();
        }

        /// <summary>
        /// Only turns stabilization off and asks for confirmation; the YDC config is left as it is.
        /// </summary>
        public void StopFlightLine()
        {
            SendStopGimbalStabilization();
            RequestGimbalStabilization();
        }

        /// <summary>
        /// Seven bytes: STX, status 0, type 200, length 1, sub-command 50, checksum, ETX. The
        /// checksum is 0+200+1+50 = 251.
        /// </summary>
        private void RequestGimbalStabilization()
        {
            Array.Clear(_outBuffer, 0, _outBuffer.Length);
            _outBuffer[0] = GSOF_STX;
            _outBuffer[1] = 0;
            _outBuffer[2] = GSOF_DCOL;
            _outBuffer[3] = 1;
            _outBuffer[4] = (byte)GsofDcolMsgType.GsofDcolGetGimbalStab;
            _outBuffer[5] = (byte)(_outBuffer[1] + _outBuffer[2] + _outBuffer[3] + _outBuffer[4]);
            _outBuffer[6] = GSOF_ETX;
            _gpsLog.LogInformation("Request Gimbal Stab");
            SendMessage(7);
        }

        /// <summary>
        /// Eight bytes with payload [51, 1]; checksum 0+200+2+51+1 = 254.
        /// </summary>
        private void SendStartGimbalStabilization()
        {
            Array.Clear(_outBuffer, 0, _outBuffer.Length);
            _outBuffer[0] = GSOF_STX;
            _outBuffer[1] = 0;
            _outBuffer[2] = GSOF_DCOL;
            _outBuffer[3] = 2;
            _outBuffer[4] = (byte)GsofDcolMsgType.GsofDcolSetGimbalStab;
            _outBuffer[5] = (byte)DcolGimbalStab.GimbalStabOn;
            _outBuffer[6] = (byte)(_outBuffer[1] + _outBuffer[2] + _outBuffer[3] + _outBuffer[4] + _outBuffer[5]);
            _outBuffer[7] = GSOF_ETX;
            _gpsLog.LogInformation("Set Gimbal Stab: {0}", (byte)DcolGimbalStab.GimbalStabOn);
            SendMessage(8);
        }

        /// <summary>
        /// Same as the start packet but with value 0; checksum 0+200+2+51+0 = 253.
        /// </summary>
        private void SendStopGimbalStabilization()
        {
            Array.Clear(_outBuffer, 0, _outBuffer.Length);
            _outBuffer[0] = GSOF_STX;
            _outBuffer[1] = 0;
            _outBuffer[2] = GSOF_DCOL;
            _outBuffer[3] = 2;
            _outBuffer[4] = (byte)GsofDcolMsgType.GsofDcolSetGimbalStab;
            _outBuffer[5] = (byte)DcolGimbalStab.GimbalStabOff;
            _outBuffer[6] = (byte)(_outBuffer[1] + _outBuffer[2] + _outBuffer[3] + _outBuffer[4] + _outBuffer[5]);
            _outBuffer[7] = GSOF_ETX;
            _gpsLog.LogInformation("Set Gimbal Stab: {0}", (byte)DcolGimbalStab.GimbalStabOff);
            SendMessage(8);
        }

        /// <summary>
        /// Like RequestGimbalStabilization with sub-command 48; checksum 0+200+1+48 = 249.
        /// </summary>
        private void RequestYdcConfig()
        {
            Array.Clear(_outBuffer, 0, _outBuffer.Length);
            _outBuffer[0] = GSOF_STX;
            _outBuffer[1] = 0;
            _outBuffer[2] = GSOF_DCOL;
            _outBuffer[3] = 1;
            _outBuffer[4] = (byte)GsofDcolMsgType.GsofDcolGetYdcConfig;
            _outBuffer[5] = (byte)(_outBuffer[1] + _outBuffer[2] + _outBuffer[3] + _outBuffer[4]);
            _outBuffer[6] = GSOF_ETX;
            _gpsLog.LogInformation("Request YDC Config");
            SendMessage(7);
        }

        /// <summary>
        /// Builds a 28-byte packet whose 22-byte payload sits at bytes 4 to 25: sub-command 49,
        /// enable, desired heading float at 6, threshold at 10, cut-off at 14, gain at 18 and
        /// method uint at 22. _ydcConfig.Enable is set locally before any reply confirms it.
        /// </summary>
        private void SendYdcEnable()
        {
            byte checksum = 0;
            _ydcConfig.Enable = 1;
            Array.Clear(_outBuffer, 0, _outBuffer.Length);
            _outBuffer[0] = GSOF_STX;
            _outBuffer[1] = 0;
            _outBuffer[2] = GSOF_DCOL;
            _outBuffer[3] = 22;
            _outBuffer[4] = (byte)GsofDcolMsgType.GsofDcolSetYdcConfig;
            _outBuffer[5] = _ydcConfig.Enable;
            SetFloat(_outBuffer, 10, _ydcConfig.ActivationThreshold, true);
            SetFloat(_outBuffer, 14, _ydcConfig.CutOffPeriod, true);
            SetFloat(_outBuffer, 18, _ydcConfig.Gain, true);
            // The line heading is sent with FollowDesiredHeading only when the plan is not Bad and
            // the mode is Average_Groundtrack; otherwise the heading is 0 and the method is
            // FollowMeanTrack.
            if (_flightViewEventGroup.FlightPlanStatusDataEvent.Data != FlightPlanState.Bad &&
                _mountSettingsEventGroup.MountHeadingDirectionMode.Data == MountHeadingDirection.Average_Groundtrack)
            {
                SetFloat(_outBuffer, 6, (float)_flightViewEventGroup.LineHeadingDataEvent.Data, true);
                SetUint(_outBuffer, 22, (uint)DcolCorrectionMethod.FollowDesiredHeading, true);
                _gpsLog.LogInformation("Set Start YDC Config: {0} {1} {2} {3} {4} {5}", _ydcConfig.Enable,
                                                                                       (float)_flightViewEventGroup.LineHeadingDataEvent.Data,
                                                                                       _ydcConfig.ActivationThreshold,
                                                                                       _ydcConfig.CutOffPeriod,
                                                                                       _ydcConfig.Gain,
                                                                                       (uint)DcolCorrectionMethod.FollowDesiredHeading);
            }
            else
            {
                SetFloat(_outBuffer, 6, 0, true);
                SetUint(_outBuffer, 22, (uint)DcolCorrectionMethod.FollowMeanTrack, true);
                _gpsLog.LogInformation("Set Start YDC Config: {0} {1} {2} {3} {4} {5}", _ydcConfig.Enable,
                                                                                       (float)_flightViewEventGroup.LineHeadingDataEvent.Data,
                                                                                       _ydcConfig.ActivationThreshold,
                                                                                       _ydcConfig.CutOffPeriod,
                                                                                       _ydcConfig.Gain,
                                                                                       (uint)DcolCorrectionMethod.FollowMeanTrack);
            }
            // Sums bytes 1 to 25, meaning status, type, length and the 22 payload bytes, wrapping
            // at 256.
            for (int i = 1; i < 26; i++)
            {
                checksum = (byte)(checksum + _outBuffer[i]);
            }
            _outBuffer[26] = checksum;
            _outBuffer[27] = GSOF_ETX;
            SendMessage(28);
        }

        /// <summary>
        /// Same layout as SendYdcEnable with enable 0, heading 0 and FollowMeanTrack.
        /// </summary>
        private void SendYdcDisable()
        {
            byte checksum = 0;
            _ydcConfig.Enable = 0;
            Array.Clear(_outBuffer, 0, _outBuffer.Length);
            _outBuffer[0] = GSOF_STX;
            _outBuffer[1] = 0;
            _outBuffer[2] = GSOF_DCOL;
            _outBuffer[3] = 22;
            _outBuffer[4] = (byte)GsofDcolMsgType.GsofDcolSetYdcConfig;
            _outBuffer[5] = _ydcConfig.Enable;
            SetFloat(_outBuffer, 6, 0, true); // Desired heading not used
            SetFloat(_outBuffer, 10, _ydcConfig.ActivationThreshold, true);
            SetFloat(_outBuffer, 14, _ydcConfig.CutOffPeriod, true);
            SetFloat(_outBuffer, 18, _ydcConfig.Gain, true);
            SetUint(_outBuffer, 22, (uint)DcolCorrectionMethod.FollowMeanTrack, true); // Correction method not used

            _gpsLog.LogInformation("Set Stop YDC Config: {0} {1} {2} {3} {4} {5}", _ydcConfig.Enable,
                                                                                    (float)_flightViewEventGroup.LineHeadingDataEvent.Data,
                                                                                    _ydcConfig.ActivationThreshold,
                                                                                    _ydcConfig.CutOffPeriod,
                                                                                    _ydcConfig.Gain,
                                                                                    (uint)DcolCorrectionMethod.FollowMeanTrack);
            for (int i = 1; i < 26; i++)
            {
                checksum = (byte)(checksum + _outBuffer[i]);
            }
            _outBuffer[26] = checksum;
            _outBuffer[27] = GSOF_ETX;
            SendMessage(28);
        }

        /// <summary>
        /// Guarded by _loggingEnabled, so repeated calls from the write loop send only one start.
        /// </summary>
        public void StartGpsLogging()
        {
            if (_loggingEnabled == false)
            {
                SendLoggingStart();
            }
        }

        /// <summary>
        /// Sends only if a start was sent earlier, so Terminate without a prior start sends
        /// nothing.
        /// </summary>
        public void StopGpsLogging()
        {
            if (_loggingEnabled == true)
            {
                SendLoggingStop();
            }
        }

        /// <summary>
        /// Fifteen bytes: STX, status 0, type 76, length 9, sub-command 8, eight bytes of
        /// "DEFAULT\0" at 5 to 12, checksum of bytes 1 to 12 at 13, then ETX. The enabled flags are
        /// set right after sending, without waiting for a reply.
        /// </summary>
        private void SendLoggingStart()
        {
            byte checksum = 0;
            Array.Clear(_outBuffer, 0, _outBuffer.Length);
            _outBuffer[0] = GSOF_STX;
            _outBuffer[1] = 0;
            _outBuffer[2] = GSOF_LOGGING;
            _outBuffer[3] = 9;
            _outBuffer[4] = (byte)GsofLoggingMsgType.GsofLoggingStart;
            // The eight characters including the terminator fill bytes 5 to 12, which together
            // with the sub-command make up the length of 9.
            SetString(_outBuffer, 5, "DEFAULT\0");
            for (int i = 1; i < 13; i++)
            {
                checksum = (byte)(checksum + _outBuffer[i]);
            }
            _outBuffer[13] = checksum;
            _outBuffer[14] = GSOF_ETX;
            _gpsLog.LogInformation("Send Start Logging");
            SendMessage(15);
            _loggingEnabled = true;
            _gpsPortEventGroup.GpsApplanixLoggingIsRunning.Data = true;
        }

        /// <summary>
        /// Same layout as SendLoggingStart with sub-command 9; the flags are cleared right after
        /// sending.
        /// </summary>
        private void SendLoggingStop()
        {
            byte checksum = 0;
            Array.Clear(_outBuffer, 0, _outBuffer.Length);
            _outBuffer[0] = GSOF_STX;
            _outBuffer[1] = 0;
            _outBuffer[2] = GSOF_LOGGING;
            _outBuffer[3] = 9;
            _outBuffer[4] = (byte)GsofLoggingMsgType.GsofLoggingStop;
            SetString(_outBuffer, 5, "DEFAULT\0");
            for (int i = 1; i < 13; i++)
            {
                checksum = (byte)(checksum + _outBuffer[i]);
            }
            _outBuffer[13] = checksum;
            _outBuffer[14] = GSOF_ETX;
            _gpsLog.LogInformation("Send Stop Logging");
            SendMessage(15);
            _loggingEnabled = false;
            _gpsPortEventGroup.GpsApplanixLoggingIsRunning.Data = false;
        }



        /// <summary>
        /// Writes the first msgSize bytes of _outBuffer under _writeMutex. If the port is null or
        /// closed, nothing is written and no error is raised.
        /// </summary>
        protected void SendMessage(byte msgSize)
        {
            _writeMutex.WaitOne();
            if (_port != null && _port.IsPortOpen())
            {
                _port.WriteData(_outBuffer, msgSize);
            }
            _writeMutex.ReleaseMutex();
        }
    }
}
