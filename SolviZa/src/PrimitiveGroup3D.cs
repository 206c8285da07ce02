using System;
using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// The base for 3D groups. Every add keeps the managed child list and the native scene in step
    /// by calling addDisplayObject first and then the native add.
    /// </summary>
    public class PrimitiveGroup3D : Container
    {
        /// <summary>
        /// The constructor is protected, so only subclasses can create instances.
        /// </summary>
        protected PrimitiveGroup3D()
        {
        }

        /// <summary>
        /// The native call chosen (U, W or S) depends on the child's kind. Adding the same child
        /// twice passes it to both the managed and the native add twice.
        /// </summary>
        public unsafe void add(WorldPrimitive3D primitive)
        {
            base.addDisplayObject(primitive);
            addUprimitive((NorraRia.PrimitiveGroup3D*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldGroup3D container)
        {
            base.addDisplayObject(container);
            addUGroup((NorraRia.PrimitiveGroup3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// add a WorldPrimitive to the container.
        /// </summary>
        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.PrimitiveGroup3D*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// add a WorldGroup to the container.
        /// </summary>
        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.PrimitiveGroup3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// add a ScreenPrimitive to the container.
        /// </summary>
        public unsafe void add(ScreenPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            addSPrimitive((NorraRia.PrimitiveGroup3D*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// add a ScreenGroup to the container.
        /// </summary>
        public unsafe void add(ScreenGroup container)
        {
            base.addDisplayObject(container);
            addSGroup((NorraRia.PrimitiveGroup3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Provides access to the Presentation that contains this PrimitiveGroup3D.
        /// If this PrimitiveGroup3D is not add()ed to a Presentation, then null is returned.
        /// </summary>
        public SolviZa.Presentation3D ParentPresentation
        {
            get
            {
                // Climbs the Parent chain and returns the first Presentation container found. The
                // cast assumes any presentation above a 3D group is a Presentation3D; any other
                // presentation makes it throw.
                Container parent = Parent;

                while(parent != null)
                {
                    if (parent.isPresentation())
                    {
                        return (SolviZa.Presentation3D)parent;
                    }
                    parent = parent.Parent;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        /// <summary>
        /// Narrows the base native pointer to the PrimitiveGroup3D type.
        /// </summary>
        public unsafe NorraRia.PrimitiveGroup3D* getNativeObject()
        {
            return (NorraRia.PrimitiveGroup3D*)base.getNativeObject();
        }
    }
}
