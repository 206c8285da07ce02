// <summary>
// Defines the properties unique to a multi head camera where as all other properties are queried
// from the master or slave camera component.
// </summary>

using System.ComponentModel;

using CaptureEngine.Contract;

namespace AppEngine.Contract {
	/// <summary>
	/// Defines the share of properties exposed by the multi head.
	/// The multi head is composed of the physical head 1 and 2
	/// representing to the user as a Single multi-head that can be used the same as all other cameras.
	/// </summary>
	public interface IMultiHeadCamera : ICamera, INotifyPropertyChanged {
		/// <summary>
		/// The slave camera needs its own folder that mimics the one per session present in the master.
		/// </summary>
		string CaptureFolderSlave { get; set; }

		/// <summary>
		/// Network properties of the slave head, which has its own network identity besides the
		/// master's.
		/// </summary>
		ICameraProperty<string> NetIpAddressSlave { get; }

		ICameraProperty<string> NetAddressMaskSlave { get; }

		ICameraProperty<string> NetGatewaySlave { get; }

		ICameraProperty<string> NetDhcpAddressSlave { get; }

		/// <summary>
		/// Slave head temperatures, read separately because each head has its own shutter and
		/// sensor.
		/// </summary>
		ICameraProperty<double> ShutterTemperatureSlave { get; }

		ICameraProperty<double> SensorTemperatureSlave { get; }
	}
}
