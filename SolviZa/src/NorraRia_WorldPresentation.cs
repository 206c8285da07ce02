/*
 * Adds world groups and primitives to a 2D world presentation, and reads or writes the billboard
 * mode of a 3D one. Each change goes through the wrapper's native pointer.
 */
using System;
using NorraRia;

namespace SolviZa
{
	public class WorldPresentation : Presentation2D
	{
		public void add(WorldGroup container)
		{
			// The object is recorded on the managed side first, through addDisplayObject, and then
			// added natively.
			this.addDisplayObject(container);
			unsafe
			{
			  NorraRiaWrapper.worldPresentationAdd(this.getNativeObject(), container.getNativeObject() );
			}
			GC.KeepAlive(this);
		}
		public void add(WorldPrimitive primitive)
		{
			this.addDisplayObject(primitive);
			unsafe
			{
			  NorraRiaWrapper.worldPresentationAdd(this.getNativeObject(), primitive.getNativeObject() );
			}
			GC.KeepAlive(this);
		}
		public unsafe NorraRia.WorldPresentation* getNativeObject()	{ return (NorraRia.WorldPresentation*)base.getNativeObject(); }
	}

	public class WorldPresentation3D : Presentation3D
	{

		/// <summary>
		/// The NorraRia enum is passed to and from native code unchanged, with no managed
		/// conversion.
		/// </summary>
		public NorraRia.ScreenObjectBillboardMode ScreenBillboardMode
		{
		  set
		  {
			unsafe
			{
			  NorraRiaWrapper.worldPresentation3DSetScreenBillboardMode( this.getNativeObject(), value );
			}
			GC.KeepAlive(this);
		  }
		  get { NorraRia.ScreenObjectBillboardMode reEvaluate; unsafe { reEvaluate = NorraRiaWrapper.worldPresentation3DGetScreenBillboardMode( this.getNativeObject() );} GC.KeepAlive(this); return (reEvaluate); }
		}

		public unsafe NorraRia.WorldPresentation3D* getNativeObject()	{ return (NorraRia.WorldPresentation3D*)base.getNativeObject(); }

	}

}
