/*
 * Labels a replan line with its id at both ends. It takes the first and last captures, moves each
 * point 150 m outward along the ground track, and places a blue, white-outlined, centered label
 * there inside a geo group. Visibility follows the line's IsActive flag, both at creation and
 * through a property-changed handler.
 */
using System.Linq;
using EngineUtils;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using iXFlight.FlightManagement.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.Replan;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.Replan.LineModel
{
    /// <summary>
    /// Provides the line number labels at both ends of a single replan line
    /// Subscribes to line changes and updates its visibility if necessary
    /// </summary>
    internal class ReplanLineNumberPresentation : IXBasicPresentation
    {
        public ReplanLineNumberPresentation(ReplanLine line)
        {
            // First() throws on a line without captures. With a single capture, both labels start
            // from the same point and end up on opposite sides of it.
            var capture = line.Captures.First();
            var first = new LatLongPoint(new DegreeAngle(capture.Position.Latitude), new DegreeAngle(capture.Position.Longitude));
            
            // The start label sits behind the line: moving at GroundTrack+180 points against the
            // direction of travel. For example, a track of 90 places it 150 m toward 270 degrees.
            var firstGeoGroup = new GeoGroup
            {
                Position = first.move(new PolarPoint(new DegreeAngle(line.GroundTrack+180), new Meter(150)))
            };
            
            add(firstGeoGroup);

            var number = GetLabel($"{line.LineId}");
            firstGeoGroup.add(number);
            
            
            var capture2 = line.Captures.Last();
            var last = new LatLongPoint(new DegreeAngle(capture2.Position.Latitude), new DegreeAngle(capture2.Position.Longitude));
            
            // The end label moves forward along GroundTrack, so the two labels flank the line
            // rather than overlap it.
            var secondGeoGroup = new GeoGroup
            {
                Position = last.move(new PolarPoint(new DegreeAngle(line.GroundTrack), new Meter(150)))
            };
            
            add(secondGeoGroup);
            
            var number2 = GetLabel($"{line.LineId}");
            secondGeoGroup.add(number2);
        
            Visibility = line.IsActive;
            
            WeakEventHandler.PropertyChanged(line, this, (line, presentation, args) =>
            {
                if (args.PropertyName == nameof(ReplanLine.IsActive))
                    presentation.Visibility = line.IsActive;
            });
            
            // A local helper gives both labels the same font, size, colors, outline and alignment.
            ScreenString GetLabel(string text)
            {
                var label = new ScreenString(text)
                {
                    FontSize = 12,
                    Font = new SolviZa.BasicFont("Calibri"),
                };
                label.PrimitiveColor = new Color(0, 0, 255);
                label.PrimitiveOutlineSize = 1;
                label.PrimitiveOutlineColor = new Color(255, 255, 255);
                label.VAlignment = ScreenString.VerticalAlignment.ALIGN_MIDDLE;
                label.HAlignment = ScreenString.HorizontalAlignment.ALIGN_CENTER;
                return label;
            }
        }
    }
}
