using System;

using System.Security;
using System.Security.Permissions;

using NorraRia;

namespace SolviZa
{
  /// <summary>
  /// The SolviZa.GeoidModel.
  /// 
  /// A geoid is an approximation of mean sea level obtained by averaging over (with the Earth center of mass) a very long time and large number of observations.
  /// SolviZa.GeoidModel commonly refers to a gravimetric model of an ideal geoid representing global mean sea level.
  /// </summary>

  public partial class GeoidModel : BaseObject
  {
	#region Types
	/// <summary>
	/// Enumeration of Geoid Models.
	/// </summary>
	public enum GeoidModelType
	{
	  /// <summary>
	  /// No geoid will be used.
	  /// </summary>
	  GeoidModelNone,
	  
	  /// <summary>
	  /// Earth Gravitational Model 1996.
	  /// </summary>
	  GeoidModelEGM96
	}
	;
	#endregion

	#region Construction

	/// <summary>
	/// Guarded construction: a failed setNativeObject disposes the base.
	/// </summary>
	internal unsafe GeoidModel(NorraRia.GeoidModel* nativeGeoidModel)
	{
	  bool _realized = false;
	  try
	  {
		this.setNativeObject( (NorraRia.Object*) nativeGeoidModel);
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

	#region Operators

	/// <summary>
	/// Equality operator
	/// </summary>
	/// <param name="first">SolviZa.GeoidModel</param>
	/// <param name="second">SolviZa.GeoidModel</param>
	/// <returns>bool</returns>
	public static unsafe bool operator == (SolviZa.GeoidModel first, SolviZa.GeoidModel second)
	{
	  NorraRia.GeoidModel* nativeGeoidModel;
	  if (object.ReferenceEquals(first, null) || object.ReferenceEquals(second, null))
		return object.ReferenceEquals(first, second);
	  nativeGeoidModel = (NorraRia.GeoidModel*) second.getNativeObject();
	  bool reEvaluate = NorraRiaWrapper.geoidModelEqualTo((NorraRia.GeoidModel*)first.getNativeObject(), nativeGeoidModel);
	  return reEvaluate;
	}


	/// <summary>
	/// Inequality operator
	/// </summary>
	/// <param name="first">SolviZa.GeoidModel</param>
	/// <param name="second">SolviZa.GeoidModel</param>
	/// <returns>bool</returns>	
	public static unsafe bool operator != (SolviZa.GeoidModel first, SolviZa.GeoidModel second)
	{
	  NorraRia.GeoidModel* nativeGeoidModel;
	  if (object.ReferenceEquals(first, null) || object.ReferenceEquals(second, null))
		return !object.ReferenceEquals(first, second);
	  nativeGeoidModel = (NorraRia.GeoidModel*) second.getNativeObject();
	  return (!NorraRiaWrapper.geoidModelEqualTo((NorraRia.GeoidModel*)first.getNativeObject(), nativeGeoidModel));
	}


	#endregion

	#region Properties

	/// <summary>
	/// Gets the geoid model type.
	/// </summary>
	/// <returns>GeoidModelType</returns>
	public unsafe SolviZa.GeoidModel.GeoidModelType Type
	{
	  get
	  {
		  NorraRia.GeoidModel.GeoidModelType reEvaluate = NorraRiaWrapper.geoidModelGetType( (NorraRia.GeoidModel*) base.getNativeObject() );
		  GC.KeepAlive(this);
		  // This cast assumes the native enum uses the same values as GeoidModelType: None is 0
		  // and EGM96 is 1.
		  return ((SolviZa.GeoidModel.GeoidModelType) reEvaluate);
	  }
	}
	#endregion

	#region Native access

	//************************ NATIVE ACCESS ****************************
	public unsafe NorraRia.GeoidModel* getNativeObject() { return (NorraRia.GeoidModel*) base.getNativeObject(); }

	#endregion


}


  /// <summary>
  /// EGM96 geoid model. It re-types the native pointer and adds no state of its own.
  /// </summary>
  public class EGM96 : GeoidModel
  {

 
	#region Native access

	//************************ NATIVE ACCESS ****************************
	public unsafe NorraRia.EGM96* getNativeObject() { return (NorraRia.EGM96*) base.getNativeObject(); }

	#endregion

	#region Operators

	/// <summary>
	/// This method is used internally to make sure the GeoidModel is properly managed.
	/// </summary>
	/// <returns>EGM96</returns>
	internal EGM96 op_Assign(SolviZa.EGM96 source)
	{ return (this); }

	#endregion
	#region Cleanup

	/// <summary>
	/// Disposal adds nothing of its own; both paths defer to GeoidModel.
	/// </summary>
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
