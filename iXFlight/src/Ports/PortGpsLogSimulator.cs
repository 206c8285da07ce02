/*
 * Replays a timestamped GPS log file as if it were a live port, pacing lines by the millisecond
 * gaps between their timestamps. ReadData alternates between two kinds of call. A reading call
 * takes the next line, sleeps to keep pace, strips the timestamp, holds the payload in _str and
 * returns 0. A delivering call hands that payload out, as ASCII text for NMEA lines or, in binary
 * mode, as byte values parsed from comma-separated GSOF or POSAV lines. Event sentences also go to
 * an optional camera port. The simulator group drives replay: Pause or an unloaded project idles
 * the reader, and any change of IsProjectLoaded rewinds the file.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace iXFlight.Ports
{
    /// <summary>
    /// Log file simulator port
    /// </summary>
    internal class PortGpsLogSimulator : Port
    {
        private GpsSimulatorEventGroup _gpsSimulatorGroup;
        private GpsPortSettingsEventGroup _gpsPortSettingsGroup;
        /// <summary>
        /// True selects binary mode: NMEA text is withheld from the caller but still reaches the
        /// camera, and GSOF or POSAV values are returned as bytes; false returns NMEA text and
        /// drops those lines.
        /// </summary>
        private bool _isBinary;

        /// <summary>
        /// May be null; event sentences are written to it only when it is non-null and open.
        /// </summary>
        private Port _nmeaCameraPort;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gpsPortSettingsGroup">GPS port settings event group</param>
        /// <param name="gpsSimulatorGroup">GPS simulator event group</param>
        /// <param name="isBinary">True: log file holds binary data</param>
        /// <param name="nmeaCameraPort">Port to send event NMEA messages to the camera</param>
        /// <param name="gpsLog">Log</param>
        public PortGpsLogSimulator(
            GpsPortSettingsEventGroup gpsPortSettingsGroup,
            GpsSimulatorEventGroup gpsSimulatorGroup,
            bool isBinary,
            Port nmeaCameraPort,
            ApplicationLog gpsLog)
                : base(gpsLog)
        {
            _gpsSimulatorGroup = gpsSimulatorGroup;
            _gpsPortSettingsGroup = gpsPortSettingsGroup;
            _isBinary = isBinary;
            _nmeaCameraPort = nmeaCameraPort;

            // The file name is read once here, so a later change to the setting does not affect
            // this instance.
            _logFileName = _gpsPortSettingsGroup.GpsLogFileName.Data;
        }


        public override bool IsInterruptable => true;
        public override bool IsReadTimeoutSupported { get; }

        StreamReader _sr;
        string _logFileName;
        /// <summary>
        /// Pending payload between calls: non-empty means the next ReadData delivers it instead of
        /// reading a line; null follows end of file.
        /// </summary>
        string _str = "";
        /// <summary>
        /// Millisecond timestamp of the previous line, used for pacing; 0 means there is no earlier
        /// line, so no sleep.
        /// </summary>
        int _timeStamp = 0;

        /// <summary>
        /// Reference stamp for the start and end skip windows; 0 means unset, so the next stamp
        /// read becomes the reference.
        /// </summary>
        int _firstTimeStamp = 0;

        bool _isProjectLoaded;
        bool _isStartLogFile = true;
        /// <summary>
        /// Set at end of file or past the end-skip limit; ReadData then idles until IsProjectLoaded
        /// changes and rewinds the file.
        /// </summary>
        bool _isLogFileFinished = false;

        /// <summary>
        /// Allocated on first use and reused for every sentence sent to the camera; a sentence
        /// longer than 254 characters leaves no room for CR LF, and the write throws into the
        /// catch.
        /// </summary>
        byte[] _bufferToCamera = null;
        const int _bufferToCameraSize = 256;

        int _lineNo;

        /// <summary>
        /// Open Simulator Log File
        /// </summary>
        /// <returns>Success: True</returns>
        public override bool OpenPort()
        {
            // ReadData needs a successful open, because it reads through _sr.
            if (!File.Exists(_logFileName))
            {
                _log.LogError($"GPS log file {_logFileName} not exist");
                return false;
            }

            try
            {
                _sr = File.OpenText(_logFileName);
                _lineNo = 0;
            }
            catch (Exception)
            {
                _log.LogError($"Cannot open GPS log file {_logFileName}");
                return false;
            }
            _isOpen = true;
            return true;
        }

        /// <summary>
        /// Close Log File
        /// </summary>
        /// <returns>Success: True</returns>
        public override bool ClosePort()
        {
            if (_isOpen)
            {
                _sr.Close();
                _isOpen = false;
                return true;
            }
            return true;
        }

        /// <summary>
        /// Return True: if port is open
        /// </summary>
        /// <returns>Success: True</returns>
        public override bool IsPortOpen()
        {
            return _isOpen;
        }

        /// <summary>
        /// Read data from port
        /// </summary>
        /// <param name="buffer">Writes read data to buffer</param>
        /// <returns>Number of data read</returns>
        public override int ReadData(byte[] buffer, int bufferSize)
        {
            int bytesToCopy;

            bool isNmea;

            try
            {
                // Any change of IsProjectLoaded, loading or unloading, rewinds the file and resets
                // the skip and finish state. DiscardBufferedData is needed because the
                // StreamReader has already buffered text past the old position, and it would
                // return that text after the seek.
                if (_isProjectLoaded != _gpsSimulatorGroup.IsProjectLoaded.Data)
                {
                    _sr.DiscardBufferedData();
                    _sr.BaseStream.Seek(0, SeekOrigin.Begin);
                    _sr.BaseStream.Position = 0;
                    _firstTimeStamp = 0;
                    _lineNo = 0;
                    _isStartLogFile = true;
                    _isLogFileFinished = false;
                }

                _isProjectLoaded = _gpsSimulatorGroup.IsProjectLoaded.Data;

                // Paused, unloaded or finished: sleeping 100 ms before returning 0 keeps the
                // caller's read loop from spinning.
                if ((!_gpsSimulatorGroup.IsProjectLoaded.Data) ||
                     (_gpsSimulatorGroup.Pause.Data) ||
                     (_isLogFileFinished))
                {
                    Thread.Sleep(100);
                    return 0;
                }

                isNmea = true;

                bytesToCopy = 0;

                if (_str is not null) bytesToCopy = _str.Length;

                if (bytesToCopy > 0)
                {
                    int ix0;
                    string tag = "";
                    // Check for timestamp prefix
                    ix0 = _str.IndexOf(":");
                    // A ':' at index 1 to 5 marks a short tag prefix. For example "GSOF:1,2,3"
                    // gives tag GSOF, isNmea false and _str "1,2,3"; text with no such colon
                    // counts as NMEA.
                    if ((ix0 > 0) && (ix0 <= 5))
                    {
                        tag = _str.Substring(0, ix0);
                        // Check for non-NMEA messages
                        if (tag.Contains("GSOF") || tag.Contains("POSAV")) isNmea = false;

                        _str = _str.Substring(ix0 + 1);
                        bytesToCopy = _str.Length;
                    }

                    // NMEA text reaches the caller only in text mode; in binary mode it is
                    // consumed with a result of 0 after any forwarding to the camera.
                    if (isNmea)
                    {
                        // If the text is longer than the buffer, only bufferSize characters go out
                        // now and the rest stays in _str for the next call.
                        if (bytesToCopy > bufferSize)
                        {
                            Buffer.BlockCopy(ASCIIEncoding.ASCII.GetBytes(_str), 0, buffer, 0, bufferSize);

                            if ((_nmeaCameraPort is not null) && _nmeaCameraPort.IsPortOpen())
                            {
                                // The whole pending text, not just this chunk, is handed over so
                                // that the camera can receive complete sentences.
                                SendNmeaToCamera(_str, buffer, bufferSize);
                            }
                            _str = _str.Substring(bufferSize);

                            if (!_isBinary) return bufferSize;
                            else return 0;
                        }
                        

                        Buffer.BlockCopy(ASCIIEncoding.ASCII.GetBytes(_str), 0, buffer, 0, bytesToCopy);

                        if ((_nmeaCameraPort is not null) && _nmeaCameraPort.IsPortOpen())
                        {
                            SendNmeaToCamera(_str, buffer, bytesToCopy);
                        }


                        _str = "";

                        if (!_isBinary) return bytesToCopy;
                        else return 0;
                    }

                    // Non-NMEA payload is a comma-separated list of byte values.
                    var sa = _str.Split(',');

                    // Keeps the values after the first bufferSize values, with the tag restored
                    // so the next call parses them the same way.
                    if (sa.Length > bufferSize)
                    {
                        _str = tag + ":" + string.Join(",", sa, bufferSize, sa.Length - bufferSize);

                        if (_isBinary)
                        {
                            // byte.Parse rejects non-numeric values and values above 255; the
                            // exception lands in the outer catch, which logs and returns 0.
                            for (int ix = 0; ix < bufferSize; ix++)
                                buffer[ix] = byte.Parse(sa[ix]);

                            return bufferSize;
                        } else return 0;
                    }

                    // The whole list fits, so it is consumed here; in text mode it is discarded
                    // and 0 is returned.
                    _str = "";

                    if(_isBinary)
                    {
                        for (int ix = 0; ix < sa.Length; ix++)
                            buffer[ix] = byte.Parse(sa[ix]);

                        return sa.Length;
                    }
                    else return 0;
                }

                // When camera forwarding is off, event sentences (PAPLEVT, EVNT1PA, EVNT2PA, PTNL)
                // are dropped from the replay; when it is on, they are kept so that delivery can
                // forward them.
                bool isSkipFile = !_gpsPortSettingsGroup.IsSendNmeaToCamera.Data;
                // The loop repeats only for dropped event lines; every other path returns.
                while (true)
                {
                    _str = _sr.ReadLine();
                    _lineNo++;

                    // At end of file the port is marked finished and SimulatorLogFileFinished is
                    // signalled, so later calls idle.
                    if (_str is null)
                    {
                        _isLogFileFinished = true;
                        _gpsSimulatorGroup.SimulatorLogFileFinished.Signal();
                        return 0;
                    }

                    // On the first line after an open or a rewind, a configured start skip
                    // consumes lines until one falls past the window and returns 0, with _str
                    // holding that line.
                    if (_isStartLogFile)
                    {
                        _isStartLogFile = false;
                        if (_gpsPortSettingsGroup.SkipStartOfGpsLogFile.Data > 0)
                        {
                            SkipStartOfFile(_gpsPortSettingsGroup.SkipStartOfGpsLogFile.Data);
                            return 0;
                        }
                    }

                    // The first space within the first 18 characters ends the clock part, and the
                    // next two colons bracket the millisecond stamp. For "10:00:00.000
                    // :5000:$GPGGA,..." the space is at 12 and the colons at 13 and 18, giving
                    // 5000 and the payload "$GPGGA,...". With no space, i1 is -1 and the search
                    // starts at 0.
                    int i1 = _str.IndexOf(" ", 0, Math.Min(18, _str.Length));
                    int ix1 = _str.IndexOf(":", Math.Min(i1 + 1, _str.Length));

                    // A line with no stamp stays in _str unchanged, so the next call delivers it
                    // whole, without pacing.
                    if (ix1 < 0) return 0;

                    int ix2;
                    ix2 = _str.IndexOf(":", Math.Min(ix1 + 1, _str.Length));
                    if (ix2 < 0) return 0;

                    var currTimeStamp = int.Parse(_str.Substring(ix1 + 1, ix2 - ix1 - 1));

                    if (_firstTimeStamp == 0)
                        _firstTimeStamp = currTimeStamp;

                    // The end skip counts whole seconds from the first stamp by integer division.
                    // With a limit of 60 and a first stamp of 5000, a stamp of 66000 gives 61 and
                    // ends replay, while 65999 gives 60 and does not.
                    if ((_gpsPortSettingsGroup.SkipEndOfGpsLogFile.Data > 0) &&
                        (_firstTimeStamp > 0) &&
                        ((currTimeStamp - _firstTimeStamp) / 1000 > _gpsPortSettingsGroup.SkipEndOfGpsLogFile.Data))
                    {
                        _str = null;
                        _isLogFileFinished = true;
                        _gpsSimulatorGroup.SimulatorLogFileFinished.Signal();
                        return 0;
                    }

                    // Sleeps for the gap since the previous line, so 5000 then 5200 sleeps 200 ms;
                    // equal or earlier stamps do not sleep.
                    if ((_timeStamp > 0) && (currTimeStamp > _timeStamp))
                    {
                        Thread.Sleep(currTimeStamp - _timeStamp);
                    }
                    _timeStamp = currTimeStamp;
                    _str = _str.Substring(ix2 + 1);

                    if (isSkipFile &&
                        (_str.Contains("PAPLEVT") || _str.Contains("EVNT1PA") || _str.Contains("EVNT2PA") || _str.Contains("PTNL")))
                    {
                        Logger.LogInformation($"Skip GPS eventId");
                        continue;
                    }

                    // The line is only staged here; its payload goes out on the next call.
                    return 0;
                }
            }
            catch
            {
                _log.LogError($"Read error from GPS log file {_logFileName}");
                return 0;
            }

            
        }

        /// <summary>
        /// Reads lines until one is more than skipStartOfFile whole seconds past the reference.
        /// With 10 s and a first stamp of 5000, a line at 16000 (11) stops it and 15999 (10) does
        /// not. That line is left in _str, and _str is null at end of file.
        /// </summary>
        void SkipStartOfFile(int skipStartOfFile)
        {
            try
            {
                _log.LogInformation($"Skip first {skipStartOfFile}s of GPS log file {_logFileName}");

                int noLines = 0;
                int ix0 = 0;
                
                string format = @"[0-9]+:[0-9]+:[0-9]+\.[0-9]+[ ]+:";
                if (Regex.IsMatch(_str, format))
                {
                    ix0 = _str.IndexOf(":") + 1;
                    ix0 = _str.IndexOf(":", ix0) + 1;
                    ix0 = _str.IndexOf(":", ix0) + 1;
                }

                while (true)
                {
                    noLines++;
                    _str = _sr.ReadLine();
                    _lineNo++;

                    if (_str is null)
                    {
                        return;
                    }

                    ix0 = _str.IndexOf(" ", 0, Math.Min(18, _str.Length));
                    int ix = _str.IndexOf(":", Math.Min(ix0 + 1, _str.Length));

                    // Lines without a stamp are passed over.
                    if (ix <= 0) continue;

                    int ix2;
                    ix2 = _str.IndexOf(":", Math.Min(ix + 1, _str.Length));
                    if (ix2 <= 0) continue;

                    var currTimeStamp = int.Parse(_str.Substring(ix + 1, ix2 - ix - 1));

                    if (_firstTimeStamp == 0)
                        _firstTimeStamp = currTimeStamp;

                    // A stamp earlier than the reference restarts the window from it, so a first
                    // stamp of 90000 followed by 1000 resets the reference to 1000.
                    if (_firstTimeStamp > currTimeStamp)
                    {
                        _firstTimeStamp = currTimeStamp;
                        _log.LogError($"Restart skipping lines of GPS log file (time jumped backwards) {_logFileName}");
                    }

                    if ((currTimeStamp - _firstTimeStamp) / 1000 > skipStartOfFile) break;


                }

                // noLines counts every line read, including the one that ended the skip.
                _log.LogError($"Skipped first {noLines} lines of GPS log file {_logFileName}");
            }
            catch
            {
                _log.LogError($"Error: Skip first {skipStartOfFile}s of GPS log file {_logFileName}");
            }
        }

        /// <summary>
        /// Only event sentences are forwarded: the text from '$' to the first ',' must contain
        /// PAPLEVT, EVNT1PA, EVNT2PA or PTNL.
        /// </summary>
        void SendNmeaToCamera(string str, byte[] buffer, int bufferSize)
        {
            try
            {
                int ix0 = str.IndexOf("$");
                if (ix0 < 0) return;

                int ix1 = str.IndexOf(",", ix0 + 1);
                if (ix1 < 0) return;

                var s1 = str.Substring(ix0, ix1 - ix0);
                if (s1.Contains("PAPLEVT") || s1.Contains("EVNT1PA") || s1.Contains("EVNT2PA") || s1.Contains("PTNL"))
                {
                    if(_bufferToCamera is null)
                    {
                        _bufferToCamera = new byte[_bufferToCameraSize];
                        
                    }

                    int ix2 = str.IndexOf("*", ix0 + 1);
                    if (ix2 < 0) return;

                    // The sentence runs from '$' through '*' and the two checksum characters,
                    // hence +3, so "$PTNL,A*5C" yields all 10 characters. Fewer than two
                    // characters after '*' make Substring throw into the catch.
                    var s2 = str.Substring(ix0, ix2 - ix0 + 3);

                    Buffer.BlockCopy(ASCIIEncoding.ASCII.GetBytes(s2), 0, _bufferToCamera, 0, s2.Length);
                    // CR LF ends the sentence on the camera port.
                    _bufferToCamera[s2.Length] = 13;
                    _bufferToCamera[s2.Length+1] = 10;

                    _nmeaCameraPort.WriteData(_bufferToCamera, s2.Length + 2);
                }
            }
            catch
            {
                _log.LogError("Error: Simulator cannot send event NMEA message to camera");
            }

            return;
        }
    }
}
