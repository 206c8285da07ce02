/*
 * Holds the two end points of a range-and-bearing measurement. Each end is either a fixed GeoPoint
 * or a point copied from a PositionedModel that this object listens to. When a tracked model
 * updates, the matching end point is refreshed from its position and this model notifies its own
 * listeners. Setting an end to a fixed point first drops any model registration on that end. When
 * a tracked model is destroyed it is only detached, and its last copied point stays in place.
 */
using System;

namespace SolviZa
{
    public class RangeBearingModel : Model,IModelListener
    {
        private GeoPoint startPoint, endPoint;
        private PositionedModel startModel, endModel;

        public RangeBearingModel(GeoPoint startPosition)
        {
            startModel = null;
            endModel = null;
            startPoint = startPosition;
            endPoint = new LatLongPoint();
        }

        public RangeBearingModel(PositionedModel startObject)
        {
            this.startModel = startObject;
            endModel = null;
            setStart(startObject);
            this.endPoint = new LatLongPoint();
        }

        public RangeBearingModel() 
        {
            startModel = null;
            endModel = null;
            startPoint = new LatLongPoint();
            endPoint = new LatLongPoint();
        }

        public virtual void onUpdate(Object subject, UpdateModelEvent e)
        {
            PositionedModel start = startModel;
            // Reference comparison decides which end moved. If one model is both start and end,
            // the else branch means only startPoint is refreshed. notifyUpdate runs even when the
            // subject matches neither end.
            if (subject == start)
                startPoint = start.Position;
            else
            {
              PositionedModel end = endModel;
              if (subject == end)
                  endPoint = end.Position;
            }
            notifyUpdate();
        }


        public void setStart(GeoPoint startPosition)
        {
            if (startModel != null)
            {
              startModel.removeModelListener(this,onUpdate, onDestruction);
              startModel = null;
            }
            startPoint = startPosition;
            notifyUpdate();
        }

        /// <summary>
        /// Copies the model's current position at once, so getStart is valid before the model's
        /// first update event.
        /// </summary>
        public void setStart(PositionedModel model)
        {
            startModel = model;
            startModel.addModelListener(this, onUpdate, onDestruction);
            startPoint = startModel.Position;
            notifyUpdate();
        }
       
        public void setEnd(GeoPoint endPosition)
        {
            if (endModel != null)
            {
              endModel.removeModelListener(this, onUpdate, onDestruction);
              endModel = null;
            }

            endPoint = endPosition;
            notifyUpdate();
        }
        public void setEnd(PositionedModel model)
        {
            endModel = model;
            endModel.addModelListener(this, onUpdate, onDestruction);
            endPoint = endModel.Position;
            notifyUpdate();
        }

        public GeoPoint getStart()
        {
            return startPoint;
        }
        public GeoPoint getEnd()
        {
            return endPoint;
        }

        public virtual void onDestruction(Object? model, DestroyModelEvent e)
        {
            // Matching is by reference and the start is checked first. The copied point is kept,
            // so that end stays where the destroyed model last was.
            if (startModel == model)
            {
              startModel.removeModelListener(this, onUpdate, onDestruction);
              startModel = null;
            } else 
            if (endModel == model)
            {
              endModel.removeModelListener(this, onUpdate, onDestruction);
              endModel = null;
            }
        }
        public void reverseRangeBearingModel()
        {
            // The end point is copied into a new LatLongPoint, while the old start object moves to
            // the end by reference. The tracked models swap too, so later updates from the former
            // end model now refresh startPoint.
            LatLongPoint p = new LatLongPoint(endPoint);
            this.endPoint = this.startPoint;
            this.startPoint = p;
            PositionedModel temp = startModel;
            this.startModel = endModel;
            this.endModel = temp;
            notifyUpdate();
        }

        protected override void cleanUp()
        {
          if (startModel != null)
          {
            startModel.removeModelListener(this,onUpdate, onDestruction);
            startModel = null;
          }
          if (endModel!= null)
          {
            endModel.removeModelListener(this,onUpdate, onDestruction);
            endModel = null;
          }
        }

    }
}
