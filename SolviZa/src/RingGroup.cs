/*
 * Groups one WorldCircle with RingLabelString children placed around it at given angles.
 * labelLocationSet holds the angles, and the group's label children are paired with them by order.
 * Each added angle comes with one cloned label. Setting Radius resizes the circle, then walks the
 * labels, placing each at its angle on the new circle and regenerating its text. The copy
 * constructor, used by clone(), copies style, labels and angles from another group.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    public class RingGroup : WorldGroup
    {
        List<Angle> labelLocationSet;
        WorldCircle ring;
        bool _labelVisibility;

        public RingGroup(RingGroup rhs)
        {
            _labelVisibility = false;
            labelLocationSet = new List<Angle>();
            ring = new WorldCircle();
            // Colour and line style fall back to white and a new BasicLine when the source has
            // none; the edge width is copied as it is.
            Color? tempColor = rhs.GroupColor;
            if (tempColor != null)
                ring.PrimitiveColor = new Color(tempColor.RGBA);
            else
            {
                Color defaultColor = new Color(255, 255, 255);
                ring.PrimitiveColor = defaultColor;
            }
            LineStyle? tempStyle = rhs.GroupLineStyle;
            if(tempStyle!= null)
                ring.EdgeStyle = tempStyle;
            else
            {
                BasicLine defaultStyle = new BasicLine();
                ring.EdgeStyle = defaultStyle;
            }
            ring.EdgeWidth= rhs.LineWidth;

            IEnumerator<DisplayObject> displayObjects = rhs.enumerator();
            while (displayObjects.MoveNext())
            {
              DisplayObject displayObject = displayObjects.Current;
              // Only children whose exact runtime type is RingLabelString are cloned, so the
              // source's circle and any RingLabelString subclass are skipped.
              if( displayObject.GetType().Equals(Type.GetType("SolviZa.RingLabelString")))
              {
                RingLabelString tempText = (RingLabelString)displayObject;
                if(tempText!= null)
                    add(tempText.clone());
                
              }
            }
            labelLocationSet = new List<Angle>(rhs.getLabelLocations());
            _labelVisibility = rhs.LabelVisibility;

            // The circle is added after the labels here, whereas the default constructor adds it
            // first; placeLabels finds the first label by type either way.
            add(ring);
        }

        public RingGroup()
        {
          _labelVisibility = false;
          labelLocationSet = new List<Angle>();
          add(this.ring = new WorldCircle());
        }

        public bool LabelVisibility
        {
            set
            {
                if (_labelVisibility != value)
                {
                    // The circle's visibility is saved and restored because the loop sets every
                    // child, the circle included, to the label visibility.
                    Boolean temp = ring.Visibility;
                    _labelVisibility = value;
                    IEnumerator<DisplayObject> displayObjects = enumerator();
                    while (displayObjects.MoveNext())
                    {
                        DisplayObject o = displayObjects.Current;
                        o.Visibility = value;
                    }

                    ring.Visibility = temp;
                }
            }
            get 
            { 
                return _labelVisibility; 
            }
        }
    
        public void addLabelLocation( RingLabelString labelPrototype, Angle labelLocation)
        {
            labelLocationSet.Add(labelLocation);
            // The new label is not positioned until Radius is set or update() is called.
            add(labelPrototype.clone());
        }
        public void addLabelLocations( RingLabelString labelPrototype, List<Angle> labelLocation)
        {
            labelLocationSet.AddRange(labelLocation);
            for(int i=labelLocation.Count; i>0; --i)
            {
              // Adds one prototype clone per angle, so three angles add three identical labels
              // that placeLabels positions later.
              add(labelPrototype.clone());
            }
        }
        public List<Angle> getLabelLocations()
        {
          return labelLocationSet;
        }
        public void removeAllLabels()
        {
          // The circle is taken out before clear() and added back, so only labels are removed and
          // the circle becomes the first child again.
          remove(ring);
          labelLocationSet.Clear();
          clear();
          add(ring);
        }
        public WorldDistance Radius
        {
          set
          {
            ring.Radius = value;
            placeLabels(value);
          }
          get
          {
            return ring.Radius;
          }
        }

        public Color GroupColor
        {
            set
            {
                ring.PrimitiveColor = value;
            }
            get
            {
                return ring.PrimitiveColor;
            }
        }

        public LineStyle GroupLineStyle
        {
            get 
            {
                return ring.EdgeStyle;
            }
            set 
            { 
                ring.EdgeStyle = value; 
            }
        }

        public uint LineWidth
        {
            get
            {
                return ring.EdgeWidth;
            }
            set
            {
                ring.EdgeWidth = value;
            }
        }
        private void placeLabels(WorldDistance radius)
        {

            // Moves the enumerator to the first RingLabelString child; the loop stops on a label
            // or when the children run out.
            IEnumerator<DisplayObject> labels = enumerator();
            if (labels.MoveNext())
            {
              while (!labels.Current.GetType().Equals(Type.GetType("SolviZa.RingLabelString")) && labels.MoveNext())
              {
              }
            }
            // Angles and labels are paired by order. The enumerator advances only after a label is
            // placed, so once it rests on a non-label child, the remaining angles are passed over.
            foreach( Angle labelLoc in labelLocationSet)
            {
              //if its a RingLabelString set position and update text
              if(labels.Current.GetType().Equals(Type.GetType("SolviZa.RingLabelString")))
              {
                RingLabelString ringLabel = (RingLabelString)labels.Current;
                                    
                // Angles run from the +Y axis toward +X: with a 1000 m radius, 0 rad gives (0,
                // 1000) and π/2 rad gives angle 0, so (1000, 0).
                double angle = (Math.PI/2) - labelLoc.Radians;
                double xPos = radius.MeterValue * Math.Cos(angle);
                double yPos = radius.MeterValue * Math.Sin(angle);

                ringLabel.Position = new CartesianPoint(new Meter(xPos), new Meter(yPos));
                /// Modified to automatically setup the alignment of the text label
                ringLabel.generateLabelText(Radius);
                // Each placed label takes the group's label visibility, so a later Radius change
                // re-applies it.
                ringLabel.Visibility = _labelVisibility;
                labels.MoveNext();
              }
            }
        }
        public  void update()
        {
            placeLabels(ring.Radius);
        }
        public virtual RingGroup clone()
        {
            return new RingGroup(this);
        }
    }
}
