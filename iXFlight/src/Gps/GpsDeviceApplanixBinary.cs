/*
 * Reads raw bytes from the port on the device thread in 1KB chunks and passes each chunk to the
 * subclass's GetMessage. _readMutex is held only around the port read, so SetPort can swap ports
 * between reads; when no open port exists the loop polls once a second. The helper methods convert
 * numbers to and from byte arrays with an explicit byte order and copy ASCII text into a message
 * buffer.
 */
using System;
using System.Threading;

using P1Infrastructure.Logging;

using iXFlight.Ports;
using iXFlight.EventGroups;

namespace iXFlight.Gps
{
    abstract class GpsDeviceApplanixBinary : GpsDevice
    {
        protected const int _msgDataSize = 2048; //2KB
        protected const int _bufferSize = 1024; //1KB

        protected byte[] _msgData;
        protected byte[] _inBuffer;

        protected DateTime _startTime;

        public GpsDeviceApplanixBinary(GpsDataEventGroup dataEventGroup, ApplicationLog gpsLog, ApplicationLog gpsRawLog)
        : base(dataEventGroup, gpsLog, gpsRawLog)
        {
            // Both buffers are allocated once per instance and reused; each read overwrites
            // _inBuffer from index 0.
            _inBuffer = new byte[_bufferSize];
            _msgData = new byte[_msgDataSize];
        }

        public override void DisableDevice()
        {
            StopDeviceThread();
        }

        protected override void ReadData()
        {
            try
            {
                _gpsLog.LogInformation("{0} started", _gpsDeviceReadThread.Name);
                _startTime = DateTime.Now;

                TimeSpan ts;
                // _startTime was just set, so this elapsed value is about 0 ms; the first raw log
                // line marks the start time and the device type.
                ts = new TimeSpan(DateTime.Now.Ticks - _startTime.Ticks);
                _gpsRawLog.LogInformation($":{(long)ts.TotalMilliseconds}:{GetDeviceType().ToString()}");

                while (_isRunning)
                {
                    _readMutex.WaitOne();
                    if (_port != null && _port.IsPortOpen())
                    {
                        int bytesRead;
                        try
                        {
                            // Asks for at most _bufferSize bytes; bytesRead tells GetMessage how
                            // much of _inBuffer is valid.
                            bytesRead = _port.ReadData(_inBuffer, _bufferSize);
                        }
                        finally
                        {
                            // Released before parsing, so GetMessage runs without the lock and a
                            // port swap is not held up by message processing.
                            _readMutex.ReleaseMutex();
                        }

                        if (bytesRead > 0) { GetMessage(_inBuffer, bytesRead); }
                    }
                    else
                    {
                        _readMutex.ReleaseMutex();
                        // No port or a closed port: the lock is dropped first so SetPort can
                        // proceed, then the loop waits 1 s before checking again.
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (ThreadInterruptedException ex)
            {
                // Reached when Terminate interrupts a blocked read on an interruptable port; the
                // loop ends without rethrowing.
                _gpsLog.LogInformation("{0} interrupted: {1}", _gpsDeviceReadThread.Name, ex.Message);
            }
            finally
            {
                _gpsLog.LogInformation("{0} stopped", _gpsDeviceReadThread.Name);
            }
        }

        protected abstract void GetMessage(byte[] buffer, int bufferSize);

        #region helper functions
        
        protected ushort GetUshort(byte[] src, int pos, bool isLittleEndian = true)
        {
            // Bytes are reversed in place in src when the flag matches host order, so src is
            // changed and a second call on the same position reads the original order. Example on
            // a little-endian host with the default flag: bytes 01 02 become 02 01, and ToUInt16
            // gives 0x0102 = 258.
            if (BitConverter.IsLittleEndian == isLittleEndian)
            {
                Array.Reverse(src, pos, 2);
            }

            return BitConverter.ToUInt16(src, pos);
        }

        protected void SetUshort(byte[] src, int pos, ushort value, bool isLittleEndian = true)
        {
            byte[] valueBytes;
            valueBytes = BitConverter.GetBytes(value);

            // Mirrors GetUshort: with the default flag on a little-endian host, 258 is written as
            // bytes 01 02, and GetUshort reads that back as 258.
            if (BitConverter.IsLittleEndian == isLittleEndian)
            {
                Array.Reverse(valueBytes, 0, 2);
            }

            Array.Copy(valueBytes, 0, src, pos, 2);
        }

        protected uint GetUint(byte[] src, int pos, bool isLittleEndian = true)
        {
            if (BitConverter.IsLittleEndian == isLittleEndian)
            {
                Array.Reverse(src, pos, 4);
            }

            return BitConverter.ToUInt32(src, pos);
        }

        protected void SetUint(byte[] src, int pos, uint value, bool isLittleEndian = true)
        {
            byte[] valueBytes;
            valueBytes = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian == isLittleEndian)
            {
                Array.Reverse(valueBytes, 0, 4);
            }

            Array.Copy(valueBytes, 0, src, pos, 4);
        }

        protected float GetFloat(byte[] src, int pos, bool isLittleEndian = true)
        {
            if (BitConverter.IsLittleEndian == isLittleEndian)
            {
                Array.Reverse(src, pos, 4);
            }

            return BitConverter.ToSingle(src, pos);
        }

        protected void SetFloat(byte[] src, int pos, float value, bool isLittleEndian = true)
        {
            byte[] valueBytes;
            valueBytes = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian == isLittleEndian)
            {
                Array.Reverse(valueBytes, 0, 4);
            }

            Array.Copy(valueBytes, 0, src, pos, 4);
        }

        protected double GetDouble(byte[] src, int pos, bool isLittleEndian = true)
        {
            if (BitConverter.IsLittleEndian == isLittleEndian)
            {
                Array.Reverse(src, pos, 8);
            }

            return BitConverter.ToDouble(src, pos);
        }

        protected void SetDouble(byte[] src, int pos, double value, bool isLittleEndian = true)
        {
            byte[] valueBytes;
            valueBytes = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian == isLittleEndian)
            {
                Array.Reverse(valueBytes, 0, 8);
            }

            Array.Copy(valueBytes, 0, src, pos, 8);
        }

        protected int SetString(byte[] src, int pos, string str)
        {
            // Copies str.Length bytes; ASCII encoding yields one byte per char, with non-ASCII
            // chars becoming '?'. The return value is the byte count, so callers can advance pos
            // by it.
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(str), 0, src, pos, str.Length);
            return str.Length;
        }

        #endregion
    }
}
