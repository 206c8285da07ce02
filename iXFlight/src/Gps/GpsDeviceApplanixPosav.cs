/*
 * Reassembles framed binary records from a byte stream and publishes what they carry to shared GPS
 * data slots. GetMessage runs a byte-at-a-time state machine. Its state and the partial frame live
 * in fields, so one frame may span several calls. A frame that ends with '$' '#' and whose 16-bit
 * word sum is zero is passed to ProcessMessage and written to the raw log. ProcessMessage picks a
 * handler by the 16-bit field at offset 4, and each handler checks that field and the byte count
 * at offset 6 before reading fixed offsets. Handlers fill time, position, speed, attitude, status,
 * geoid, capture and gimbal slots in separate try blocks, and several start from the slot's
 * current value so fields set by other group types are kept.
 */
using System;
using System.Text;
using iXFlight.Infrastructure;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;

namespace iXFlight.Gps
{
    internal class GpsDeviceApplanixPosav : GpsDeviceApplanixBinary
    {
        #region Class Variables

        /// <summary>
        /// Current parser state. Its default is the first enum member, PosavStart1, so the first
        /// call starts by hunting for '$'.
        /// </summary>
        private PosavMsgState _msgState;
        /// <summary>
        /// Byte count of the current frame, built from the two count bytes with the low byte first.
        /// </summary>
        private ushort _msgByteCount;
        /// <summary>
        /// Word sum of the last completed frame. A frame is accepted only when this is zero.
        /// </summary>
        private ushort _msgChecksum;
        /// <summary>
        /// Next write position in _msgData, which is also the length of the frame collected so far.
        /// It is reset only in the resync code below the switch in GetMessage.
        /// </summary>
        private ushort _msgDataIndex;

        #endregion Class Variables

        #region Class Constructors

        public GpsDeviceApplanixPosav(GpsDataEventGroup dataEventGroup, ApplicationLog gpsLog, ApplicationLog gpsRawLog)
                : base(dataEventGroup, gpsLog, gpsRawLog)
        {
        }

        #endregion Class Constructors

        #region Class Members

        public override void EnableDevice()
        {
            // The thread is started by the base class helper under this name.
            StartDeviceThread("GpsApplanixPosavThread");
        }

        public override EventGroups.GpsDevice GetDeviceType()
        {
            return EventGroups.GpsDevice.ApplanixPosav;
        }

