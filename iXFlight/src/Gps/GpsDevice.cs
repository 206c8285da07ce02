/*
 * Base for a GPS device reader: a background thread runs the subclass's ReadData loop, which feeds
 * a shared event group and two logs while Port can be swapped at any time under two mutexes.
 * StartDeviceThread must have run for Terminate to have a thread to stop; Terminate clears
 * _isRunning, interrupts the thread only when the port allows it, then joins.
 */
using System.Threading;

using P1Infrastructure.Logging;

using iXFlight.Ports;
using iXFlight.EventGroups;

namespace iXFlight.Gps
{
    abstract class GpsDevice
    {
        protected Thread _gpsDeviceReadThread;
        protected GpsDataEventGroup _gpsDataEventGroup;
        protected Port _port;
        protected ApplicationLog _gpsLog;
        protected ApplicationLog _gpsRawLog;

        /// <summary>
        /// Loop flag for ReadData; once Terminate sets it false the loop ends after its current
        /// pass.
        /// </summary>
        protected bool _isRunning = true;
        /// <summary>
        /// Each mutex guards access to _port; SetPort holds both so it can't swap the port mid-read
        /// or mid-write.
        /// </summary>
        protected Mutex _writeMutex = new Mutex();
        protected Mutex _readMutex = new Mutex();

        protected const long _maxFilterCounter = 400;

        public GpsDevice(GpsDataEventGroup dataEventGroup, ApplicationLog gpsLog, ApplicationLog gpsRawLog)
        {
            _gpsDataEventGroup = dataEventGroup;
            _gpsLog = gpsLog;
            _gpsRawLog = gpsRawLog;
            _port = null;
        }

        public abstract void EnableDevice();
        public abstract void DisableDevice();
        public abstract iXFlight.EventGroups.GpsDevice GetDeviceType();

        protected abstract void ReadData();

        protected virtual void StartDeviceThread(string threadName)
        {
            _gpsDeviceReadThread = new Thread(ReadData);
            _gpsDeviceReadThread.Name = threadName;
            _gpsDeviceReadThread.IsBackground = true;
            _gpsDeviceReadThread.Start();
        }

        protected virtual void StopDeviceThread()
        {
            Terminate();
        }

        public virtual void SetPort(Port port)
        {
            // Both are taken in read-then-write order, so the swap waits until any ReadData call
            // holding _readMutex releases it.
            _readMutex.WaitOne();
            _writeMutex.WaitOne();

            _port = port;

            _writeMutex.ReleaseMutex();
            _readMutex.ReleaseMutex();
        }

        public virtual void Terminate()
        {
            _isRunning = false;

            // A null port counts as not interruptable; then Join waits until the current port read
            // returns and the loop sees _isRunning false.
            if (_port?.IsInterruptable ?? false) 
            {
                _gpsDeviceReadThread?.Interrupt();
            }

            _gpsDeviceReadThread?.Join();
        }
    }
}
