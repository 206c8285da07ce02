// <summary>
// This file defines <see cref="IOpenCameraObserver"/> which is implemented by observers of camera open and close events
// raised by the <see cref="IApp"/>. In order to receive open and close events an observer must register
// itself through the the <see cref="IRegistry.RegisterObject{T}"/> method.
// </summary>

using System;

using CaptureEngine.Contract;

namespace AppEngine.Contract {
	/// <summary>
	/// Observers of open and close camera events implement this interface and register themself with
	/// the runing IApp instance through its IRegistry intance in order to monitor the availability
	/// of cameras.
	/// </summary>
	public interface IOpenCameraObserver {
		/// <summary>
		/// Called when a camera becomes available to the application.
		/// </summary>
		Action<IAppCamera> OnCameraOpened { get; }
		/// <summary>
		/// Called when a camera goes away; the flag gives additional detail about the close.
		/// </summary>
		Action<IAppCamera, bool> OnCameraClosed { get; }
	}
}