        protected override void GetMessage(byte[] buffer, int bufferSize)
        {
            // Each case that accepts a byte stores it and advances bufferIndex. Each case that
            // rejects a byte sets PosavStart1 and continues without advancing, so the resync code
            // below the switch sees the same byte again and can start a new frame if it is '$'.
            int bufferIndex = 0;
            while (bufferIndex < bufferSize)
            {
                switch (_msgState)
                {
                    // Breaking out of the switch, rather than continuing, sends every byte seen in
                    // this state to the resync code after the switch.
                    case PosavMsgState.PosavStart1:
                        break;
                    case PosavMsgState.PosavStart2:
                        // Second fixed header byte. It is stored because the whole frame, header
                        // included, goes into the checksum and the raw log.
                        if (buffer[bufferIndex] == 0x47)
                        {
                            _msgState = PosavMsgState.PosavStart3;
                            _msgData[_msgDataIndex] = buffer[bufferIndex];
                            _msgDataIndex++;
                            bufferIndex++;
                            continue;
                        }
                        else
                        {
                            // Mismatch: the partial frame is dropped, and the byte is not consumed
                            // so it can be re-tested as a '$'.
                            _msgState = PosavMsgState.PosavStart1;
                            continue;
                        }

                    case PosavMsgState.PosavStart3:
                        // Third fixed header byte, with the same accept and reject rule as the
                        // previous state.
                        if (buffer[bufferIndex] == 0x52)
                        {
                            _msgState = PosavMsgState.PosavStart4;
                            _msgData[_msgDataIndex] = buffer[bufferIndex];
                            _msgDataIndex++;
                            bufferIndex++;
                            continue;
                        }
                        else
                        {
                            _msgState = PosavMsgState.PosavStart1;
                            continue;
                        }

                    case PosavMsgState.PosavStart4:
                        // Fourth fixed header byte. After it the frame holds 4 bytes.
                        if (buffer[bufferIndex] == 0x50)
                        {
                            _msgState = PosavMsgState.PosavGroupId1;
                            _msgData[_msgDataIndex] = buffer[bufferIndex];
                            _msgDataIndex++;
                            bufferIndex++;
                            continue;
                        }
                        else
                        {
                            _msgState = PosavMsgState.PosavStart1;
                            continue;
                        }

                    // The two group ID bytes are stored unchecked. ProcessMessage reads them back
                    // from offset 4.
                    case PosavMsgState.PosavGroupId1:
                        _msgState = PosavMsgState.PosavGroupId2;
                        _msgData[_msgDataIndex] = buffer[bufferIndex];
                        _msgDataIndex++;
                        bufferIndex++;
                        continue;

                    case PosavMsgState.PosavGroupId2:
                        _msgState = PosavMsgState.PosavCount1;
                        _msgData[_msgDataIndex] = buffer[bufferIndex];
                        _msgDataIndex++;
                        bufferIndex++;
                        continue;

                    case PosavMsgState.PosavCount1:
                        _msgState = PosavMsgState.PosavCount2;
                        // The low byte of the count is taken first. The high byte is added in the
                        // next state.
                        _msgByteCount = buffer[bufferIndex];
                        _msgData[_msgDataIndex] = buffer[bufferIndex];
                        _msgDataIndex++;
                        bufferIndex++;
                        continue;

                    case PosavMsgState.PosavCount2:
                        // The high byte is shifted by 8 and added. For example, bytes 132 and 0
                        // give 132, and bytes 16 and 1 give 272.
                        _msgByteCount += (ushort)(buffer[bufferIndex] << 8);
                        // A whole frame is the 8 header bytes plus the count, which already covers
                        // the checksum and the terminator. A frame that would not fit in _msgData
                        // is dropped here, so the data state never writes past its end. The byte
                        // is not consumed.
                        if (_msgByteCount + 8 > _msgData.Length) //POSAV_PACKET_OVERHEAD
                        {
                            _msgState = PosavMsgState.PosavStart1;
                            continue;
                        }
                        _msgState = PosavMsgState.PosavData;
                        _msgData[_msgDataIndex] = buffer[bufferIndex];
                        _msgDataIndex++;
                        bufferIndex++;
                        continue;

                    case PosavMsgState.PosavData:
                        // Every byte is stored without inspection. A '$' inside the data does not
                        // restart the frame.
                        _msgData[_msgDataIndex] = buffer[bufferIndex];
                        _msgDataIndex++;
                        bufferIndex++;
                        // Data stops at count + 4, which leaves room for 2 checksum and 2
                        // terminator bytes. For example, with count 132, data fills up to index
                        // 136, the checksum sits at 136–137, '$' at 138 and '#' at 139, for a
                        // total of 140 = count + 8. With count below 4, one data byte is still
                        // stored, because the index is already 8 when this state starts.
                        if (_msgDataIndex >= (_msgByteCount + 8 - 4)) //POSAV_PACKET_OVERHEAD
                        {
                            _msgState = PosavMsgState.PosavChecksum1;
                        }
                        continue;

                    // The checksum bytes are only stored. They are checked as part of the
                    // whole-frame word sum, not compared on their own.
                    case PosavMsgState.PosavChecksum1:
                        _msgState = PosavMsgState.PosavChecksum2;
                        _msgData[_msgDataIndex] = buffer[bufferIndex];
                        _msgDataIndex++;
                        bufferIndex++;
                        continue;

                    case PosavMsgState.PosavChecksum2:
                        _msgState = PosavMsgState.PosavEnd1;
                        _msgData[_msgDataIndex] = buffer[bufferIndex];
                        _msgDataIndex++;
                        bufferIndex++;
                        continue;

                    case PosavMsgState.PosavEnd1:
                        // First terminator byte. Anything else drops the frame and is re-tested as
                        // a possible start '$'.
                        if (buffer[bufferIndex] == '$')
                        {
                            _msgState = PosavMsgState.PosavEnd2;
                            _msgData[_msgDataIndex] = buffer[bufferIndex];
                            _msgDataIndex++;
                            bufferIndex++;
                            continue;
                        }
                        else
                        {
                            _msgState = PosavMsgState.PosavStart1;
                            continue;
                        }

                    case PosavMsgState.PosavEnd2:
                        // The state is reset first, so every path through this case ends the
                        // frame. A byte other than '#' is not consumed and gets rescanned as a
                        // possible start.
                        _msgState = PosavMsgState.PosavStart1;
                        if (buffer[bufferIndex] == '#')
                        {
                            _msgData[_msgDataIndex] = buffer[bufferIndex];
                            _msgDataIndex++;
                            bufferIndex++;
                            // The sum runs over the whole frame, checksum bytes included. A
                            // correct checksum makes the 16-bit total wrap to zero.
                            _msgChecksum = CalculateChecksum(_msgData, _msgDataIndex);
                            if (_msgChecksum == 0)
                            {
                                ProcessMessage(_msgData, _msgDataIndex);
                                // Elapsed time since the base class _startTime, logged as whole
                                // milliseconds.
                                TimeSpan timeSpan = new TimeSpan(DateTime.Now.Ticks - _startTime.Ticks);
                                StringBuilder logString = new StringBuilder();
                                // Writes the frame as decimal byte values separated by commas,
                                // with no trailing comma. _msgDataIndex is at least 9 here, so the
                                // last element exists.
                                for (int index = 0; index < (_msgDataIndex - 1); index++)
                                {
                                    logString.Append(_msgData[index] + ",");
                                }
                                logString.Append(_msgData[_msgDataIndex - 1]);
                                _gpsRawLog.LogInformation(":" + (long)timeSpan.TotalMilliseconds + ":POSAV:" + logString.ToString());
                            }
                            else
                            {
                                _msgState = PosavMsgState.PosavStart1;
                            }
                        }
                        continue;
                }

                // Reached for each byte handled in PosavStart1. It clears the frame counters, and
                // on '$' it stores that byte at index 0 and moves to PosavStart2. The byte is
                // always consumed here.
                _msgDataIndex = 0;
                _msgChecksum = 0;
                _msgByteCount = 0;

                if (buffer[bufferIndex] == '$')
                {
                    _msgState = PosavMsgState.PosavStart2;
                    _msgData[_msgDataIndex] = buffer[bufferIndex];
                    _msgDataIndex++;
                }
                bufferIndex++;
            }
        }

