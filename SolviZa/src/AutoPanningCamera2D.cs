/*
 * Keeps a 2D camera centred on one positioned model by listening to it. Each update event copies
 * the model's position into Center and calls update(), and the camera is never rotated. onUpdate
 * reads trackingTarget, not the event's subject.
 */
using System;

namespace SolviZa
{
  public class AutoPanningCamera2D : Camera2D, IModelListener
  {
      private PositionedModel trackingTarget;

      public AutoPanningCamera2D(PositionedModel target)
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
            // Recentres on the new target at once instead of waiting for its first update event;
            // onUpdate does not read the null event argument.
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

        public virtual void onUpdate(Object? subject , UpdateModelEvent? e )
        {
            Center = trackingTarget.Position;
            update();
        }

  }






}
