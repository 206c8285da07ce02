using System;

using NorraRia;

using System.Security;
using System.Security.Permissions;


namespace SolviZa
{
  /// <summary>
  /// Managed 3D viewport. It can hold either a 3D or a 2D camera, and its terrain wrapper is tied
  /// to its native lifetime.
  /// </summary>
  public partial class Viewport3D : Viewport
  {

 	#region Types
  
	/// <summary>
	/// Transparency uses bits 0-1 and lighting uses bits 2-3, so one value of each group can be
	/// combined. For example, TransparencyStrict | LightingDetailed = 0x06. TransparencyUndefined
	/// and LightingMinimal are both 0.
	/// </summary>
	[Flags]
  	public enum OptionFlags 
	{ 
		//! Transparency flags
		TransparencyUndefined	=	0x00,
		TransparencyRelaxed	=	0x01,		//!< Transparent-zbuffered rendering (fast), surface or point primitives exact, but less precise lines. 
		TransparencyStrict	=	0x02,		//!< Transparency order correct rendering, all primitives exact (but slow)

		/// Option bits mask:*
		TransparencyOptionsMask	=	0x03	,		
		
		//! Lighting flags
		LightingMinimal = 0x00,			//!< Less detailed illumination. Illumination special cases:\nOnly ambient illumination is applied at non-environmental structures.\nOnly objects are creating shadows, terrain is not.\
		LightingDetailed =	0x04,		//!< Enables accurate and complete illumination model
		
		/// Option bits mask:\
		LightingOptionsMask = 0x0c
	}

	#endregion

	#region Construction

	/// <summary>
	/// Sets current Viewport 3D Camera
	/// </summary>

	public unsafe Camera3D Camera
	{
	  set
	  {
		// Clearing the 2D camera means at most one of the Camera and Camera2D caches is non-null.
		this.currentCamera2D = null;
		this.currentCamera = value;
		NorraRiaWrapper.viewport3DCameraSet( this.getNativeObject(), value.getNativeObject() );
		GC.KeepAlive(this);
	  }

	  get
	  {
		unsafe
		{
		  // The cached camera is returned only while the native viewport still reports the same
		  // native pointer. Otherwise, for example after Camera2D was set, the result is null.
		  if (this.currentCamera != null && (System.IntPtr) this.currentCamera.getNativeObject() == (System.IntPtr) NorraRiaWrapper.viewport3DCameraGet(this.getNativeObject()) )
		  {
			GC.KeepAlive(this);
			return (this.currentCamera);
		  }
		}

		return (null);
	  }
	}

	public unsafe Camera2D Camera2D
	{
	  set
	  {
		// Mirror of the Camera setter: it clears the 3D cache.
		this.currentCamera = null;
		this.currentCamera2D = value;
		NorraRiaWrapper.viewport3DCameraSet2D( this.getNativeObject(), value.getNativeObject() );
		GC.KeepAlive(this);
	  }
	  get
	  {
		unsafe
		{
		  // Same check as Camera. The result is null unless the native 2D camera matches the
		  // cached one.
		  if (this.currentCamera2D != null && (System.IntPtr) this.currentCamera2D.getNativeObject() == (System.IntPtr) NorraRiaWrapper.viewport3DCameraGet2D(this.getNativeObject()) )
		  {
			GC.KeepAlive(this);
			return (this.currentCamera2D);
		  }
		}

		return (null);
	  }

	}

	/// <summary>
	/// Same ordering as Viewport2D.add: managed registration, then the back-reference, then the
	/// native add.
	/// </summary>
	public unsafe void add(MapLayer layer)
	{
	  this.addDisplayObject(layer);
	  layer._viewport = this;
	  NorraRiaWrapper.viewport3DAddDisplayElement( this.getNativeObject(), layer.getNativeObject() );
	  GC.KeepAlive(this);
	}
	public unsafe void add(PresentationLayer3D layer)
	{
	  this.addDisplayObject(layer);
	  layer._viewport = this;
	  NorraRiaWrapper.viewport3DAddDisplayElement( this.getNativeObject(), layer.getNativeObject() );
	  GC.KeepAlive(this);
	}