        /// <summary>
        /// Dispatches on the 16-bit field at offset 4, the stored group ID bytes. bufferSize is the
        /// frame length, but the handlers rely on the byte count at offset 6 rather than on it.
        /// </summary>
        private void ProcessMessage(byte[] buffer, int bufferSize)
        {
            ushort groupId = GetUshort(buffer, 4, false);

            switch ((PosavGroupID)groupId)
            {
                case PosavGroupID.PosavANS:
                    ProcessAnsMessage(buffer, bufferSize);
                    break;

                case PosavGroupID.PosavPrimaryGPS:
                    ProcessPrimaryGpsMessage(buffer, bufferSize);
                    break;

                case PosavGroupID.PosavEvent1:
                    ProcessEvent1Message(buffer, bufferSize);
                    break;

                case PosavGroupID.PosavGimbalData:
                    ProcessGimbalDataMessage(buffer, bufferSize);
                    break;

                // Both frame group IDs go to one handler, which tells them apart only for its log
                // label.
                case PosavGroupID.PosavRFD:
                    ProcessFrameMessage(buffer, bufferSize);
                    break;

                case PosavGroupID.PosavSFD:
                    ProcessFrameMessage(buffer, bufferSize);
                    break;

                default:
                    // An unrecognised ID is logged, and the frame is otherwise ignored.
                    _gpsLog.LogWarning("GPS Applanix POSAV: unsapported group ID {0}", groupId);
                    break;
            }

            // Updated after every frame that reaches the dispatcher, including unknown IDs and
            // frames a handler rejects on its own checks.
            _gpsDataEventGroup.PosavTimeStampTicks.Data = DateTime.Now.Ticks;
        }

