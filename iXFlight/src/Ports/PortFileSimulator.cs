using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.IO;
using System.Threading;

namespace iXFlight.Ports
{
    /// <summary>
    /// File Simulator port
    /// </summary>
    internal class PortFileSimulator : Port
    {
        /// <summary>
        /// Replays a file byte for byte, pausing while the simulator is paused or no project is
        /// loaded.
        /// </summary>
        public override bool IsInterruptable => true;


        private GpsSimulatorEventGroup _gpsSimulatorGroup;
        private FileStream _fs;
        private string _fileName;
        /// <summary>
        /// Project-loaded state from the previous read, used to detect the loaded-to-unloaded
        /// transition.
        /// </summary>
        private bool _isProjectLoaded;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileName">Simulator file name</param>
        /// <param name="gpsSimulatorGroup">GPS simulator event group</param>
        /// <param name="gpsLog">Log</param>
        public PortFileSimulator(string fileName, GpsSimulatorEventGroup gpsSimulatorGroup, ApplicationLog gpsLog)
                : base(gpsLog)
        {
            _fileName = fileName;
            _gpsSimulatorGroup = gpsSimulatorGroup;
        }

        public override bool IsReadTimeoutSupported { get; }

        /// <summary>
        /// Open Simulator Log File
        /// </summary>
        /// <returns>Success: True</returns>
        public override bool OpenPort()
        {
            if (!File.Exists(_fileName))
            {
                _log.LogError($"File {_fileName} not exist");
                return false;
            }

            try
            {
                _fs = System.IO.File.OpenRead(_fileName);
            }
            catch
            {
                _log.LogError($"Cannot open File {_fileName}");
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
                // _fs is kept after closing, and IsPortOpen reports false until the port is
                // opened again.
                _fs.Close();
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
            int noBytes;

            // On unloading a project the file is rewound, so the next load replays from the start.
            if (_isProjectLoaded && (!_gpsSimulatorGroup.IsProjectLoaded.Data))
            {
                try
                {
                    _fs.Seek(0, SeekOrigin.Begin);
                }
                catch (Exception)
                {
                }
                // Sets the position again even if the Seek above threw.
                _fs.Position = 0;
            }

            _isProjectLoaded = _gpsSimulatorGroup.IsProjectLoaded.Data;

            // Idles for 100 ms per call while paused or unloaded, keeping the read loop slow.
            if ((_gpsSimulatorGroup.Pause.Data) || (!_gpsSimulatorGroup.IsProjectLoaded.Data))
            {
                Thread.Sleep(100);
                return 0;
            }

            try
            {
                noBytes = _fs.Read(buffer, 0, bufferSize);
            }
            catch
            {
                _log.LogError($"Read from File {_fileName} error");
                return 0;
            }
           
            // At end of file Read returns 0, so the port keeps returning 0 until a project reload
            // rewinds it.
            if (noBytes > 0) return noBytes;

            Thread.Sleep(1);
            return 0;
        }
    }


}