	/// <summary>
	/// The terrain's native pointer is cleared before base cleanup, so the terrain wrapper keeps no
	/// reference to the viewport's native terrain after this point.
	/// </summary>
	protected override unsafe void cleanUp()
	{
	  if (this.currentTerrain != null)
	  {
		this.currentTerrain.setNativeTerrainObject(null);
		this.currentTerrain = null;
	  }
	  base.cleanUp();
	}

	#endregion
	/// <summary>
	/// Sets the current 3D Terrain
	/// </summary>
	/// <returns>SolviZa.Terrain</returns>
	public unsafe Terrain CurrentTerrain
	{
	  set
	  {
		// The terrain is cached before the native call, and the getter returns this cached
		// reference.
		this.currentTerrain = value;
		NorraRiaWrapper.viewport3DSetTerrain( this.getNativeObject(), value.getNativeObject() );
		GC.KeepAlive(this);
	  }

	  get { return (this.currentTerrain); }
	}

	/// <summary>
	/// Invalidates the Viewport 3D as  opposed to the QUAVOMEX event functions.
	/// </summary>
	public unsafe void invalidate()
	{
	  NorraRiaWrapper.viewport3DInvalidate( this.getNativeObject() );
	  GC.KeepAlive(this);
	}

	/// <summary>
	/// Viewport 3D options: Transparency and Lighting
	/// </summary>
	/// <returns>Options</returns>

	public unsafe Viewport3D.OptionFlags Options
	{
	  set
	  {
		// The flags are cast to uint and passed on without checking against the masks.
		NorraRiaWrapper.viewport3DSetOptions( this.getNativeObject(), (uint) value );
		GC.KeepAlive(this);
	  }
	  // Read back from native, so the result shows what the engine actually holds, not what was
	  // last set.
	  get { uint reEvaluate = NorraRiaWrapper.viewport3DGetOptions( this.getNativeObject() ); GC.KeepAlive(this); return (Viewport3D.OptionFlags) reEvaluate; }
	}

	/// <summary>
	/// Enable or disable water visualization. Note: this will only work if terrain has been set
	/// </summary>
	public unsafe bool WaterVisibility
	{
	  // Per the summary, this has an effect only once a terrain has been set.
	  set
	  {
		NorraRiaWrapper.viewport3DSetWaterVisibility( this.getNativeObject(), value );
		GC.KeepAlive(this);
	  }
	  get { bool reEvaluate = NorraRiaWrapper.viewport3DGetWaterVisibility( this.getNativeObject() ); GC.KeepAlive(this); return (reEvaluate); }
	}

	/// <summary>
	/// Terrain mesh size
	/// </summary>
	/// <returns>integer</returns>

	public unsafe int TerrainMeshSize
	{
	  set
	  {
		NorraRiaWrapper.viewport3DSetTerrainMeshSize( this.getNativeObject(), value );
		GC.KeepAlive(this);
	  }
	  // Read back from native each time; not cached on the managed side.
	  get { int reEvaluate = NorraRiaWrapper.viewport3DGetTerrainMeshSize( this.getNativeObject() ); GC.KeepAlive(this); return (reEvaluate); }
	}

	public unsafe NorraRia.Viewport3D* getNativeObject()	{ return (NorraRia.Viewport3D*)base.getNativeObject(); }


	//************************ INSTANCE FIELDS ****************************
	internal Camera3D currentCamera;
	internal Camera2D currentCamera2D;
	internal Terrain currentTerrain;
	protected Renderer renderer;

	#region Cleanup

	protected override void Dispose(bool disposing)
	{
	  if (disposing)
	  {
		try
		{
		}
		finally
		{
		  base.Dispose(true);
		}
		return;
	  }
	  base.Dispose(false);
	}
	#endregion
  }
}