        private void ProcessAnsMessage(byte[] buffer, int bufferSize)
        {
            // Offset 4 holds the same field the dispatcher switched on, so it equals 1 on this
            // path. The real gate is the byte count at offset 6, which must be at least 132.
            ushort versionNumber = GetUshort(buffer, 4, false);
            ushort byteCount = GetUshort(buffer, 6, false);
            if ((versionNumber == 1) && (byteCount >= 132))
            {
                // One local time is used as the timestamp for every slot written from this frame.
                DateTime timestamp = DateTime.Now;
                try
                {
                    GpsWeeksAndSeconds weeksSecondsData = new GpsWeeksAndSeconds();
                    // The copy starts from the current slot, so Weeks and LeapSeconds set by the
                    // last primary GPS frame are kept. Only week seconds, tag and timestamp are
                    // replaced.
                    weeksSecondsData = _gpsDataEventGroup.WeeksSeconds.Data;
                    weeksSecondsData.WeekSeconds = GetDouble(buffer, 8, false);
                    // The tag comes from the low 4 bits of byte 32: 1 gives 'G', 2 gives 'U', and
                    // anything else gives 'P'. For example, 0x21 masks to 1 and gives 'G'. The
                    // other handlers repeat this rule.
                    if ((buffer[32] & 0xF) == 1)
                    {
                        weeksSecondsData.TimeTag = 'G';
                    }
                    else if ((buffer[32] & 0xF) == 2)
                    {
                        weeksSecondsData.TimeTag = 'U';
                    }
                    else
                    {
                        weeksSecondsData.TimeTag = 'P';
                    }
                    weeksSecondsData.TimeStampTicks = timestamp.Ticks;
                    _gpsDataEventGroup.WeeksSeconds.Data = weeksSecondsData;
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: ANS wrong weeks_seconds data");
                }

                try
                {
                    // The filter flag chooses between accumulating into PositionUnfiltered and
                    // overwriting Position with this frame's values.
                    if (_gpsDataEventGroup.GpsDataFilterEnabled.Data)
                    {
                        GpsPositionUnfiltered positionUnfilteredData = new GpsPositionUnfiltered();
                        positionUnfilteredData = _gpsDataEventGroup.PositionUnfiltered.Data;
                        // Below _maxFilterCounter the raw values are summed and the counter is
                        // incremented. After n samples of a constant v, each field holds n·v.
                        if (positionUnfilteredData.Counter < _maxFilterCounter)
                        {
                            positionUnfilteredData.Latitude += GetDouble(buffer, 34, false);
                            positionUnfilteredData.Longitude += GetDouble(buffer, 42, false);
                            positionUnfilteredData.Altitude += GetDouble(buffer, 50, false);
                            positionUnfilteredData.TimeStampTicks = timestamp.Ticks;
                            positionUnfilteredData.Counter++;
                        }
                        else
                        {
                            // After the limit, each field becomes old·0.9975 + new, and the
                            // counter stays pinned at the limit. For a constant v the field
                            // settles at v / (1 − 0.9975) = 400·v.
                            positionUnfilteredData.Latitude = positionUnfilteredData.Latitude * 0.9975 + GetDouble(buffer, 34, false);
                            positionUnfilteredData.Longitude = positionUnfilteredData.Longitude * 0.9975 + GetDouble(buffer, 42, false);
                            positionUnfilteredData.Altitude = positionUnfilteredData.Altitude * 0.9975 + GetDouble(buffer, 50, false);
                            positionUnfilteredData.TimeStampTicks = timestamp.Ticks;
                            positionUnfilteredData.Counter = _maxFilterCounter;
                        }
                        _gpsDataEventGroup.PositionUnfiltered.Data = positionUnfilteredData;
                    }
                    else
                    {
                        GpsPosition positionData = new GpsPosition();
                        // Latitude, longitude and altitude are doubles at offsets 34, 42 and 50.
                        positionData.Latitude = GetDouble(buffer, 34, false);
                        positionData.Longitude = GetDouble(buffer, 42, false);
                        positionData.Altitude = GetDouble(buffer, 50, false);
                        positionData.TimeStampTicks = timestamp.Ticks;
                        _gpsDataEventGroup.Position.Data = positionData;
                    }
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: ANS wrong position data");
                }

                try
                {
                    // Three velocity floats sit at offsets 58, 62 and 66. The third is negated
                    // before it is used as vertical speed.
                    float northVelocity = GetFloat(buffer, 58, false);
                    float eastVelocity = GetFloat(buffer, 62, false);
                    float downVelocity = -GetFloat(buffer, 66, false);
                    // Horizontal speed is the magnitude of the two horizontal components in metres
                    // per second. For example, north 3 and east 4 give 5 m/s. The Knots object
                    // supplies the knots value used below.
                    SolviZa.Knots knots = new SolviZa.Knots
                    {
                        MetersPerSecondValue = Math.Sqrt(northVelocity * northVelocity + eastVelocity * eastVelocity)
                    };
                    if (_gpsDataEventGroup.GpsDataFilterEnabled.Data)
                    {
                        GpsSpeedUnfiltered speedUnfilteredData = new GpsSpeedUnfiltered();
                        speedUnfilteredData = _gpsDataEventGroup.SpeedUnfiltered.Data;
                        if (speedUnfilteredData.Counter < _maxFilterCounter)
                        {
                            // While below the filter limit, ground speed, vertical speed and track
                            // are summed the same way as position.
                            speedUnfilteredData.GroundSpeed += knots.KnotsValue;
                            speedUnfilteredData.VerticalSpeed += downVelocity;
                            // Track in degrees is atan2(east, north) and lies in (−180, 180].
                            // North 0 with east 10 gives 90, north −10 with east 0 gives 180, and
                            // north 0 with east −10 gives −90.
                            speedUnfilteredData.GroundTrack += (Math.Atan2(eastVelocity, northVelocity) * 180.0 / Math.PI);
                            speedUnfilteredData.TimeStampTicks = timestamp.Ticks;
                            speedUnfilteredData.Counter++;
                        }
                        else
                        {
                            // The same 0.9975 decayed sum as position is used once the counter has
                            // reached the limit.
                            speedUnfilteredData.GroundSpeed = speedUnfilteredData.GroundSpeed * 0.9975 + knots.KnotsValue;
                            speedUnfilteredData.VerticalSpeed = speedUnfilteredData.VerticalSpeed * 0.9975 + downVelocity;
                            speedUnfilteredData.GroundTrack = speedUnfilteredData.GroundTrack * 0.9975 + (Math.Atan2(eastVelocity, northVelocity) * 180.0 / Math.PI);
                            speedUnfilteredData.TimeStampTicks = timestamp.Ticks;
                            speedUnfilteredData.Counter = _maxFilterCounter;
                        }
                        _gpsDataEventGroup.SpeedUnfiltered.Data = speedUnfilteredData;
                        // GroundSpeedUnfiltered always gets this single frame's knots value,
                        // whichever branch runs.
                        _gpsDataEventGroup.GroundSpeedUnfiltered.Data = knots.KnotsValue;
                    }
                    else
                    {
                        GpsSpeed speedData = new GpsSpeed();
                        speedData.GroundSpeed = knots.KnotsValue;
                        speedData.VerticalSpeed = downVelocity;
                        speedData.GroundTrack = (Math.Atan2(eastVelocity, northVelocity) * 180.0 / Math.PI);
                        speedData.TimeStampTicks = timestamp.Ticks;
                        _gpsDataEventGroup.Speed.Data = speedData;
                        _gpsDataEventGroup.GroundSpeedUnfiltered.Data = knots.KnotsValue;
                    }
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: ANS wrong speed data");
                }

                try
                {
                    GpsAttitude attitudeData = new GpsAttitude();
                    // Roll, pitch and heading are doubles at 70, 78 and 86, written to
                    // AircraftAttitude. Frame messages write the same offsets to Attitude instead.
                    attitudeData.Roll = GetDouble(buffer, 70, false);
                    attitudeData.Pitch = GetDouble(buffer, 78, false);
                    attitudeData.Heading = GetDouble(buffer, 86, false);
                    attitudeData.TimeStampTicks = timestamp.Ticks;
                    _gpsDataEventGroup.AircraftAttitude.Data = attitudeData;
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: ANS wrong attitude data");
                }

                try
                {
                    GpsStatus statusData = new GpsStatus();
                    // The existing status is copied, so the satellite count, GNSS status and DOP
                    // values set by primary GPS frames are kept.
                    statusData = _gpsDataEventGroup.Status.Data;
                    // Byte 134 equal to zero sets the alignment status to 0x04. Any other value
                    // sets it to 0x00.
                    if (buffer[134] == 0)
                    {
                        statusData.ImuAlignmentStatus = 0x04;
                    }
                    else
                    {
                        statusData.ImuAlignmentStatus = 0x00;
                    }
                    statusData.TimeStampTicks = timestamp.Ticks;
                    _gpsDataEventGroup.Status.Data = statusData;
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: ANS wrong status data");
                }
            }
        }

