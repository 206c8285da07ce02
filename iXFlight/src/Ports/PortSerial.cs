using System;
using P1Infrastructure.Utils;
using System.IO.Ports;
using System.Windows.Controls;
using System.Threading;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.Ports
{
    /// <summary>
    /// Serial port
    /// </summary>
    internal class PortSerial : Port
    {
        /// <summary>
        /// Is read timeout supported by serial port?
        /// </summary>
        public override bool IsReadTimeoutSupported { get; }= true;

        private SerialPort _serialPort;
        private string _portName;
        private int _baudRate;

        /// <summary>
        /// Reads and writes use separate locks so they run in parallel; open and close take both to
        /// exclude either.
        /// </summary>
        private object _readLock = new object();
        private object _writeLock = new object();


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="portName">Serial port name</param>
        /// <param name="baudRate">Serial bit rate</param>
        /// <param name="log">Debug log</param>
        public PortSerial(string portName, int baudRate, ApplicationLog log) : base(log)
        {
            _portName = portName;
            _baudRate = baudRate;
        }

        /// <summary>
        /// Is the initialised serial port interruptable?
        ///
        /// Note.   Not currently interfaceable so always set to false.
        /// </summary>
        public override bool IsInterruptable => false;

        /// <summary>
        /// Open Serial Port
        /// </summary>
        /// <returns>Success: True</returns>
        public override bool OpenPort()
        {
            lock (_readLock)
            {
                lock (_writeLock)
                {
                    try
                    {
                        //open port
                        _serialPort = new SerialPort();
                        _serialPort.PortName = _portName;
                        _serialPort.BaudRate = _baudRate;
                        // A 1 s timeout makes a read with no data throw; the read is then reported
                        // as 0 bytes.
                        _serialPort.ReadTimeout = 1000;
                        _serialPort.WriteTimeout = 1000;
                        _serialPort.Open();
                    }
                    catch
                    {
                        // _serialPort is always set when this is reached, since the constructor
                        // runs before any setter that could throw.
                        if (_serialPort is not null)
                            _log.LogError($"Cannot open Serial Port {_serialPort.PortName}");
                        else
                            _log.LogError($"Cannot open Serial Port");
                        return false;
                    }
                    _isOpen = true;
                    return true;
                }
            }
        }

        /// <summary>
        /// Close Serial Port
        /// </summary>
        /// <returns>Success: True</returns>
        public override bool ClosePort()
        {
            lock (_readLock)
            {
                lock (_writeLock)
                {
                    if ((_isOpen) && (_serialPort is not null))
                    {
                        _isOpen = false;
                        // Close runs under both locks, so no read or write is in progress on the
                        // port.
                        _serialPort.Close();
                        _serialPort = null;
                        return true;
                    }
                    return true;
                }
            }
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
            lock (_readLock)
            {
                int noBytes;
                try
                {
                    if (_isOpen && (_serialPort is not null))
                        noBytes = _serialPort.Read(buffer, 0, bufferSize);
                    else return 0;
                }
                catch (Exception)
                {
                    // Read timeouts land here without logging, because they are normal when the
                    // device is silent.
                    noBytes = 0;
                }

                if (noBytes > 0) return noBytes;

                // The short sleep stops a polling loop from spinning after a timeout or failed
                // read.
                Thread.Sleep(1);
                return 0;
            }
        }

        /// <summary>
        /// Write data to port
        /// </summary>
        public override void WriteData(byte[] buffer, int bufferSize)
        {
            lock (_writeLock)
            {
                try
                {
                    if (_isOpen && (_serialPort is not null))
                        _serialPort.Write(buffer, 0, bufferSize);

                    return;
                }
                catch (Exception ex)
                {
                    if (_serialPort is not null)
                        _log.LogError($"Write to Serial Port {_serialPort.PortName} error: {ex.Message}");
                    else
                        _log.LogError($"Write to Serial Port error: {ex.Message}");

                    return;
                }
            }         
        }
    }
}
