/*
 * Manages compass rings as children of a screen presentation. setRingLocation adds a clone of a
 * prototype ring at a given radius, so one prototype can place several rings. update calls update
 * on each child whose runtime type is exactly CompassRingGroup. Visibility passes the new value to
 * setRingVisibility over the children before storing it on the presentation itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public partial class CompassRosePresentation : ScreenPresentation
    {
        public CompassRosePresentation()
            : base()
        {
        }

        public void setRingLocation(CompassRingGroup ringPrototype, ScreenDistance radius)
        {
            // The prototype itself is never added, only its clone, so the caller keeps the
            // prototype for further rings.
            CompassRingGroup? aRing = ringPrototype.clone();
            add(aRing);
            aRing.Radius = radius;
            GC.KeepAlive(this);
        }

        public void removeAllRings()
        {
            clear();
        }

        public new bool Visibility
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return base.Visibility;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                setRingVisibility(enumerator(), value);
                base.Visibility = value;
            }
        }
        public void update()
        {
            IEnumerator<DisplayObject>? iter = enumerator();
            while (iter.MoveNext())
            {
                // This is an exact type match, so a child whose class derives from
                // CompassRingGroup is skipped.
                if (iter.Current.GetType().Equals(Type.GetType("SolviZa.CompassRingGroup")))
                {
                    ((CompassRingGroup)iter.Current).update();
                }
            }

            GC.KeepAlive(this);
        }
    }
}