        private void ProcessPrimaryGpsMessage(byte[] buffer, int bufferSize)
        {
            ushort versionNumber = GetUshort(buffer, 4, false);
            ushort byteCount = GetUshort(buffer, 6, false);
            // Byte 35 gives the number of 20-byte per-channel records, and every field after them
            // shifts by chans·20.
            byte chans = buffer[35];
            // The field at offset 4 must be 3, and the count must cover 76 + chans·20. For
            // example, with chans 8 the count must be at least 236. Weeks then sits at 212, leap
            // seconds at 216, HDOP at 198, VDOP at 202 and geoid height at 228.
            if ((versionNumber == 3) && (byteCount >= (76 + chans * 20)))
            {
                DateTime timestamp = DateTime.Now;
                try
                {
                    // A fresh record is built, not a copy of the slot, so any field not set here
                    // goes back to its default. This is the only handler that sets Weeks and
                    // LeapSeconds.
                    GpsWeeksAndSeconds weeksSecondsData = new GpsWeeksAndSeconds();
                    // The 32-bit value is cast to ushort, which keeps only its low 16 bits.
                    weeksSecondsData.Weeks = (ushort)GetUint(buffer, 52 + chans * 20, false);
                    weeksSecondsData.WeekSeconds = GetDouble(buffer, 8, false);
                    if ((buffer[32] & 0xF) == 1)
                    {
                        weeksSecondsData.TimeTag = 'G';
                    }
                    else if ((buffer[32] & 0xF) == 2)
                    {
                        weeksSecondsData.TimeTag = 'U';
                    }
                    else
                    {
                        weeksSecondsData.TimeTag = 'P';
                    }
                    weeksSecondsData.LeapSeconds = GetDouble(buffer, 56 + chans * 20, false);
                    weeksSecondsData.TimeStampTicks = timestamp.Ticks;
                    _gpsDataEventGroup.WeeksSeconds.Data = weeksSecondsData;
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: PRIMARY GPS wrong weeks_seconds data");
                }

                try
                {
                    GpsStatus statusData = new GpsStatus();
                    statusData = _gpsDataEventGroup.Status.Data;
                    // The channel count is reported as the number of tracked satellites, and the
                    // GNSS status comes from byte 34.
                    statusData.NumSatellitesBeingTracked = chans;
                    statusData.GnssStatus = buffer[34];
                    statusData.HorizontalDilutionOfPrecision = GetFloat(buffer, 38 + chans * 20, false);
                    statusData.VerticalDilutionOfPrecision = GetFloat(buffer, 42 + chans * 20, false);
                    statusData.TimeStampTicks = timestamp.Ticks;
                    _gpsDataEventGroup.Status.Data = statusData;
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: PRIMARY GPS wrong status data");
                }
                
                try
                {
                    GpsGeoid geoidData = new GpsGeoid();
                    geoidData.HeightOfGeoid = GetFloat(buffer, 68 + chans * 20, false);
                    geoidData.TimeStampTicks = timestamp.Ticks;
                    _gpsDataEventGroup.Geoid.Data = geoidData;
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: PRIMARY GPS wrong geoid data");
                }
            }
        }

