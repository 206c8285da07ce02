using System;

using NorraRia;

using System.Security;
using System.Security.Permissions;


namespace SolviZa
{
	/// <summary>
	/// The SolviZa.Camera. This class is the SolviZa.managed 3D camera class for Visual Studio C# access.
	/// You should construct a camera and assign it to the Viewport's Camera (e.g
	/// <code>myViewport3D.Camera = myCamera3D;</code>)
	/// </summary>
	public partial class Camera3D : Camera
	{
	  private Angle m_fov;
	  private Angle m_fovX;
	  private Angle m_fovY;

	  /// <summary>
	  /// Managed 3D camera. Calls go straight to the native camera, with no managed caching of its
	  /// state.
	  /// </summary>
	  public unsafe void update()
	  {
		NorraRiaWrapper.camera3DUpdate(this.getNativeObject());
		GC.KeepAlive(this);
	  }

	  /// <summary>
	  /// scaleFactor is forwarded unchanged; any range rules are enforced by the native side.
	  /// </summary>
	  public unsafe void scaleAltitude(double scaleFactor)
	  {
		NorraRiaWrapper.camera3DScaleAltitude(this.getNativeObject(), scaleFactor);
		GC.KeepAlive(this);
	  }


	  /// <summary>
	  /// Conversion to native.
	  /// Many SolviZa.classes contain a pointer to their native respective classes
	  /// This function is mostly used within these libraries to pass the pointer to native functions
	  /// </summary>
	  /// <returns>NorraRia.Camera3D</returns>
	  public unsafe NorraRia.Camera3D* getNativeObject() { return (NorraRia.Camera3D*)base.getNativeObject(); }

	}
}
