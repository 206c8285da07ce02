/*
 * Draws one replan line as a two-point polyline from its first capture to its last, styled by the
 * line's selection status and shown only while the line is active. A property-changed handler
 * restyles the polyline when SelectionStatus changes and toggles visibility when IsActive changes;
 * other properties are ignored.
 */
using System.Linq;
using EngineUtils;
using iXFlight.FlightManagement.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.Replan;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.Replan.LineModel
{
    /// <summary>
    /// Provides the presentation of a single replan line
    /// Subscribes to line changes and update itself if necessary
    /// </summary>
    internal class ReplanLinePresentation : IXBasicPresentation
    {
        private GeoPolyline? _polyLine;

        public ReplanLinePresentation(ReplanLine line)
        {
            // draw replan line
            var capture = line.Captures.First();
            // Only the end points are used, so captures in between never bend the line. First()
            // throws on a line without captures.
            var first = new LatLongPoint(new DegreeAngle(capture.Position.Latitude), new DegreeAngle(capture.Position.Longitude));
            var capture2 = line.Captures.Last();
            var last = new LatLongPoint(new DegreeAngle(capture2.Position.Latitude), new DegreeAngle(capture2.Position.Longitude));
            
            _polyLine = new GeoPolyline();
            _polyLine.LineWidth = 2;
            // This blue is replaced at once by SwitchLineColorBasedOnSelection below.
            _polyLine.PrimitiveColor = new Color(0, 0, 255);
            _polyLine.append(first);
            _polyLine.append(last);
            add(_polyLine);
            
            // Called once at creation so the style matches the current status before any change
            // event arrives.
            SwitchLineColorBasedOnSelection(line);
                
            Visibility = line.IsActive;
            
            WeakEventHandler.PropertyChanged(line, this, (replanLine, e, args) =>
            {
                if (args.PropertyName == nameof(ReplanLine.SelectionStatus))
                {
                    e.SwitchLineColorBasedOnSelection(replanLine);
                    return;
                }

                if (args.PropertyName == nameof(ReplanLine.IsActive))
                    e.Visibility = replanLine.IsActive;
            });
        }

        private void SwitchLineColorBasedOnSelection(ReplanLine replanLine)
        {
            // No selection draws solid black, partial selection draws dashed amber, and full
            // selection draws solid amber in a slightly different shade. Any other value leaves
            // color and style unchanged.
            switch (replanLine.SelectionStatus)
            {
                case SelectionStatus.kNoneSelected:
                    _polyLine.PrimitiveColor = new Color(0, 0, 0);
                    _polyLine.Style = new BasicLine();
                    break;
                case SelectionStatus.kPartiallySelected:
                    _polyLine.PrimitiveColor = new Color(255, 200, 0);
                    _polyLine.Style = new BasicLine(BasicLine.BasicLineType.DASHED_LINE);
                    break;
                case SelectionStatus.kFullySelected:
                    _polyLine.PrimitiveColor = new Color(255, 200, 40);
                    _polyLine.Style = new BasicLine();
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            _polyLine = null;
            base.Dispose(disposing);
        }
    }
}
