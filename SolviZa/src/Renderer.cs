using System;


using System.Security;
using System.Security.Permissions;

using NorraRia;

namespace SolviZa
{
  public class Renderer : BaseObject
  {
	 #region Types

	/// <summary>
	/// Invalid is 0. The other targets take 1 through 4 in declaration order.
	/// </summary>
	public enum RendererType
	{
	  Invalid =  0,			///< Invalid mode
		OpenGLWindow,			///< OpenGL window rendering target
		OpenGLTexture,		    ///< OpenGL texture rendering target (renders in back buffer, attaches to texture)
		OpenGLOffscreen,		///< OpenGL offscreen texture rendering target, using an offscreen context\n(renders in back buffer, blits into texture)
		OpenGLRegion			///< OpenGL template rendering target, using a region to draw .\n(renders in back buffer, blits into the region)
  };

	#endregion

	#region Constructors

	/// <summary>
	/// If setNativeObject throws, _realized stays false and the finally block disposes the base.
	/// This way a wrapper that was only partly built does not hold the native pointer.
	/// </summary>
	internal unsafe Renderer(NorraRia.Renderer* source)
	{
	  bool _realized = false;
	  try
	  {
		this.setNativeObject( (NorraRia.Object*) source ) ;
		_realized = true;
	  }
	  finally
	  {
		if (!_realized)
		{
		  base.Dispose(true);
		}
	  }

	}

	protected Renderer() 
	{
	}
	

	#endregion

	#region Native access

	// should be internal
	internal unsafe NorraRia.Renderer* getNativeObject() { return (NorraRia.Renderer*)base.getNativeObject(); }

	#endregion
  }
}
