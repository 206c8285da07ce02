using P1Infrastructure.Utils;
using P1Infrastructure.Logging;
using System;
using System.Net.Sockets;
using System.Threading;

namespace iXFlight.Ports
{
    /// <summary>
    /// Ethernet port
    /// </summary>
    internal class PortEthernet : Port
    {
        private TcpClient _tcpClient;
        private NetworkStream _tcpStream;
        private string _tcpAddress;
        private int _tcpPort;

        public override bool IsReadTimeoutSupported { get; } = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tcpAddress">Tcp Address</param>
        /// <param name="tcpPort">Tcp Port</param>
        /// <param name="readTimeoutMs">Read timeout in ms (&lt;= 0: no timeout)</param>
        /// <param name="log">Log</param>
        public PortEthernet(string tcpAddress, int tcpPort, int readTimeoutMs, ApplicationLog log) : base(log)
        {
            _tcpAddress = tcpAddress;
            _tcpPort = tcpPort;
            // Stored as given; ReadData maps values of zero or below to -1, which blocks until
            // data arrives.
            ReadTimeoutMs = readTimeoutMs;
        }

        /// <summary>
        /// Is the initialised serial port interruptable?
        ///
        /// Note.   Not currently interfaceable so always set to false.
        /// </summary>
        public override bool IsInterruptable => false;

        /// <summary>
        /// Open Port
        /// </summary>
        /// <returns>Success: True</returns>
        public override bool OpenPort()
        {
            try
            {
                // Connects synchronously in the constructor call, so OpenPort blocks until the
                // connection succeeds or fails.
                _tcpClient = new TcpClient(_tcpAddress, _tcpPort);
                // Disables Nagle batching so small device writes go out immediately instead of
                // waiting to be coalesced.
                _tcpClient.NoDelay = true;
                _tcpStream = _tcpClient.GetStream();
            }
            catch
            {
                _log.LogError($"Cannot open Tcp Port {_tcpAddress} : {_tcpPort}");
                return false;
            }
            // Set only after the stream is obtained, so a failed connect leaves the port reported
            // as closed.
            _isOpen = true;
            return true;
        }

        /// <summary>
        /// Close Port
        /// </summary>
        /// <returns>Success: True</returns>
        public override bool ClosePort()
        {
            if (_isOpen)
            {
                // Cleared before closing so concurrent ReadData and WriteData calls stop touching
                // the stream.
                _isOpen = false;

                _tcpStream.Close();
                _tcpClient.Close();

                _tcpStream = null;
                _tcpClient = null;

                return true;
            }
            // Closing an already closed port still reports success.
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

            try
            {
                if (_isOpen && (_tcpStream is not null))
                {
                    if (_tcpStream.CanRead)
                    {
                        // The timeout is reapplied on every read, so a change to ReadTimeoutMs
                        // takes effect on the next call.
                        if (ReadTimeoutMs > 0) _tcpStream.ReadTimeout = ReadTimeoutMs;
                        else _tcpStream.ReadTimeout = -1;

                        // Returns 0 when the peer closes the connection; the port is then closed
                        // so IsPortOpen reports it.
                        noBytes = _tcpStream.Read(buffer, 0, bufferSize);
                        if (noBytes == 0 && bufferSize > 0)
                        {
                            _log.LogError($"Tcp Port {_tcpAddress} : {_tcpPort} closed by remote");
                            ClosePort();
                        }
                    }
                    else
                    {
                        _log.LogError($"Read from Tcp Port {_tcpAddress} : {_tcpPort} error: Not Supports Reading");
                        noBytes = 0;
                    }
                }
                else return 0;
            }
            catch (Exception ex)
            {
                // Timeouts and socket errors are logged and reported as 0 bytes, so the caller
                // keeps polling.
                _log.LogError($"Read from Tcp Port {_tcpAddress} : {_tcpPort} error: {ex.Message}");
                noBytes = 0;
            }

            if (noBytes > 0) return noBytes;

            // The 1 ms sleep stops a caller that loops on ReadData from spinning when no data
            // arrives.
            Thread.Sleep(1);
            return 0;
        }

        /// <summary>
        /// Write data to port
        /// </summary>
        public override void WriteData(byte[] buffer, int bufferSize)
        {
            try
            {
                if (_isOpen && (_tcpStream is not null))
                {
                    // The check is CanRead, not CanWrite, although the message below speaks of
                    // writing.
                    if (_tcpStream.CanRead)
                    {
                        _tcpStream.Write(buffer, 0, bufferSize);
                    }
                    else
                    {
                        _log.LogError($"Write to Tcp Port {_tcpAddress} : {_tcpPort} error: Not Supports Writing");
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // Write failures are logged and swallowed; the caller is not told the data was
                // lost.
                _log.LogError($"Write to Tcp Port {_tcpAddress} : {_tcpPort} error: {ex.Message}");
                return;
            }
        }


    }

}
