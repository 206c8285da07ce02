/*
 * Replays a timestamped mount log file as port input, pacing lines by the millisecond gaps between
 * their timestamps. ReadData alternates between two kinds of call. A reading call takes a line,
 * sleeps to keep pace, strips the timestamp and returns 0. The next call delivers the text after
 * the "< :" marker with CR LF appended. The mount simulator group controls replay: Pause or an
 * unloaded project idles the reader, and a change of IsProjectLoaded rewinds the file. End of
 * file, or passing the end-skip limit, signals SimulatorLogFileFinished. An optional start skip
 * passes over the first seconds of the file.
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
    /// Mount log file simulator port
    /// </summary>
    internal class PortMountLogSimulator : Port
    {
        public override bool IsInterruptable => true;

        private MountPortSettingsEventGroup _mountPortSettingsGroup;
        private MountSimulatorEventGroup _mountSimulatorGroup;

        public PortMountLogSimulator(
            MountPortSettingsEventGroup mountPortSettingsGroup,
            MountSimulatorEventGroup mpuntSimulatorGroup,
            ApplicationLog mountLog)
                : base(mountLog)
        {
            _mountPortSettingsGroup = mountPortSettingsGroup;
            _mountSimulatorGroup = mpuntSimulatorGroup;

            // The file name is read once here, so a later change to the setting does not affect
            // this instance.
            _logFileName = _mountPortSettingsGroup.MountLogFileName.Data;
        }
    
        public override bool IsReadTimeoutSupported { get; }

        StreamReader _sr;
        string _logFileName;
        /// <summary>
        /// Holds the line staged by the previous call; non-empty means the next call delivers it
        /// instead of reading.
        /// </summary>
        string _str = "";
        /// <summary>
        /// Millisecond stamp of the previous line, used for pacing; 0 means no sleep.
        /// </summary>
        int _timeStamp = 0;
        /// <summary>
        /// Reference stamp for the skip windows; 0 means unset, so the next stamp read becomes the
        /// reference.
        /// </summary>
        int _firstTimeStamp = 0;
        bool _isProjectLoaded;
        bool _isStartLogFile = true;
        /// <summary>
        /// Once set, ReadData idles until IsProjectLoaded changes and rewinds the file.
        /// </summary>
        bool _isLogFileFinished = false;

        /// <summary>
        /// Open Simulator Log File
        /// </summary>
        /// <returns>Success: True</returns>
        public override bool OpenPort()
        {
            // ReadData needs a successful open, because it reads through _sr.
            if (!File.Exists(_logFileName))
            {
                _log.LogError($"Mount log file {_logFileName} not exist");
                return false;
            }
            try
            {
                _sr = File.OpenText(_logFileName);
            }
            catch (Exception)
            {
                _log.LogError($"Cannot open Mount log file {_logFileName}");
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

            try
            {
                // Any change of IsProjectLoaded rewinds the file and resets the skip and finish
                // state. DiscardBufferedData drops text the StreamReader buffered before the seek,
                // which it would otherwise return.
                if (_isProjectLoaded != _mountSimulatorGroup.IsProjectLoaded.Data)
                {
                    _sr.DiscardBufferedData();
                    _sr.BaseStream.Seek(0, SeekOrigin.Begin);
                    _sr.BaseStream.Position = 0;
                    _firstTimeStamp = 0;
                    _isStartLogFile = true;
                    _isLogFileFinished = false;
                }

                _isProjectLoaded = _mountSimulatorGroup.IsProjectLoaded.Data;

                // Sleeping 100 ms while paused, unloaded or finished keeps the caller's loop from
                // spinning.
                if ((!_mountSimulatorGroup.IsProjectLoaded.Data) ||
                     (_mountSimulatorGroup.Pause.Data) ||
                     (_isLogFileFinished))
                {
                    Thread.Sleep(100);
                    return 0;
                }

                bytesToCopy = 0;

                if (_str is not null) bytesToCopy = _str.Length;

                if (bytesToCopy > 0)
                {
                    // locate after "< :"
                    int ix0 = _str.IndexOf("< :");
                    // Staged text without the "< :" marker is discarded, and 0 is returned.
                    if (ix0 < 0)
                    {
                        // error
                        _str = "";
                        return 0;
                    }

                    // add line terminator
                    _str = _str.Substring(ix0 + 3) + "\r\n"; 
                    bytesToCopy = _str.Length;

                    // A staged "x < :P1" becomes "P1\r\n", 4 bytes; with bufferSize 3, "P1\r" goes
                    // out now and "\n" stays in _str.
                    if (bytesToCopy > bufferSize)
                    {
                        Buffer.BlockCopy(ASCIIEncoding.ASCII.GetBytes(_str), 0, buffer, 0, bufferSize);
                        _str = _str.Substring(bufferSize);

                        return bufferSize;
                    }

                    Buffer.BlockCopy(ASCIIEncoding.ASCII.GetBytes(_str), 0, buffer, 0, bytesToCopy);
                    _str = "";

                    return bytesToCopy;
                }

                // Reading path: one line per call, always returning 0; its payload goes out on the
                // next call.
                _str = _sr.ReadLine();

                // At end of file the port is marked finished and the group is signalled, so later
                // calls idle.
                if (_str is null)
                {
                    _isLogFileFinished = true;
                    _mountSimulatorGroup.SimulatorLogFileFinished.Signal();
                    return 0;
                }

                // On the first line after an open or a rewind, a configured start skip consumes
                // lines and returns 0, leaving in _str the first line past the window.
                if (_isStartLogFile)
                {
                    _isStartLogFile = false;
                    if (_mountPortSettingsGroup.SkipStartOfMountLogFile.Data > 0)
                    {
                        SkipStartOfFile(_mountPortSettingsGroup.SkipStartOfMountLogFile.Data);
                        return 0;
                    }
                }

                // The stamp sits between the first two colons after the first space within 18
                // characters, so "10:00:00.000 :5000:..." gives 5000.
                int i1 = _str.IndexOf(" ", 0, Math.Min(18, _str.Length));
                int ix1 = _str.IndexOf(":", Math.Min(i1 + 1, _str.Length));

                // A line with no stamp stays in _str whole, and the next call delivers it if it
                // holds the marker.
                if (ix1 < 0) return 0;

                int ix2;
                ix2 = _str.IndexOf(":", Math.Min(ix1 + 1, _str.Length));
                if (ix2 < 0) return 0;

                var currTimeStamp = int.Parse(_str.Substring(ix1 + 1, ix2 - ix1 - 1));

                if (_firstTimeStamp == 0)
                    _firstTimeStamp = currTimeStamp;

                // The limit counts whole seconds by integer division. With 60 and a first stamp of
                // 5000, 66000 (61) ends replay and 65999 (60) does not.
                if ((_mountPortSettingsGroup.SkipEndOfMountLogFile.Data > 0) &&
                    (_firstTimeStamp > 0) &&
                    ((currTimeStamp - _firstTimeStamp) / 1000 > _mountPortSettingsGroup.SkipEndOfMountLogFile.Data))
                {
                    _str = null;
                    _isLogFileFinished = true;
                    _mountSimulatorGroup.SimulatorLogFileFinished.Signal();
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
                return 0;
            }
            catch
            {
                _log.LogError($"Read error from Mount log file {_logFileName}");
                return 0;
            }
        }

        /// <summary>
        /// Reads lines until one is more than skipStartOfFile whole seconds past the reference, so
        /// with 10 s and a first stamp of 5000, 16000 stops it. Unlike the GPS simulator, an
        /// earlier stamp does not reset the reference.
        /// </summary>
        void SkipStartOfFile(int skipStartOfFile)
        {
            try
            {
                _log.LogInformation($"Skip first {skipStartOfFile}s of Mount log file {_logFileName}");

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

                    if ((currTimeStamp - _firstTimeStamp) / 1000 > skipStartOfFile) break;
                }

                // noLines includes the line that ended the skip.
                _log.LogError($"Skipped first {noLines} lines of Mount log file {_logFileName}");
            }
            catch
            {
                _log.LogError($"Error: Skip first {skipStartOfFile}s of Mount log file {_logFileName}");
            }
        }
    }
}