        private void ProcessEvent1Message(byte[] buffer, int bufferSize)
        {
            ushort versionNumber = GetUshort(buffer, 4, false);
            ushort byteCount = GetUshort(buffer, 6, false);

            // The field at offset 4 must be 5, and the count must be at least 36.
            if ((versionNumber == 5) && (byteCount >= 36))
            {
                DateTime timestamp = DateTime.Now;
                // Each part is filled in its own try block. A part that fails is left with
                // TimeStampTicks 0, which marks it as not filled.
                GpsCaptureInfo captureInfo = new GpsCaptureInfo();
                try
                {
                    captureInfo.weeksSeconds.WeekSeconds = GetDouble(buffer, 8, false);
                    if ((buffer[32] & 0xF) == 1)
                    {
                        captureInfo.weeksSeconds.TimeTag = 'G';
                    }
                    else if ((buffer[32] & 0xF) == 2)
                    {
                        captureInfo.weeksSeconds.TimeTag = 'U';
                    }
                    else
                    {
                        captureInfo.weeksSeconds.TimeTag = 'P';
                    }
                    captureInfo.weeksSeconds.TimeStampTicks = timestamp.Ticks;
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: EVENT1 wrong weeks_seconds data");
                    captureInfo.weeksSeconds.TimeStampTicks = 0;
                }

                try
                {
                    // The event ID is a 32-bit value at offset 34.
                    captureInfo.eventId.EventId = GetUint(buffer, 34, false);
                    captureInfo.eventId.TimeStampTicks = timestamp.Ticks;
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: EVENT1 wrong eventId data");
                    captureInfo.eventId.TimeStampTicks = 0;
                }

                // IsValid is set even when both parts failed. Only the per-part timestamps show a
                // failure.
                captureInfo.IsValid = true;

                _gpsDataEventGroup.Capture.Data = captureInfo;
            }
        }

