/*
 * Shows a RangeBearingModel as a two-point GeoPolyline (blue, width 2, BasicLine style) and keeps
 * it in step by listening to the model. On each update from the current model, onUpdate hands the
 * end points to onEndPointsChange, which redraws the line. It then passes the geodesic range and
 * bearing to onRangeBearingChange, an empty virtual hook here. When the model is destroyed, the
 * presentation drops the reference and hides itself.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    public class RangeBearingPresentation : BasicPresentation, IModelListener
    {
        protected GeoPolyline line;
        private RangeBearingModel _model;

        public RangeBearingPresentation(RangeBearingModel model) 
        {
            _model = model;
            if (model != null)
              _model.addModelListener(this, onUpdate, onDestruction);
            line = new GeoPolyline();
            line.PrimitiveColor = new Color(0, 0, 255);
            line.LineWidth = 2;
            line.Style = new BasicLine();
            line.Visibility = true;
            add(line);
            // Draws the line from the model's current points right away. With a null model,
            // onUpdate's null check makes this call do nothing.
            onUpdate(model, null);
        }

        public RangeBearingPresentation()
        {
            _model = null;
            line = new GeoPolyline();
            line.PrimitiveColor = new Color(0, 0, 255);
            line.LineWidth = 2;
            line.Style = new BasicLine();
            line.Visibility = true;
            add(line);
        }

        public RangeBearingModel Model
        {
            set
            {
                if (_model != null)
                {
                    _model.removeModelListener(this, onUpdate, onDestruction);
                }
                _model = value; 
                if (value != null)
                {
                    _model.addModelListener(this, onUpdate, onDestruction);
                }
                // Refreshes from the new model immediately. Assigning null leaves the last drawn
                // line unchanged, because onUpdate ignores a null model.
                onUpdate(_model, null);
            }
            get { return _model; }
        }

        public virtual void onDestruction(Object model, DestroyModelEvent e)
        {
            if (model == _model)
            {
                _model = null;
                Visibility = false;
            }
        }

        public virtual void onUpdate(Object? model, UpdateModelEvent? e )
        {
            RangeBearingModel p = _model;
            // Events whose subject is not the current model are ignored.
            if ((model == p) && (p != null))
            {
                GeoPoint start = p.getStart();
                GeoPoint end = _model.getEnd();
                onEndPointsChange(start, end);
               
                // Range and bearing are worked out along the geodesic between the same two points,
                // after the line has been redrawn.
                onRangeBearingChange(Navigation.getRangeAndBearing(start, end, Navigation.TravelPath.Geodesic));
            }
        }

        public Color LineColor
        {
            set 
            {
                line.PrimitiveColor = value;
            }
            get
            {
                return line.PrimitiveColor;
            }
        }

        public virtual LineStyle Style
        {
            get
            {
                return line.Style;
            }
            set
            {
                line.Style = value;
            }
        }

        public virtual uint LineWidth
        {
            get
            {
                return line.LineWidth;
            }
            set
            {
                line.LineWidth = value;
            }
        }

        protected virtual void onRangeBearingChange(PolarPoint3D rangeBearing)
        {
        }
        protected virtual void onEndPointsChange(GeoPoint startPoint, GeoPoint endPoint)
        {
            // Sets only the line's own visibility, not the presentation-level Visibility that
            // onDestruction turns off.
            line.Visibility = true;
            List<GeoPoint> pts = new List<GeoPoint>();

            pts.Add(startPoint);
            pts.Add(endPoint);
            line.setPoints(pts);
        }
 
        protected override void cleanUp()
        {
            if (_model != null)
            {
                // Unregisters from the model before the base cleanup runs.
                _model.removeModelListener(this, onUpdate, onDestruction);
            }
            base.cleanUp();
        }
    }
}
