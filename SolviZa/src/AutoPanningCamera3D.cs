/*
 * Keeps a 3D panning camera aimed at one positioned model. The base camera starts at the target's
 * 2D position with a 0 m height. Each update event from the target copies its 3D position into
 * FixedTarget and calls update(). Setting Target moves the listener registration to the new model.
 */
using System;

namespace SolviZa
{
  public class AutoPanningCamera3D : PanningCamera3D ,IModelListener
  {
      private PositionedModel trackingTarget;

      public AutoPanningCamera3D(PositionedModel target) : base(
        new GeoPoint3D(

                target.Position,
                new Meter(0)
        )
      )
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
            // Re-aims at the new target straight away, so the view matches it before that model
            // fires any event.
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
            FixedTarget = trackingTarget.Position3D;
            update();
        }

  }

}
