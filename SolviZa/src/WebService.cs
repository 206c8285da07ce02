/*
 * Base wrapper for native web services: it converts protocol values between the managed and native
 * enums and binds a native pointer.
 */
using System;
using NorraRia;

namespace SolviZa
{
  public class WebService : Container
  {
	#region Types

	public enum Protocol
	{
		/// <summary>
		/// The only protocol value, numbered 80.
		/// </summary>
		HTTP = 80,

	}
	;

	public static WebService.Protocol ProtocolToManaged(NorraRia.WebService.Protocol inType)
	{
		// Starts as HTTP, so any native value not matched by the switch also maps to HTTP.
		WebService.Protocol outType = WebService.Protocol.HTTP;
		switch (inType)
		{
		case NorraRia.WebService.Protocol.HTTP: 
			outType = WebService.Protocol.HTTP;
			break;

		}
		;
		return outType;
	}

	public static NorraRia.WebService.Protocol ProtocolToNative(WebService.Protocol inType)
	{
		// Defaults to HTTP, so an unmatched managed value gives native HTTP.
		NorraRia.WebService.Protocol outType = NorraRia.WebService.Protocol.HTTP;
		switch (inType)
		{
		case WebService.Protocol.HTTP: 
			outType = NorraRia.WebService.Protocol.HTTP;
			break;

		}
		;
		return outType;
	}

	#endregion

	public unsafe NorraRia.WebService* getNativeObject()	{ return (NorraRia.WebService*)base.getNativeObject(); }

	#region Construction

	/// <summary>
	/// Used implicitly by the subclass constructors, which then bind their own native pointer.
	/// </summary>
	protected WebService() {}

	public unsafe WebService(NorraRia.WebService* source) 
	{
	  bool _realized = false;
	  try
	  {
		this.setNativeObject( (NorraRia.Object*) source);  				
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
	#endregion
  }
}
