/*
 * Reads NMEA 0183 sentences from the device port on a background thread and publishes the parsed
 * GPS values into the GPS data event group. ReadData adds each chunk of ASCII bytes to a
 * carry-over string and hands it to GetMessage. GetMessage cuts out complete $...*hh sentences,
 * checks their XOR checksum, passes each body to ProcessMessage and returns the unfinished tail
 * for the next read. ProcessMessage picks a parser by sentence type; each parser splits on commas
 * and writes time, date, position, speed, status, geoid or attitude values. GGA and VTG can
 * instead feed a running filter state, and GGA, GSA and GLL build on the currently published
 * Status or Position, so fields a sentence lacks keep their earlier values.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;

namespace iXFlight.Gps
{
    class GpsDeviceNmea : GpsDevice
    {
        /// <summary>
        /// Upper bound on the bytes asked of the port per read; a longer sentence arrives across
        /// several reads and is joined again by the carry-over string in ReadData.
        /// </summary>
        private const int _inBufferSize = 256;

        private byte[] _inBuffer;

        /// <summary>
        /// Fixed en-US culture, so decimal fields such as "19.00" parse with '.' as the separator
        /// whatever the machine's locale is.
        /// </summary>
        protected static CultureInfo _culture = new CultureInfo("en-US");

        private GpsPosition _lastGpsPos = new GpsPosition() { Longitude = 0, Latitude = 0, Altitude = 0, TimeStampTicks = 0 };

        /// <summary>
        /// Set when the read thread starts; every raw-log entry is stamped with the milliseconds
        /// elapsed since this moment.
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// When true, GGA sentences go to ProcessGgaMessageForGsof, which publishes only geoid
        /// height and satellite count and leaves position, time and the other status fields alone.
        /// </summary>
        private bool _isForGsof = false;

        /// <summary>
        /// _receivedGLL and _receivedGGA latch once each sentence type has been seen; together with
        /// _showWarning they make the mixed-sentence warning in ProcessMessage fire at most once
        /// per instance.
        /// </summary>
        private bool _receivedGLL = false;

        private bool _receivedGGA = false;

        private bool _showWarning = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="GpsDeviceNmea"/> class.
        /// </summary>
        /// <param name="dataEventGroup"></param>
        /// <param name="gpsLog"></param>
        /// <param name="gpsRawLog"></param>
        /// <param name="isForGsof"></param>
        public GpsDeviceNmea(GpsDataEventGroup dataEventGroup, ApplicationLog gpsLog, ApplicationLog gpsRawLog, bool isForGsof)
            : base(dataEventGroup, gpsLog, gpsRawLog)
        {
            // Allocated once and reused for every read; only the first bytesRead bytes of each
            // read are used.
            _inBuffer = new byte[_inBufferSize];
            _isForGsof = isForGsof;
        }

        public override void EnableDevice()
        {
            StartDeviceThread("GpsNmeaThread");
        }

        public override void DisableDevice()
        {
            StopDeviceThread();
        }

        /// <inheritdoc/>
        public override EventGroups.GpsDevice GetDeviceType()
        {
            return EventGroups.GpsDevice.GenericNmea;
        }

        /// <summary>
        /// Runs until _isRunning is cleared or the thread is interrupted. Bytes that end
        /// mid-sentence stay in nmeaMessageString across iterations, so a sentence split over
        /// several reads is joined back together before its checksum is checked.
        /// </summary>
        protected override void ReadData()
        {
            try
            {
                _gpsLog.LogInformation("{0} started", _gpsDeviceReadThread.Name);

                // Must be set before any raw-log line is written, since every offset below is
                // measured from it.
                _startTime = DateTime.Now;

                // У NMEA тільки на читання, запис GPS не може отримувати
                string nmeaMessageString = "";

                // Log startup point for the NMEA
                var logTimeMs = new TimeSpan(DateTime.Now.Ticks - _startTime.Ticks);
                // Startup marker in the raw log: an elapsed time near zero followed by the device
                // type name, so later NMEA lines can be placed relative to it.
                _gpsRawLog.LogInformation($":{(long)logTimeMs.TotalMilliseconds}:{GetDeviceType().ToString()}");

                // Цикл читання доки працює пристрій
                while (_isRunning)
                {
                    // The mutex covers only the open check and the read. Both branches release it
                    // before parsing or sleeping, so it is never held across GetMessage or the
                    // one-second wait.
                    _readMutex.WaitOne();

                    if (_port != null && _port.IsPortOpen())
                    {
                        // Try to read from the port
                        int bytesRead;
                        try
                        {
                            // bytesRead is the number of bytes actually filled; zero or less adds
                            // nothing this pass, and the loop simply reads again.
                            bytesRead = _port.ReadData(_inBuffer, _inBufferSize);
                        }
                        finally
                        {
                            _readMutex.ReleaseMutex();
                        }

                        // Если данные получены, то добавляем в буфер
                        if (bytesRead > 0)
                        {
                            // Only the first bytesRead bytes are decoded; the rest of _inBuffer may
                            // hold stale data from an earlier read.
                            nmeaMessageString = nmeaMessageString + Encoding.GetEncoding("ASCII").GetString(_inBuffer, 0, bytesRead);

                            // GetMessage consumes every complete sentence and returns only the
                            // unfinished text from the last '$' onward, or an empty string.
                            // Processed text is dropped, and only a partial sentence is carried
                            // into the next read.
                            nmeaMessageString = GetMessage(nmeaMessageString);
                        }
                    }
                    else
                    {
                        // Released here as well, because the finally on the other branch is not
                        // reached on this path.
                        _readMutex.ReleaseMutex();

                        // Wait 1 second if no port & then check
                        // again for port being open
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (ThreadInterruptedException ex)
            {
                // An interrupt ends the loop here rather than through _isRunning; the finally
                // still logs the stop.
                _gpsLog.LogInformation("{0} Interrupted {1}", _gpsDeviceReadThread.Name, ex.Message);
            }
            finally
            {
                _gpsLog.LogInformation("{0} stopped", _gpsDeviceReadThread.Name);
            }
        }

        /// <summary>
        /// Takes sentences of the form $body*hh off the front of inStr until none is complete.
        /// Example: for "\r\n$GPVTG,...*hh$GP" the VTG sentence is checked and processed; the loop
        /// then finds "$GP" with no '*' and returns "$GP" for the caller to extend.
        /// </summary>
        protected virtual string GetMessage(string inStr)
        {
            while (true)
            {
                // Ищем начало сообщения
                var startIndex = inStr.IndexOf("$");
                // With no '$', nothing left can start a sentence, so the whole remainder is
                // discarded. This includes any text left after a failed checksum.
                if (startIndex < 0)
                {
                    return "";
                }

                // Ищем конец сообщения
                var endIndex = inStr.IndexOf("*", startIndex + 1);

                // A sentence is complete only when '*' and both checksum characters have arrived:
                // with endIndex at Length-3 the difference is exactly 3. Otherwise the text from
                // '$' onward is kept for the next read, and anything before '$' is dropped.
                if (endIndex < 0 || inStr.Length - endIndex < 3)
                {
                    return inStr.Substring(startIndex);
                }

                // Slice from '$' through the two checksum characters. A trailing CR/LF is not
                // included; it is skipped on the next pass because the scan restarts at the next
                // '$'.
                var msgTmp = inStr.Substring(startIndex, endIndex - startIndex + 3);

                if (ChecksumVerification(msgTmp))
                {
                    // Only the text between '$' and '*' is passed on, so ProcessMessage sees e.g.
                    // "GPGGA,123519,..." with no delimiters and no checksum.
                    ProcessMessage(inStr.Substring(startIndex + 1, endIndex - startIndex - 1));

                    var logTimeMs = new TimeSpan(DateTime.Now.Ticks - _startTime.Ticks);
                    _gpsRawLog.LogInformation($":{(long)logTimeMs.TotalMilliseconds}:NMEA:{inStr.Substring(startIndex, endIndex - startIndex + 3)}");

                    // Skip past the two checksum characters and keep scanning the rest of the
                    // buffer.
                    inStr = inStr.Substring(endIndex + 3);
                }
                else
                {
                    // On a bad checksum only the text up to and including '*' is dropped. The loop
                    // then looks for the next '$', so one corrupt sentence does not discard the
                    // ones after it.
                    inStr = inStr.Substring(endIndex + 1);
                }
            }
        }

        /// <summary>
        /// XORs every character strictly between '$' and '*' and compares the result, formatted as
        /// two uppercase hex digits, with the two characters after '*'. Example: body "AB" gives
        /// 0x41^0x42 = 0x03, so the sentence must end in "*03". The string comparison is
        /// case-sensitive, so a checksum sent as lowercase hex does not match.
        /// </summary>
        protected virtual bool ChecksumVerification(string msgStr)
        {
            byte control_sum = 0;

            var startIndex = msgStr.IndexOf("$");
            var endIndex = msgStr.IndexOf("*");

            for (int i = startIndex + 1; i < endIndex; i++)
            {
                control_sum ^= (byte)msgStr[i];
            }

            if (control_sum.ToString("X2") == msgStr.Substring(endIndex + 1, 2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The sentence type is the text before the first comma, talker prefix included, e.g.
        /// "GPGGA" or "GNGGA"; Contains lets any prefix match. A body with no comma returns at
        /// once, without touching the timestamp. The branches are tested in order and only the
        /// first match runs.
        /// </summary>
        protected virtual void ProcessMessage(string msgStr)
        {
            var commaIndex = msgStr.IndexOf(",");

            if (commaIndex < 0)
            {
                return;
            }

            var messageType = msgStr.Substring(0, commaIndex);

            // _receivedGGA is set after whichever GGA variant ran, even if its fields failed to
            // parse.
            if (messageType.Contains("GGA"))
            {
                if (_isForGsof)
                {
                    ProcessGgaMessageForGsof(msgStr);
                }
                else
                {
                    ProcessGgaMessage(msgStr);
                }

                _receivedGGA = true;
            }
            else if (messageType.Contains("GSA"))
            {
                ProcessGsaMessage(msgStr);
            }
            else if (messageType.Contains("ZDA"))
            {
                ProcessZdaMessage(msgStr);
            }
            else if (messageType.Contains("VTG"))
            {
                ProcessVtgMessage(msgStr);
            }
            else if (messageType.Contains("GLL"))
            {
                ProcessGllMessage(msgStr);

                _receivedGLL = true;
            }
            else if (messageType.Contains("PASHR"))
            {
                ProcessPashrMessage(msgStr);
            }
            else if (messageType.Contains("GST"))
            {
                ProcessGstMessage(msgStr);
            }
            else
            {
                _gpsLog.LogWarning("GPS NMEA: unsapported message {0}", messageType);
            }

            // Stamped for every sentence that has a comma, including unsupported types and ones
            // whose fields failed to parse. It therefore shows that the receiver is sending, not
            // that the data was valid.
            _gpsDataEventGroup.NmeaTimeStampTicks.Data = DateTime.Now.Ticks;

            // Both flags stay set once seen, and _showWarning makes the popup and log appear only
            // once per instance even if the receiver keeps sending both types.
            if (_receivedGLL && _receivedGGA && !_showWarning)
            {
                _showWarning = true;
                var msg = "GPS sends both GLL and GGA messages. GLL does not contain altitude, but GGA does. It is not recommended to mix";

                PopupMessage.Show("GPS Configuration Error", msg);
                Logger.LogWarning(msg);
            }
        }

        /// <summary>
        /// Parses GGA fields: 1 UTC time, 2-5 latitude and longitude with hemispheres, 6 fix
        /// quality, 7 satellites, 8 HDOP, 9-10 altitude and unit, 11-12 geoid height and unit.
        /// Time, position, geoid and status each have their own try block, so a bad field in one
        /// section is logged and the others are still published.
        /// </summary>
        protected void ProcessGgaMessage(string msgStr)
        {
            // Read once, so every value published from this sentence carries the same local
            // timestamp.
            var processTimeTicks = DateTime.Now;

            // NMEA GGA message

            string[] list = msgStr.Split(',');

            try
            {
                // Layout is hhmmss[.ss]: "123519.00" gives 12 h, 35 min, 19.00 s. Shorter strings,
                // such as an empty field, publish nothing.
                if (list[1].Length >= 6)
                {
                    GpsTime time;

                    time = new GpsTime();

                    time.Hours = byte.Parse(list[1].Substring(0, 2));
                    time.Minutes = byte.Parse(list[1].Substring(2, 2));
                    time.Seconds = double.Parse(list[1].Substring(4), _culture);

                    time.TimeStampTicks = processTimeTicks.Ticks;

                    _gpsDataEventGroup.Time.Data = time;
                }
                else
                {
                    _gpsLog.LogWarning("GGA process: wrong time data {0}", list[1]);
                }
            }
            catch
            {
                _gpsLog.LogWarning("GGA process: wrong time data {0}", list[1]);
            }

            // Latitude & Longitude
            try
            {
                ParseLatitudeOrLongitude(list[2], list[3], out double latitude);
                ParseLatitudeOrLongitude(list[4], list[5], out double longitude);

                // With filtering enabled the result goes only to PositionUnfiltered as running
                // state; Position is not written here.
                if (_gpsDataEventGroup.GpsDataFilterEnabled.Data)
                {
                    var pos = new GpsPositionUnfiltered();

                    pos = _gpsDataEventGroup.PositionUnfiltered.Data;

                    // Definition of the number of measurement cycles to start the moving average filter
                    if (pos.Counter < _maxFilterCounter)
                    {
                        // A sample counts only when the altitude unit is metres; any other unit
                        // leaves the state unchanged and logs a warning.
                        if (list[10] == "M")
                        {
                            // During warm-up the values are summed, so after N accepted samples
                            // the state holds their sum, not their average.
                            pos.Latitude += latitude;
                            pos.Longitude += longitude;
                            if (double.TryParse(list[9], NumberStyles.Any, _culture, out double tmpAlt))
                            {
                                pos.Altitude += tmpAlt;
                            }
                            pos.TimeStampTicks = processTimeTicks.Ticks;

                            // Increment the number of receive cycles
                            pos.Counter++;
                        }
                        else
                        {
                            _gpsLog.LogWarning("GGA process: wrong position data");
                        }
                    }
                    else
                    {
                        if (list[10] == "M")
                        {
                            // Moving Average Filter
                            pos.Latitude = pos.Latitude * (1.0 - (1.0 / (double)_maxFilterCounter)) + latitude;
                            // Decay-and-add update, with N = _maxFilterCounter: S' = S·(1-1/N) +
                            // x. If x stays constant, S settles at N·x, because N·x·(1-1/N) + x =
                            // N·x. The state therefore keeps the same scale as the warm-up sum.
                            pos.Longitude = pos.Longitude * (1.0 - (1.0 / (double)_maxFilterCounter)) + longitude;
                            if (double.TryParse(list[9], NumberStyles.Any, _culture, out double tmpAlt))
                            {
                                pos.Altitude = pos.Altitude * (1.0 - (1.0 / (double)_maxFilterCounter)) + tmpAlt;
                            }

                            pos.TimeStampTicks = processTimeTicks.Ticks;
                            // Pinning Counter at N keeps every later sample on this decay branch.
                            pos.Counter = _maxFilterCounter;
                        }
                        else
                        {
                            _gpsLog.LogWarning("GGA process: wrong position data");
                        }
                    }

                    // Written back whether or not a sample was accepted; after a rejected sample
                    // this republishes the previous state.
                    _gpsDataEventGroup.PositionUnfiltered.Data = pos;

                }
                else
                {
                    GpsPosition position;

                    position = new GpsPosition();

                    if (list[10] == "M")
                    {
                        position.Latitude = latitude;
                        position.Longitude = longitude;
                        // Altitude is parsed strictly here. An empty altitude field throws, the
                        // catch logs it, and no position is published for this sentence.
                        position.Altitude = double.Parse(list[9], _culture);
                        position.TimeStampTicks = processTimeTicks.Ticks;

                        _gpsDataEventGroup.Position.Data = position;
                    }
                    else
                    {
                        _gpsLog.LogWarning("GGA process: wrong position data");
                    }
                }
            }
            catch
            {
                _gpsLog.LogWarning("GGA process: wrong position data");
            }

            // Altitude
            try
            {
                GpsGeoid geoid;

                geoid = new GpsGeoid();

                // Geoid data is published only when its unit is metres. If the height itself fails
                // to parse, HeightOfGeoid keeps the value a new GpsGeoid starts with, but it is
                // still published with a fresh timestamp.
                if (list[12] == "M")
                {
                    if (double.TryParse(list[11], NumberStyles.Any, _culture, out double tmpHeightOfGeoid))
                    {
                        geoid.HeightOfGeoid = tmpHeightOfGeoid;
                    }
                    geoid.TimeStampTicks = processTimeTicks.Ticks;

                    _gpsDataEventGroup.Geoid.Data = geoid;
                }
                else
                {
                    _gpsLog.LogWarning("GGA process: wrong geoid data");
                }
            }
            catch
            {
                _gpsLog.LogWarning("GGA process: wrong geoid data");
            }

            // Status stuff
            try
            {
                GpsStatus item;

                item = new GpsStatus();

                // Starts from the current Status so fix type and the DOP values that only GSA
                // supplies survive. Each field here is overwritten only if it parses.
                item = _gpsDataEventGroup.Status.Data;
                if (byte.TryParse(list[6], out byte tmpGnssStatus))
                {
                    item.GnssStatus = tmpGnssStatus;
                }

                if (uint.TryParse(list[7], out uint tmpNumSatellitesBeingTracked))
                {
                    item.NumSatellitesBeingTracked = tmpNumSatellitesBeingTracked;
                }

                if (double.TryParse(list[8], NumberStyles.Any, _culture, out double tmpHorizontalDilutionOfPrecision))
                {
                    item.HorizontalDilutionOfPrecision = tmpHorizontalDilutionOfPrecision;
                }

                item.TimeStampTicks = processTimeTicks.Ticks;

                _gpsDataEventGroup.Status.Data = item;
            }
            catch
            {
                _gpsLog.LogWarning("GGA process: wrong status data {0}", list[1]);
            }
        }

        /// <summary>
        /// Reduced GGA handling: publishes only geoid height (fields 11-12) and satellite count
        /// (field 7), leaving time, position, fix quality and HDOP untouched.
        /// </summary>
        protected void ProcessGgaMessageForGsof(string msgStr)
        {
            var processTimeTicks = DateTime.Now;

            // NMEA GGA message
            // Geoid
            string[] list = msgStr.Split(',');

            try
            {
                GpsGeoid geoid;

                geoid = new GpsGeoid();

                if (list[12] == "M")
                {
                    if (double.TryParse(list[11], NumberStyles.Any, _culture, out double tmpHeightOfGeoid))
                    {
                        geoid.HeightOfGeoid = tmpHeightOfGeoid;
                    }
                    geoid.TimeStampTicks = processTimeTicks.Ticks;

                    _gpsDataEventGroup.Geoid.Data = geoid;
                }
                else
                {
                    _gpsLog.LogWarning("GGA for GSOF process: wrong geoid data");
                }
            }
            catch
            {
                _gpsLog.LogWarning("GGA for GSOF process: wrong geoid data");
            }

            // Status stuff
            try
            {
                GpsStatus item;

                item = new GpsStatus();

                // Starts from the current Status so every field other than the satellite count
                // keeps its value.
                item = _gpsDataEventGroup.Status.Data;

                if (uint.TryParse(list[7], out uint tmpNumSatellitesBeingTracked))
                {
                    item.NumSatellitesBeingTracked = tmpNumSatellitesBeingTracked;
                }

                item.TimeStampTicks = processTimeTicks.Ticks;

                _gpsDataEventGroup.Status.Data = item;
            }
            catch
            {
                _gpsLog.LogWarning("GGA for GSOF process: wrong status data {0}", list[1]);
            }
        }

        /// <summary>
        /// Reads fix type from field 2 and PDOP, HDOP and VDOP from fields 15-17 into the current
        /// Status. Parsing is strict, so any blank or malformed field throws and Status.Data is not
        /// assigned for this sentence.
        /// </summary>
        protected void ProcessGsaMessage(string msgStr)
        {
            var processTimeTicks = DateTime.Now;

            // NMEA GSA message

            // Status stuff
            string[] list = msgStr.Split(',');

            try
            {
                GpsStatus item;

                item = new GpsStatus();

                item = _gpsDataEventGroup.Status.Data;
                item.FixType = byte.Parse(list[2]);
                item.DilutionOfPrecision = double.Parse(list[15], _culture);
                // GGA also writes HDOP into Status, so HorizontalDilutionOfPrecision is set by
                // whichever of GGA or GSA arrived last.
                item.HorizontalDilutionOfPrecision = double.Parse(list[16], _culture);
                item.VerticalDilutionOfPrecision = double.Parse(list[17], _culture);

                item.TimeStampTicks = processTimeTicks.Ticks;

                _gpsDataEventGroup.Status.Data = item;
            }
            catch
            {
                _gpsLog.LogWarning("GSA process: wrong data");
            }
        }

        /// <summary>
        /// Fields: 1 UTC time, 2 day, 3 month, 4 year, 5 local zone hours, 6 local zone minutes.
        /// Time, zone and date are each published independently of the others.
        /// </summary>
        protected void ProcessZdaMessage(string msgStr)
        {
            var processTimeTicks = DateTime.Now;

            // NMEA ZDA message

            string[] list = msgStr.Split(',');

            // Time
            try
            {
                GpsTime time;

                time = new GpsTime();

                if (list[1].Length >= 6)
                {
                    time.Hours = byte.Parse(list[1].Substring(0, 2));
                    time.Minutes = byte.Parse(list[1].Substring(2, 2));
                    time.Seconds = double.Parse(list[1].Substring(4), _culture);
                }

                // Unlike GGA, a time field shorter than six characters still publishes a GpsTime.
                // Its hours, minutes and seconds keep their initial values and only the timestamp
                // is set.
                time.TimeStampTicks = processTimeTicks.Ticks;

                _gpsDataEventGroup.Time.Data = time;
            }
            catch
            {
                _gpsLog.LogWarning("ZDA process: wrong time data {0}", list[1]);
            }

            // Local zone
            try
            {
                GpsTimeZone item;

                item = new GpsTimeZone();

                // sbyte.Parse accepts a leading minus, so "-05" gives -5 hours.
                item.LocalZoneH = sbyte.Parse(list[5]);
                item.LocalZoneM = byte.Parse(list[6]);

                item.TimeStampTicks = processTimeTicks.Ticks;

                _gpsDataEventGroup.TimeZone.Data = item;
            }
            catch
            {
                _gpsLog.LogWarning("ZDA process: wrong time zone data {0}", list[1]);
            }

            // Date
            try
            {
                GpsDate date;

                date = new GpsDate();

                date.Day = byte.Parse(list[2]);
                date.Month = byte.Parse(list[3]);
                date.Year = ushort.Parse(list[4]);

                date.TimeStampTicks = processTimeTicks.Ticks;

                _gpsDataEventGroup.Date.Data = date;
            }
            catch
            {
                _gpsLog.LogWarning("ZDA process: wrong date data {0},{1},{2}", list[2], list[3], list[4]);
            }
        }

        /// <summary>
        /// Fields: 1 true track with 'T' in 2, 5 ground speed with 'N' (knots) in 6, and 9 mode
        /// when present. Only sentences with matching unit markers are used. With filtering on,
        /// track and speed go through the same warm-up sum and decay-and-add update as GGA position
        /// into SpeedUnfiltered; otherwise Speed is written directly.
        /// </summary>
        protected void ProcessVtgMessage(string msgStr)
        {
            var processTimeTicks = DateTime.Now;

            // NMEA VTG message

            // GPS Speed information
            string[] list = msgStr.Split(',');

            // Speed
            try
            {
                // Mode is checked only when the sentence has at least ten fields: 'A' and 'D'
                // pass, and anything else drops the whole sentence. A VTG without the mode field
                // is accepted.
                if (list.Length >= 10 && list[9] != "A" && list[9] != "D")
                {
                    _gpsLog.LogWarning("VTG process: wrong data mode ({0})", list[9]);
                    return;
                }

                if (list[2] == "T" && list[6] == "N")
                {
                    // Parsing is strict: an empty track or speed field throws, and the catch logs
                    // it without publishing anything.
                    var groundTrack = double.Parse(list[1], _culture);
                    var groundSpeed = double.Parse(list[5], _culture);

                    if (_gpsDataEventGroup.GpsDataFilterEnabled.Data)
                    {
                        var sp = new GpsSpeedUnfiltered();

                        sp = _gpsDataEventGroup.SpeedUnfiltered.Data;

                        // Definition of the number of measurement cycles to start the moving average filter
                        if (sp.Counter < _maxFilterCounter)
                        {
                            sp.GroundTrack += groundTrack;
                            sp.GroundSpeed += groundSpeed;
                            sp.TimeStampTicks = processTimeTicks.Ticks;

                            // Increment the number of receive cycles
                            sp.Counter++;
                        }
                        else
                        {
                            // Moving Average Filter
                            sp.GroundTrack = sp.GroundTrack * (1.0 - (1.0 / (double)_maxFilterCounter)) + groundTrack;
                            sp.GroundSpeed = sp.GroundSpeed * (1.0 - (1.0 / (double)_maxFilterCounter)) + groundSpeed;
                            sp.TimeStampTicks = processTimeTicks.Ticks;
                            sp.Counter = _maxFilterCounter;
                        }

                        _gpsDataEventGroup.SpeedUnfiltered.Data = sp;
                        // GroundSpeedUnfiltered receives this sentence's raw knots value in both
                        // branches, independent of the filter state.
                        _gpsDataEventGroup.GroundSpeedUnfiltered.Data = groundSpeed;
                    }
                    else
                    {
                        GpsSpeed speed;

                        speed = new GpsSpeed();

                        speed.GroundTrack = groundTrack;
                        speed.GroundSpeed = groundSpeed;
                        speed.TimeStampTicks = processTimeTicks.Ticks;

                        _gpsDataEventGroup.Speed.Data = speed;
                        _gpsDataEventGroup.GroundSpeedUnfiltered.Data = groundSpeed;
                    }
                }
            }
            catch
            {
                _gpsLog.LogWarning("VTG process: wrong data");
            }
        }

        /// <summary>
        /// GLL: 1-4 position, 5 UTC time, 6 status, 7 mode. Status and mode are checked only
        /// when present, so older sentences without them are accepted as is.
        /// </summary>
        protected void ProcessGllMessage(string msgStr)
        {
            var processTimeTicks = DateTime.Now;

            // NMEA GLL message

            string[] list = msgStr.Split(',');

            // A mode field (7) other than 'A' or 'D' rejects the sentence before position or time
            // is touched.
            if (list.Length >= 8 && list[7] != "A" && list[7] != "D")
            {
                _gpsLog.LogWarning("GLL process: wrong data mode ({0})", list[7]);
                return;
            }
            // Verify that data is valid or differencial
            if (list.Length >= 7 && list[6] != "A")
            {
                _gpsLog.LogWarning("GLL process: wrong data activity ({0})", list[6]);
                return;
            }

            try
            {
                GpsPosition position;

                // Starts from the currently published Position and replaces only latitude and
                // longitude, so the altitude last set by GGA is kept.
                position = _gpsDataEventGroup.Position.Data;

                // Latitude & Longitude
                ParseLatitudeOrLongitude(list[1], list[2], out double tmpLat);
                // Empty or malformed coordinates come back as 0 from ParseLatitudeOrLongitude
                // instead of throwing, so such a sentence still publishes 0 for that coordinate.
                ParseLatitudeOrLongitude(list[3], list[4], out double tmpLon);

                // GPS units will output both GGA and GLL messages. GLL messages don't include altitude. So when the flight software gets two messages
                // processed in a row they end up nullifiying each other.
                position.Latitude = tmpLat;
                position.Longitude = tmpLon;

                position.TimeStampTicks = processTimeTicks.Ticks;

                _gpsDataEventGroup.Position.Data = position;
            }
            catch
            {
                _gpsLog.LogWarning("GLL process: wrong data");
            }

            // Time
            try
            {
                // Time is in field 5 here, in the same hhmmss[.ss] layout as GGA.
                if (list[5].Length >= 6)
                {
                    GpsTime time;

                    time = new GpsTime();

                    time.Hours = byte.Parse(list[5].Substring(0, 2));
                    time.Minutes = byte.Parse(list[5].Substring(2, 2));
                    time.Seconds = double.Parse(list[5].Substring(4), _culture);

                    time.TimeStampTicks = processTimeTicks.Ticks;

                    _gpsDataEventGroup.Time.Data = time;
                }
                else
                {
                    _gpsLog.LogWarning("GGA process: wrong time data {0}", list[5]);
                }
            }
            catch
            {
                _gpsLog.LogWarning("GGA process: wrong time data {0}", list.Length > 5 ? list[5] : "");
            }
        }

        /// <summary>
        /// Process PASHR message for the Trimble GPS.
        /// </summary>
        /// <param name="msgStr"></param>
        protected void ProcessPashrMessage(string msgStr)
        {
            var processTimeTicks = DateTime.Now;

            string[] list = msgStr.Split(',');

            // Time
            try
            {
                // Field 1 is hhmmss[.ss] time, parsed the same way as in GGA.
                if (list[1].Length >= 6)
                {
                    GpsTime time;

                    time = new GpsTime();

                    time.Hours = byte.Parse(list[1].Substring(0, 2));
                    time.Minutes = byte.Parse(list[1].Substring(2, 2));
                    time.Seconds = double.Parse(list[1].Substring(4), _culture);

                    time.TimeStampTicks = processTimeTicks.Ticks;

                    _gpsDataEventGroup.Time.Data = time;
                }
                else
                {
                    _gpsLog.LogWarning("PASHR process: wrong time data {0}", list[1]);
                }
            }
            catch
            {
                _gpsLog.LogWarning("PASHR process: wrong time data {0}", list[1]);
            }


            // Attitude
            try
            {
                GpsAttitude att;

                att = new GpsAttitude();

                // Heading (field 2) is set only when its flag in field 3 is 'T'. Otherwise it
                // keeps the initial value of a new GpsAttitude, while roll (4) and pitch (5) are
                // still published.
                if (list[3] == "T")
                {
                    att.Heading = double.Parse(list[2], _culture);
                }
                att.Roll = double.Parse(list[4], _culture);
                att.Pitch = double.Parse(list[5], _culture);

                att.TimeStampTicks = processTimeTicks.Ticks;

                _gpsDataEventGroup.Attitude.Data = att;
            }
            catch
            {
                _gpsLog.LogWarning("PASHR process: wrong attitude data");
            }

            // Attitude accuracy
            try
            {
                GpsAttitudeAccuracy acc;

                acc = new GpsAttitudeAccuracy();

                // Fields 7-9 hold roll, pitch and heading accuracy; field 6 is not read. Any parse
                // failure skips the whole accuracy update.
                acc.RollAccuracy = double.Parse(list[7], _culture);
                acc.PitchAccuracy = double.Parse(list[8], _culture);
                acc.HeadingAccuracy = double.Parse(list[9], _culture);

                acc.TimeStampTicks = processTimeTicks.Ticks;

                _gpsDataEventGroup.AttitudeAccuracy.Data = acc;
            }
            catch
            {
                _gpsLog.LogWarning("PASHR process: wrong attitude accuracy data");
            }
        }

        /// <summary>
        /// GST sentences are only logged as unsupported; no event-group value is written.
        /// </summary>
        protected void ProcessGstMessage(string msgStr)
        {
            var processTimeTicks = DateTime.Now;

            // NMEA GST message

            string[] list = msgStr.Split(',');

            _gpsLog.LogWarning("GPS NMEA: GST not supported");
        }

        /// <summary>
        /// Converts NMEA ddmm.mmmm or dddmm.mmmm plus a hemisphere letter to signed decimal
        /// degrees. The two digits before '.' are whole minutes, everything before them is degrees,
        /// and '.' onward is the minute fraction. Example: "4807.038","N" gives 48 + (7 + 0.038)/60
        /// = 48.1173; "01131.000","W" gives -(11 + 31/60) = -11.516667.
        /// </summary>
        protected void ParseLatitudeOrLongitude(string strDegrees, string strDirection, out double result)
        {
            try
            {
                // An empty value or hemisphere gives 0 instead of an error, so a missing fix reads
                // as 0.
                if ((strDegrees == "") || (strDirection == ""))
                {
                    result = 0;
                    return;
                }

                int index = strDegrees.IndexOf(".");

                // At least three characters must come before '.'; otherwise Substring, or
                // double.Parse of an empty degrees part, throws and the catch returns 0.
                double degrees = double.Parse(strDegrees.Substring(0, index - 2), _culture);
                double mintues = double.Parse(strDegrees.Substring(index - 2, 2), _culture);
                double seconds = double.Parse(strDegrees.Substring(index), _culture);

                // Any hemisphere other than "S" or "W", including lowercase letters, is treated as
                // positive.
                if ((strDirection == "S") || (strDirection == "W"))
                {
                    result = -1 * (degrees + ((mintues + seconds) / 60.0));
                }
                else
                {
                    result = (degrees + ((mintues + seconds) / 60.0));
                }
            }
            catch
            {
                result = 0;
            }
        }
    }
}
