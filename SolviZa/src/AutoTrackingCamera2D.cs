/*
 * Makes a 2D camera follow a positioned model in both place and heading. Each update event from
 * the model recentres the camera on its position, sets Orientation from its heading and calls
 * update(). Changing Target re-registers the listener on the new model and syncs at once.
 */
using System;

namespace SolviZa
{
    public class AutoTrackingCamera2D : Camera2D, IModelListener
    {
        private PositionedModel trackingTarget;

        public AutoTrackingCamera2D(PositionedModel target)
        {
            trackingTarget = target;
            trackingTarget.addModelListener(this, onUpdate, onDestruction);
        }

        public PositionedModel Target
        {
            set
            {
                trackingTarget.removeModelListener(this, onUpdate, onDestruction);
                trackingTarget = value;
                trackingTarget.addModelListener(this, onUpdate, onDestruction);
                onUpdate(trackingTarget, null);
            }
            get
            {
                return trackingTarget;
            }
        }

        public virtual void onDestruction(Object? subject, DestroyModelEvent? e)
        {
        }



        public virtual void onUpdate(Object? subject, UpdateModelEvent? e)
        {
            Center = trackingTarget.Position;
           // The heading in radians is negated and narrowed to float, so a heading of 0.5 rad sets
           // Orientation to -0.5 rad.
           Orientation = new Angle((float)(-trackingTarget.Heading.AngleValue.Radians));
            update();
        }

    }
}
