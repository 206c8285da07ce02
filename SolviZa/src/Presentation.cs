using System;
using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// The root of every presentation. isPresentation returning true is what lets
    /// ParentPresentation stop its walk up the Parent chain.
    /// </summary>
    public abstract class Presentation : Container
    {
        protected Presentation()
        {
        }

        #region abstract NorraRia.Presentation wrappers
        // All of the members defined in this region wrap methods declared in 
        // the NorraRia.Presentation class.

        /// <summary>
        /// Add a ScreenPrimitive to this Presentation.
        /// </summary>
        public unsafe void add(SolviZa.ScreenPrimitive primitive)
        {
            // The child is recorded in the managed tree before the native call, so Parent walks
            // see it. KeepAlive holds this wrapper until the native call completes.
            base.addDisplayObject(primitive);
            addSPrimitive((NorraRia.Presentation*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Add a ScreenGroup to this Presentation.
        /// </summary>
        public unsafe void add(SolviZa.ScreenGroup container)
        {
            base.addDisplayObject(container);
            addSGroup((NorraRia.Presentation*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// If false, ignores mouse input and so the camera manipulator passes them through. 
        /// If true, presentation processes them and the camera manipulator will ignore them.
        /// </summary>
        public unsafe bool Pickability
        {
            // Marshalled as a single byte to match the native bool.
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                bool result = getPickability((NorraRia.Presentation*)getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                setPickability((NorraRia.Presentation*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        #endregion

        /// <summary>
        /// Narrows the base native pointer to the Presentation type.
        /// </summary>
        public unsafe NorraRia.Presentation* getNativeObject()
        {
            return (NorraRia.Presentation*)base.getNativeObject();
        }

        /// <summary>
        /// Overrides the Container test that ParentPresentation uses to find the owning
        /// presentation.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal override bool isPresentation()
        {
            return true;
        }
    }
}
