/*
 * Draws one strobe from a StrobeModel as a map overlay. A strobe of zero width becomes a line
 * along the azimuth, either straight or as a great-circle path from the model's 3D position, and a
 * nonzero width becomes a filled sector arc. Range, azimuth and width are copied from the model
 * once at construction, and updateAzimuth turns them into geometry. The object registers as a
 * model listener, and each update from the model sets Age, which recolors the drawables from the
 * age color list.
 */
using System;
using System.Collections.Generic;
using SolviZa;

namespace SolviZa
{
    public class StrobePresentation : BasicPresentation, IModelListener
    {
        /// <summary>
        /// Set to null once the model reports its destruction; the methods check for null before
        /// using it.
        /// </summary>
        StrobeModel m_pStrobeModel;
        GeoGroup m_strobeGroup;
        WorldSectorArc m_arcOutline;
        WorldPolyline m_polyline;
        WorldPoint m_worldStartPoint;
        WorldDistance m_range;
        GeoPolyline m_greatCirclePolyline;
        Angle m_azimuth;
        Angle m_width;
        bool m_displayCurvedStrobes;
        /// <summary>
        /// Colors indexed by age; an empty list when null is passed, in which case setting Age
        /// changes nothing.
        /// </summary>
        List<Color> m_ageColors;


        /// <summary>
        /// initialize runs first because it creates the drawables that updateAzimuth and Age write
        /// to; if any step throws, Dispose(true) runs in the finally block.
        /// </summary>
        public StrobePresentation(StrobeModel strobeModel, List<Color> ageColors)
        {
		    m_pStrobeModel = strobeModel;
		    m_displayCurvedStrobes = false ;
            bool constructed = false;
            try { 
                initialize();

                if (m_pStrobeModel != null) {

                    m_pStrobeModel.addModelListener((IModelListener)this, new Model.UpdateModelEventHandler(onUpdate), new Model.DestroyModelEventHandler(onDestruction));
                    m_range = m_pStrobeModel.MaximumRange;
                    m_azimuth = m_pStrobeModel.Azimuth;
                    m_width = m_pStrobeModel.StrobeWidth;
                }
                else
                {
                    m_range = new WorldDistance();
                    m_azimuth = new Angle();
                    m_width = new Angle();  
                }
                if(ageColors != null)
                    m_ageColors = ageColors;
                else
                    m_ageColors = new List<Color>();
                updateAzimuth();
                // Age 0 applies the first age color if the list has one.
                Age = 0;
                constructed = true;
            }
            finally {
                if (!constructed) {
                    Dispose(true);
                }
    	    }
        }

        /// <summary>
        /// Ignores events from any object other than the current model.
        /// </summary>
        public virtual void onUpdate(object @object, UpdateModelEvent e) {
            StrobeModel r = m_pStrobeModel;
            if (r != null && @object == r) {
                Age = r.Age;
            }
            GC.KeepAlive(this);
        }

        //Destroy callback function
        public virtual void onDestruction(object @object, DestroyModelEvent e) {
            // Unregisters with the same handler types used at registration, then drops the
            // reference so cleanUp does not unregister a second time.
            if (m_pStrobeModel != null) {
                //If our model hasn't been destroyed yet remove any interest we have in it.
                m_pStrobeModel.removeModelListener((IModelListener)this, new Model.UpdateModelEventHandler(onUpdate), new Model.DestroyModelEventHandler(onDestruction));
            }
            m_pStrobeModel = null;
        }
        /// <summary>
        /// Changing the mode redraws at once with the stored range, azimuth and width.
        /// </summary>
        public void displayProjectedStrobes(bool display)
        {
		    m_displayCurvedStrobes = display;
            updateAzimuth();
        }
        public bool isStrobesProjected()
        {
            return m_displayCurvedStrobes;
        }
        public virtual uint Age
        {
            set {
                // An age past the end of the list, or a null entry, leaves the current colors as
                // they are; with three colors, for example, Age 3 changes nothing.
                if(m_ageColors.Count > value && m_ageColors[(int)value] != null)
                {
                    m_arcOutline.PrimitiveColor = m_ageColors[(int)value];
                    m_arcOutline.FillColor = m_ageColors[(int)value];
                    m_greatCirclePolyline.PrimitiveColor = m_ageColors[(int)value];
                    m_polyline.PrimitiveColor = m_ageColors[(int)value];
                }

                GC.KeepAlive(this);
            }
        }

