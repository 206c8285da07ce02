/*
 * Base for mount drivers. It holds the shared event groups, logs and port, and runs a subclass's
 * ReadData and WriteData on two background threads started by StartDeviceThreads. SetPort replaces
 * the port while holding both mutexes, which subclass I/O code can hold to keep the port fixed
 * while it works. Terminate clears the running flag, interrupts the threads when the port allows
 * it, and then joins both threads. The constructor marks the mount as not connected before any
 * port is set.
 */
using iXFlight.EventGroups;
using iXFlight.Ports;
using P1Infrastructure.Logging;
using System.IO.Ports;
using System.Threading;

namespace iXFlight.Mount
{
    /// <summary>
    /// Abstract class responsible for communicating with the hardware mounts.
    /// </summary>
    internal abstract class MountDevice
    {
        /// <summary>
        /// Starts true and is set to false only by Terminate, before it waits on the threads, so a
        /// loop that checks it can exit on its own when the thread is not interrupted.
        /// </summary>
        protected bool _isRunning = true;

        /// <summary>
        /// Both threads are created only by StartDeviceThreads. Until then they stay null, and
        /// Terminate skips them.
        /// </summary>
        protected Thread _mountDeviceReadThread;
        protected Thread _mountDeviceWriteThread;

        /// <summary>
        /// SetPort takes _readMutex first and then _writeMutex, so other code that needs both
        /// should take them in the same order to avoid deadlock. A Mutex must be released by the
        /// thread that acquired it.
        /// </summary>
        protected Mutex _writeMutex = new Mutex();
        protected Mutex _readMutex = new Mutex();

        public MountDevice(
                            MountDataEventGroup dataEventGroup,
                            MountSettingsEventGroup settingsEventGroup,
                            GpsDataEventGroup gpsEventGroup,
                            FlightViewEventGroup flightViewGroup,
                            ApplicationLog mountLog,
                            ApplicationLog mountRawLog
                            )
        {
            _mountDataEventGroup = dataEventGroup;
            _mountSettingsEventGroup = settingsEventGroup;
            _gpsDataEventGroup = gpsEventGroup;
            _flightViewEventGroup = flightViewGroup;
            _mountLog = mountLog;
            _mountRawLog = mountRawLog;

            // Starts without a port, which SetPort supplies later. Terminate treats a null port as
            // not interruptable.
            _port = null;
            _mountDataEventGroup.GeneralStatus.Data = MountState.NotConnected;
        }
        
        //////////////////////////////////
        //Abstract methods
        //////////////////////////////////

        public abstract void EnableDevice();
        public abstract void DisableDevice();
        public abstract MountDeviceEnum GetDeviceType();

        ////Read section
        protected abstract void ReadData();
        ////Write section
        protected abstract void WriteData();
        public abstract void StartControl();
        public abstract void StopControl();
        public abstract void GetAboutInfo();
        public abstract void RequestTelemetry();
        public abstract void StopTelemetry();
        public abstract void StartLine();
        public abstract void StopLine();
        public abstract void SendImuAngles(double imuRoll, double imuPitch, double imuHeading, double groundTrack, double lineHeading);
        public abstract void SendGenericCommand(string cmd);


        //////////////////////////////////
        //Common methods
        //////////////////////////////////

        protected virtual void StartDeviceThreads(string readThreadName, string writeThreadName)
        {
            // Background threads do not keep the process alive, so a thread still blocked on the
            // port cannot stop the application from exiting.
            _mountDeviceReadThread = new Thread(this.ReadData);
            _mountDeviceReadThread.Name = readThreadName;
            _mountDeviceReadThread.IsBackground = true;
            _mountDeviceReadThread.Start();

            _mountDeviceWriteThread = new Thread(this.WriteData);
            _mountDeviceWriteThread.Name = writeThreadName;
            _mountDeviceWriteThread.IsBackground = true;
            _mountDeviceWriteThread.Start();
        }

        protected virtual void StopDeviceThread()
        {
            this.Terminate();
        }

        /// <summary>
        /// Sets a port to be used for usb/serial communication.
        /// </summary>
        /// <param name="port">The port to set.</param>
        public virtual void SetPort(Port port)
        {
            // Holding both mutexes means the port is replaced only when no thread is inside a
            // section guarded by either one. The mutexes are released in the reverse order of
            // acquisition.
            _readMutex.WaitOne();
            _writeMutex.WaitOne();
            _port = port;
            _writeMutex.ReleaseMutex();
            _readMutex.ReleaseMutex();
        }


        /// <summary>
        /// Stops the read and write threads, interrupting them
        /// first when the port allows it.
        /// </summary>
        public virtual void Terminate()
        {
            // Cleared first so each thread sees the stop request once it wakes, whether from an
            // interrupt or from its own I/O returning.
            _isRunning = false;
            
            if (_mountDeviceReadThread != null)
            {
                // Interrupt only takes effect when the thread is blocked in a wait, sleep or join.
                // For a port that is not interruptable, or a null port, the following Join can
                // block until the thread finishes by itself.
                if (_port?.IsInterruptable == true)
                {
                    _mountDeviceReadThread?.Interrupt();
                }
                _mountDeviceReadThread?.Join();
            }

            if (_mountDeviceWriteThread != null)
            {
                if (_port?.IsInterruptable == true)
                {
                    _mountDeviceWriteThread?.Interrupt();
                }
                _mountDeviceWriteThread?.Join();
            }

        }

        //////////////////////////////////
        //Common Properties
        //////////////////////////////////

        protected Port _port;     
        protected MountDataEventGroup _mountDataEventGroup;
        protected MountSettingsEventGroup _mountSettingsEventGroup;
        protected GpsDataEventGroup _gpsDataEventGroup;
        protected FlightViewEventGroup _flightViewEventGroup;
        protected ApplicationLog _mountLog;
        protected ApplicationLog _mountRawLog;
    }
}
