/*
 * Draws one replan capture position as a small marker. Its color follows the capture's state and
 * its visibility follows the capture's active flag. The constructor builds the marker, attaches a
 * property-changed handler, and then applies the current visibility and state once; later State
 * and IsActive changes update it. The marker is only touched under a lock on the instance, and
 * Dispose clears it so that later state changes leave the color alone.
 */
using EngineUtils;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.Replan;
using static iXFlight.Replan.ReplanCapture;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.Replan.CaptureModel
{
    /// <summary>
    /// provides the presentation of a single flight capture position
    /// subscribes and updates itself on changes
    /// i.e when it is missed, captured, selected, or not.
    /// </summary>
    internal class ReplanCapturePresentation : IXBasicPresentation
    {
        private GeoMarker? _marker;

        public ReplanCapturePresentation(ReplanCapture capture)
        {
            var position = capture.Position;
            var coordinate = new LatLongPoint(new DegreeAngle(position.Latitude), new DegreeAngle(position.Longitude));
            
            lock (this)
            {
                _marker = new GeoMarker(coordinate)
                {
                    SymbolSize = 8,
                };
                // Black matches the color used for ReplanCaptureState.None. OnStateChanged sets
                // the actual color at the end of the constructor.
                _marker.PrimitiveColor = new Color(0, 0, 0);
                
                add(_marker);
            }

            // The handler receives the capture and this presentation as arguments rather than
            // using captured variables.
            WeakEventHandler.PropertyChanged(capture, this, (cap, c, args) =>
            {
                // State changes recolor the marker, IsActive changes toggle visibility, and every
                // other property is ignored.
                if (args.PropertyName == nameof(ReplanCapture.State))
                {
                    c.OnStateChanged(cap.State);
                    return;
                }

                if (args.PropertyName == nameof(ReplanCapture.IsActive))
                    c.Visibility = cap.IsActive;
            });

            // Applied after subscribing, so the current values take effect even if no change event
            // ever fires.
            Visibility = capture.IsActive;
            OnStateChanged(capture.State);
        }

        private void OnStateChanged(ReplanCaptureState state)
        {
            lock (this)
            {
                // the marker is released on dispose
                if (_marker == null)
                    return;

                // Each listed state maps to a fixed RGB color; a state not listed keeps the
                // previous color.
                switch (state)
                {
                    case ReplanCaptureState.None:
                        _marker.PrimitiveColor = new Color(0, 0, 0);
                        return;                           
                    case ReplanCaptureState.Missed:  
                        _marker.PrimitiveColor = new Color(255, 0, 0);
                        return;
                    case ReplanCaptureState.MarkedBad: 
                        _marker.PrimitiveColor = new Color(255, 90, 90);
                        return;
                    case ReplanCaptureState.Captured: 
                        _marker.PrimitiveColor = new Color(0, 255, 0);
                        return;
                    case ReplanCaptureState.Selected: 
                        _marker.PrimitiveColor = new Color(255, 200, 44);
                        return;
                    case ReplanCaptureState.AutoSelected: 
                        _marker.PrimitiveColor = new Color(255, 156, 30);
                        return;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Cleared under the same lock that OnStateChanged takes. A state change racing with
            // disposal therefore either completes on the marker or sees null and returns.
            lock (this)
                _marker = null;

            base.Dispose(disposing);
        }
    }
}