        protected void updateAzimuth() {
                // A width of exactly 0 degrees means a single bearing line; each branch leaves
                // exactly one of the three drawables visible.
                if (m_width.Degrees == 0.0) {
                    if(m_displayCurvedStrobes){
		                m_greatCirclePolyline.Visibility= true;
                        m_arcOutline.Visibility= false;
                        m_polyline.Visibility= false;
                        StrobeModel pStrobe = m_pStrobeModel;
                        if(pStrobe != null)
                        {
                            // Projects the range along the azimuth from the model's 3D position,
                            // samples a great-circle path to that end point, and keeps only the 2D
                            // part of each sample; without a model the line is shown but its
                            // points are not changed.
                            GeoPoint3D startPoint = pStrobe.Position3D;
                            PolarPoint endPoint = new PolarPoint(m_azimuth, m_range);
                            GeoPoint3D pEndPoint = Navigation.getOffset(startPoint, endPoint, Navigation.TravelPath.GreatCircle);
                            List<GeoPoint3D> points = Navigation.getGeographicPath(startPoint, pEndPoint, Navigation.TravelPath.GreatCircle, 100);
                            List<GeoPoint> plist = new List<GeoPoint>();
                            foreach(GeoPoint3D iter in points){
                                GeoPoint3D point = iter;
                                plist.Add(point.GeoPoint2D);
                            }
                            m_greatCirclePolyline.setPoints(plist);
                        }
                    }else{
		            m_polyline.Visibility= true;
                    m_arcOutline.Visibility= false;
                    m_greatCirclePolyline.Visibility= false;

                    // Two-point line from a default CartesianPoint to the polar point at azimuth
                    // and range, drawn inside m_strobeGroup.
                    List<WorldPoint> pointList = new List<WorldPoint>();
			        pointList.Add(new CartesianPoint());
                    PolarPoint endPoint = new PolarPoint(m_azimuth, m_range);
                    pointList.Add(endPoint);
                    m_polyline.setPoints(pointList);
                    }
                } else {
                    // The arc starts at the azimuth, spans the strobe width and uses the range as
                    // its radius.
                    m_polyline.Visibility= false;
                    m_arcOutline.Visibility= true;
                    m_greatCirclePolyline.Visibility= false;
                    m_arcOutline.StartAngle= m_azimuth;
                    m_arcOutline.DeltaAngle= m_width;
                    m_arcOutline.Radius= m_range;
		            m_arcOutline.Center= new CartesianPoint();
                }

                GC.KeepAlive(this);
       }

        /// <summary>
        /// The arc and straight line go into m_strobeGroup, which is placed at the model's
        /// Position, while the great-circle line, which takes geographic points, is added to this
        /// presentation directly.
        /// </summary>
        protected virtual void initialize() {

            m_strobeGroup = new GeoGroup();

            m_arcOutline = new WorldSectorArc();

            m_polyline = new WorldPolyline();

            m_worldStartPoint = new WorldPoint();

            m_greatCirclePolyline = new GeoPolyline();

            add(m_strobeGroup);
            StrobeModel pStrobeModel = m_pStrobeModel;
            if (pStrobeModel != null) {
                m_strobeGroup.Position= pStrobeModel.Position;
            }


            //arc outline and fill
            BasicLine arcLine = new BasicLine();
            m_arcOutline.EdgeStyle = arcLine;
            m_arcOutline.EdgeWidth= 1 ;
            m_arcOutline.Fill= new BasicFill(BasicFill.BasicFillType.SOLID);
            m_strobeGroup.add(m_arcOutline);
            
            
            
            //polyline
            m_strobeGroup.add(m_polyline);


            //great circle polyline
            add(m_greatCirclePolyline);

            this.Pickability= true;
        }
        /// <summary>
        /// Unregisters from a model that has not been destroyed before the base cleanup runs.
        /// </summary>
        protected override void cleanUp() {
                if (m_pStrobeModel != null) {
                    //If our model hasn't been destroyed yet remove any interest we have in it.
                    m_pStrobeModel.removeModelListener((IModelListener)this, new Model.UpdateModelEventHandler(onUpdate), new Model.DestroyModelEventHandler(onDestruction));
                }
                base.cleanUp();
        }
    }
}
