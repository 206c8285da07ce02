using System;
using System.Collections.Generic;
using System.Linq;

namespace SolviZa
{
    /// <summary>
    /// A group of range rings centred either on a fixed point or on a model it follows.
    /// </summary>
    public class RangeRingPresentation : GeoPresentation, IModelListener
    {
        private PositionedModel modelObject;
        /**
       * Constructor
       */

        public RangeRingPresentation()
        {
            modelObject = null;
        }
        /**
         * Method to set the position of the RangeRingPresentation
         * @param geoPosition - the world coords of the center of the presentation
         */
        public void setPosition(GeoPoint geoPosition)
        {
            // Stops following any model, so the fixed centre is not overwritten by later updates.
            if (modelObject != null)
            {
                modelObject.removeModelListener(this, onUpdate, onDestruction);
                modelObject = null;
            }
            Position = geoPosition;
        }
        public void setPosition(PositionedModel model)
        {
            // A previously followed model is not unregistered here. Passing null clears the model
            // but leaves Position unchanged.
            modelObject = model;
            if (model != null)
            {
                modelObject.addModelListener(this, onUpdate, onDestruction);

                GeoPoint position = model.Position;
                Position = position;
            }
        }
        
        /**
         * Returns a reference to the model the Entity is attached to, null 
         * if the Entity isn't attached to a model
         * @returns a PositionedModel object, null if no model is attached
         */
        public PositionedModel Model { get { return modelObject; } }


        /**
         * Called when the model this Entity is attached to fires an update event.
         * @param subject - the model which the event has been fired from.
         * @param e - the update event data
         */
        public virtual void onUpdate(object subject, UpdateModelEvent e)
        {
            PositionedModel model = modelObject;
            if (model != null)
            {
              GeoPoint position = model.Position;
              Position = position;
            }
        }
        public virtual void onDestruction(Object subject, DestroyModelEvent e)
        {
            if (ReferenceEquals(subject, modelObject))
            {
                modelObject = null;
            }
        }
        /// <summary>
        /// Sets each child's visibility before its own, so rings and labels are shown or hidden
        /// along with the group.
        /// </summary>
        public bool Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                IEnumerator<DisplayObject> displayObjects = enumerator();
                while (displayObjects.MoveNext())
                {
                    DisplayObject temp = displayObjects.Current;
                    temp.Visibility = value;
                }
                base.Visibility = value;
            }
        }

        /**
         * @param ringSpacing - list of the relative locations of the rings to be added
         */
        public void addRingLocations(RingGroup ringPrototype, List<WorldDistance> ringSpacing)
        {
            foreach( WorldDistance dist in ringSpacing )
            {        
                // Each ring is a clone, so later changes to the prototype do not affect rings
                // already added.
                RingGroup ring = (RingGroup)ringPrototype.clone();
                add(ring);
                // Radius is set after add, and the setter also places the ring's labels.
                ring.Radius = dist;
            }
        }
        /**
         * Method to add evenly spaced RangeRings
         */
        public void addRingLocations(RingGroup ringPrototype, WorldDistance interval, uint numberOfRings, WorldDistance startingDistance)
        {
            // Counting starts at 1, so the first ring lies one interval beyond the start. For
            // example, with a start of 0 m, a 500 m interval and 3 rings, the radii are 500, 1000
            // and 1500 m.
            for (uint i=1; i<=numberOfRings; ++i)
            {
                RingGroup ring = (RingGroup)ringPrototype.clone();
                add(ring);
                double distanceFactor =interval.MeterValue * (double) i;
                ring.Radius = new Meter(startingDistance.MeterValue + distanceFactor);

            }
        }
        public void addRingLocations(RingGroup ringPrototype, WorldDistance interval, uint numberOfRings)
        {
            addRingLocations(ringPrototype, interval, numberOfRings, new Meter());
        }

        /**
         * Method to return the radii of all the rings that are on the 
         * RangeRingPresentation
         */
        public List<WorldDistance> getRingLocations()
        {
            List<WorldDistance> ringLocs = new List<WorldDistance>();

            IEnumerator<DisplayObject> displayObjects = enumerator();
            while (displayObjects.MoveNext())
            {
                DisplayObject displayObject = displayObjects.Current;
                // Exact type match: objects of a subclass of RingGroup are skipped.
                if (displayObject.GetType().Equals(Type.GetType("SolviZa.RingGroup")))
                {
                    RingGroup ring = (RingGroup) displayObject;
                    ringLocs.Add(ring.Radius);
                }
            }
            return ringLocs;
        }

        /**
         * Method to clear all the rings from the RangeRingPresentation
         */
        public void removeAllRings()
        {
            clear();
        }

        /**
         * Method to update the rings in the presentation
         */
        public void update()
        {
            IEnumerator<DisplayObject> displayObjects = enumerator();
            while (displayObjects.MoveNext())
            {
                DisplayObject displayObject = displayObjects.Current;
                if (displayObject.GetType().Equals(Type.GetType("SolviZa.RingGroup")))
                {
                  RingGroup temp = (RingGroup)displayObject;
                  temp.update();
                }
            }
        }
        protected override void cleanUp()
        {
            if (modelObject != null)
            {
                modelObject.removeModelListener(this, onUpdate, onDestruction);
                modelObject = null;
            }
            // Rings are cleared before the base cleanUp runs.
            removeAllRings();
            base.cleanUp();
        }

    }
}