        private void ProcessGimbalDataMessage(byte[] buffer, int bufferSize)
        {
            ushort versionNumber = GetUshort(buffer, 4, false);
            ushort byteCount = GetUshort(buffer, 6, false);

            // The field at offset 4 must be 200, and the count must be at least 56.
            if ((versionNumber == 200) && (byteCount >= 56))
            {
                DateTime timestamp = DateTime.Now;
                try
                {
                    GpsWeeksAndSeconds weeksSecondsData = new GpsWeeksAndSeconds();
                    weeksSecondsData = _gpsDataEventGroup.WeeksSeconds.Data;
                    weeksSecondsData.WeekSeconds = GetDouble(buffer, 8, false);
                    if ((buffer[32] & 0xF) == 1)
                    {
                        weeksSecondsData.TimeTag = 'G';
                    }
                    else if ((buffer[32] & 0xF) == 2)
                    {
                        weeksSecondsData.TimeTag = 'U';
                    }
                    else
                    {
                        weeksSecondsData.TimeTag = 'P';
                    }
                    weeksSecondsData.TimeStampTicks = timestamp.Ticks;
                    _gpsDataEventGroup.WeeksSeconds.Data = weeksSecondsData;
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: Gimbal Encoder Data wrong weeks_seconds data");
                }

                try
                {
                    GpsGimbalDataAndStatus gimbalData = new GpsGimbalDataAndStatus();
                    // Starts from the current gimbal slot, so fields not written here keep their
                    // last values.
                    gimbalData = _gpsDataEventGroup.GimbalData.Data;
                    // Roll, pitch and yaw are doubles at 34, 42 and 50, the same offsets the ANS
                    // handler reads as position.
                    gimbalData.GimbalRoll = GetDouble(buffer, 34, false);
                    gimbalData.GimbalPitch = GetDouble(buffer, 42, false);
                    gimbalData.GimbalYaw = GetDouble(buffer, 50, false);

                    // Stabilization is always set to 2 for frames decoded here.
                    gimbalData.Stabilization = 2;
                    gimbalData.TimeStampTicks = timestamp.Ticks;
                    _gpsDataEventGroup.GimbalData.Data = gimbalData;
                }
                catch
                {
                    _gpsLog.LogWarning("GPS Applanix POSAV: Gimbal Encoder Data wrong data");
                }
            }
        }

