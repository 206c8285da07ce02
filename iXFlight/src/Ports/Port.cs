using P1Infrastructure.Logging;
using System.Linq;

namespace iXFlight.Ports
{
    /// <summary>
    /// Abstract base class for an Port
    /// Derived classes implement specific ports
    /// </summary>
    internal abstract class Port
    {
        /// <summary>
        /// Shared by all ports; -1 means no read timeout. PortEthernet applies a value only when it
        /// is above zero, otherwise it uses -1 (wait indefinitely).
        /// </summary>
        public int ReadTimeoutMs { get; internal set; } = -1;

        /// <summary>
        /// Set by derived OpenPort implementations and read by IsPortOpen, so it tracks only
        /// successful opens.
        /// </summary>
        protected bool _isOpen;
        protected ApplicationLog _log;

        /// <summary>
        /// Is the initialised serial port interruptable?
        /// </summary>
        public abstract bool IsInterruptable { get; }

        /// <summary>
        /// Is read timeout supported by the initialised port?
        /// </summary>
        public abstract bool IsReadTimeoutSupported { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log">Debug log</param>
        public Port(ApplicationLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Opens the port
        /// </summary>
        /// <returns>True: if port opened</returns>
        public abstract bool OpenPort();

        /// <summary>
        /// Closes the port
        /// </summary>
        /// <returns>True: If port closed</returns>
        public abstract bool ClosePort();

        /// <summary>
        /// Returns True if port is open
        /// </summary>
        /// <returns>True: if port is open</returns>
        public abstract bool IsPortOpen();

        /// <summary>
        /// Write data to port
        /// </summary>
        public virtual void WriteData(byte[] buffer, int bufferSize)
        {
        }

        /// <summary>
        /// Read data from port
        /// </summary>
        /// <param name="buffer">Write data to buffer</param>
        /// <returns>number of data read</returns>
        public abstract int ReadData(byte[] buffer, int bufferSize);
    }
}
