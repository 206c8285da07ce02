/*
 * Sets 2D camera zoom and projection and triggers updates by passing this wrapper's native pointer
 * to NorraRiaWrapper functions. Each call is followed by GC.KeepAlive(this), so the wrapper stays
 * reachable until the native call has returned.
 */
using System;

using NorraRia;

using System.Security;
using System.Security.Permissions;

namespace SolviZa
{
  public partial class Camera2D : Camera 
  {
    /// <summary>
    /// Caches the projection last set through CameraProjection; setFixedProjection leaves it
    /// unchanged.
    /// </summary>
    private Projection currentProjection;


    /// <summary>
    /// Write-only: the zoom is sent to the native camera and is not stored here.
    /// </summary>
    public unsafe double Zoom
    {
      set
      {
        NorraRiaWrapper.camera2DSetCameraZoom(this.getNativeObject(), value);
        GC.KeepAlive(this);
      }
    }

    public unsafe void setFixedProjection(Projection projection, bool useCameraCenter)
    {
      NorraRiaWrapper.camera2DSetFixedProjection(this.getNativeObject(), projection.getNativeObject(), useCameraCenter);
      GC.KeepAlive(this);
    }
      
    public unsafe Projection CameraProjection
    {
      set
      {
        NorraRiaWrapper.camera2DSetCameraProjection(this.getNativeObject(), value.getNativeObject() );
        // Stored only after the native call returns, so the getter gives back this cached object
        // rather than querying the native side.
        this.currentProjection = value;
      }
      get { return (this.currentProjection); }
    }

    public unsafe void update()
    {
      NorraRiaWrapper.camera2DUpdate(this.getNativeObject());
      GC.KeepAlive(this);
    }




    //************************ NATIVE ACCESS ****************************
    public unsafe NorraRia.Camera2D* getNativeObject() { return (NorraRia.Camera2D*)base.getNativeObject(); }
  }
}