        private void ProcessFrameMessage(byte[] buffer, int bufferSize)
        {
            ushort groupId = GetUshort(buffer, 4, false);
            ushort byteCount = GetUshort(buffer, 6, false);
            // Label used only in the warning messages, so a log line shows which of the two group
            // types failed.
            string x = "UNKNOWN";
            if (groupId == (ushort)PosavGroupID.PosavRFD)
                x = "RFD";
            else if (groupId == (ushort)PosavGroupID.PosavSFD)
                x = "SFD";

            // Only group IDs 222 and 223 are handled. Any other value leaves every slot untouched.
            if (groupId == (ushort)PosavGroupID.PosavRFD ||
                groupId == (ushort)PosavGroupID.PosavSFD)
            {
                // The count must be at least 128. Unlike the other handlers, no version-style
                // check is made beyond the group ID.
                if (byteCount >= 128)
                {
                    DateTime timestamp = DateTime.Now;
                    try
                    {
                        GpsWeeksAndSeconds weeksSecondsData = new GpsWeeksAndSeconds();
                        weeksSecondsData = _gpsDataEventGroup.WeeksSeconds.Data;
                        weeksSecondsData.WeekSeconds = GetDouble(buffer, 8, false);
                        if ((buffer[32] & 0xF) == 1)
                        {
                            weeksSecondsData.TimeTag = 'G';
                        }
                        else if ((buffer[32] & 0xF) == 2)
                        {
                            weeksSecondsData.TimeTag = 'U';
                        }
                        else
                        {
                            weeksSecondsData.TimeTag = 'P';
                        }
                        weeksSecondsData.TimeStampTicks = timestamp.Ticks;
                        _gpsDataEventGroup.WeeksSeconds.Data = weeksSecondsData;
                    }
                    catch
                    {
                        _gpsLog.LogWarning("GPS Applanix POSAV: {0} wrong weeks_seconds data", x);
                    }

                    try
                    {
                        // Position follows the same filter rule as the ANS handler: a plain sum
                        // below _maxFilterCounter, then a 0.9975 decayed sum.
                        if (_gpsDataEventGroup.GpsDataFilterEnabled.Data)
                        {
                            GpsPositionUnfiltered positionUnfilteredData = new GpsPositionUnfiltered();
                            positionUnfilteredData = _gpsDataEventGroup.PositionUnfiltered.Data;
                            if (positionUnfilteredData.Counter < _maxFilterCounter)
                            {
                                positionUnfilteredData.Latitude += GetDouble(buffer, 34, false);
                                positionUnfilteredData.Longitude += GetDouble(buffer, 42, false);
                                positionUnfilteredData.Altitude += GetDouble(buffer, 50, false);
                                positionUnfilteredData.TimeStampTicks = timestamp.Ticks;
                                positionUnfilteredData.Counter++;
                            }
                            else
                            {
                                positionUnfilteredData.Latitude = positionUnfilteredData.Latitude * 0.9975 + GetDouble(buffer, 34, false);
                                positionUnfilteredData.Longitude = positionUnfilteredData.Longitude * 0.9975 + GetDouble(buffer, 42, false);
                                positionUnfilteredData.Altitude = positionUnfilteredData.Altitude * 0.9975 + GetDouble(buffer, 50, false);
                                positionUnfilteredData.TimeStampTicks = timestamp.Ticks;
                                positionUnfilteredData.Counter = _maxFilterCounter;
                            }
                            _gpsDataEventGroup.PositionUnfiltered.Data = positionUnfilteredData;
                        }
                        else
                        {
                            GpsPosition positionData = new GpsPosition();
                            positionData.Latitude = GetDouble(buffer, 34, false);
                            positionData.Longitude = GetDouble(buffer, 42, false);
                            positionData.Altitude = GetDouble(buffer, 50, false);
                            positionData.TimeStampTicks = timestamp.Ticks;
                            _gpsDataEventGroup.Position.Data = positionData;
                        }
                    }
                    catch
                    {
                        _gpsLog.LogWarning("GPS Applanix POSAV: {0} wrong position data", x);
                    }

                    try
                    {
                        GpsAttitude attitudeData = new GpsAttitude();
                        // The attitude offsets are the same as in ANS, but the result goes to the
                        // Attitude slot rather than AircraftAttitude. These frames update no speed
                        // or status.
                        attitudeData.Roll = GetDouble(buffer, 70, false);
                        attitudeData.Pitch = GetDouble(buffer, 78, false);
                        attitudeData.Heading = GetDouble(buffer, 86, false);
                        attitudeData.TimeStampTicks = timestamp.Ticks;
                        _gpsDataEventGroup.Attitude.Data = attitudeData;
                    }
                    catch
                    {
                        _gpsLog.LogWarning("GPS Applanix POSAV: {0} wrong attitude data", x);
                    }
                }
            }
        }

        /// <summary>
        /// Sums the frame as 16-bit words read at even offsets. The bound bufferSize − 1 means an
        /// odd trailing byte is skipped, so a 140-byte frame gives 70 words. In the default
        /// unchecked context the ushort addition wraps modulo 65536, which is how a valid frame
        /// totals zero.
        /// </summary>
        private ushort CalculateChecksum(byte[] buffer, ushort bufferSize)
        {
            ushort checksum = 0;
            for (int bufferIndex = 0; bufferIndex < bufferSize - 1; bufferIndex += 2)
            {
                checksum += GetUshort(buffer, bufferIndex, false);
            }
            return checksum;
        }

        #endregion Class Members

        #region Class Enums

        /// <summary>
        /// The states follow the frame layout in order: four start bytes, two group ID bytes, two
        /// count bytes, data, two checksum bytes and two end bytes. PosavStart1 is the default
        /// value.
        /// </summary>
        private enum PosavMsgState
        {
            PosavStart1,
            PosavStart2,
            PosavStart3,
            PosavStart4,
            PosavGroupId1,
            PosavGroupId2,
            PosavCount1,
            PosavCount2,
            PosavData,
            PosavChecksum1,
            PosavChecksum2,
            PosavEnd1,
            PosavEnd2
        }

        /// <summary>
        /// The values match the 16-bit field at offset 4 that ProcessMessage switches on and that
        /// each handler checks again.
        /// </summary>
        private enum PosavGroupID
        {
            PosavANS = 1,
            PosavPrimaryGPS = 3,
            PosavEvent1 = 5,
            PosavGimbalData = 200,
            PosavRFD = 222,
            PosavSFD = 223
        }

        #endregion Class Enums
    }
}
