/*
 * Draws six cross images that mark set lead-in and lead-out distances before the first capture and
 * after the last capture of a flight line. The three distances come from the cross settings: taken
 * in meters directly, converted from feet or kilometres, or computed as ownship speed times
 * seconds. Bearings come from the line's ground track or, when the line has two or more captures,
 * from the end pairs of captures. The constructor subscribes to setting, speed and line events,
 * computes bearings and distances, then builds one oriented GeoGroup per cross. Later events
 * either reposition the crosses, when the line or a distance input changes, or resize their
 * images, when the cross size changes.
 */
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.Utils;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using P1Infrastructure.DataEvents;
using SharpProj;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel
{
    internal sealed class TimeToStartPresentation : BasicPresentation, IDataEventHandler
    {
        /// <summary>
        /// Client ids passed to Subscribe and matched in HandleDataEvent; each subscribed value
        /// needs its own id.
        /// </summary>
        private enum EventId
        {
            kCrossesUnits = 1,
            kInnerCross = 2,
            kMiddleCross = 3,
            kOuterCross = 4,
            kOwnshipSpeed = 5,
            kFlightLineSelected = 6,
            kCrossSize = 7
        }

        /// <summary>
        /// The line the crosses are placed around; it is replaced when a new flight line is
        /// selected.
        /// </summary>
        private
            FlightLine _line;
        /// <summary>
        /// Parallel to _images: entry i holds image i. Indices 0 to 2 sit at the start of the line
        /// and 3 to 5 at the end.
        /// </summary>
        private readonly List<GeoGroup> _markersGroups = new List<GeoGroup>();
        private readonly List<ScreenImage> _images;
        private readonly TerralensViewsEventGroup _terralensViewsGroup;
        private readonly FlightControlEventGroup _flightControlGroup;
        private readonly ViewportSpecificEventGroup _viewportSpecificEventGroup;
        private DataEventDispatcher _dataEventDispatcher;

        /// <summary>
        /// Distances in meters from the end captures to the green, orange and red crosses,
        /// refreshed by UpdateDistances.
        /// </summary>
        private double _innerMeters;
        private double _middleMeters;
        private double _outerMeters;

        /// <summary>
        /// Directions in degrees along which the crosses are offset from the first and last
        /// captures.
        /// </summary>
        private double _startBearing;
        private double _endBearing;

        public TimeToStartPresentation(
            Dispatcher dispatcher,
            FlightLine line,
            TerralensViewsEventGroup terralensViewsGroup,
            FlightControlEventGroup flightControlGroup,
            ViewportSpecificEventGroup viewportSpecificEventGroup)
        {
            _line = line;
            _terralensViewsGroup = terralensViewsGroup;
            _flightControlGroup = flightControlGroup;
            _viewportSpecificEventGroup = viewportSpecificEventGroup;
            _images = new List<ScreenImage>();

            //Subscribe to data events change
            SubscribeToDataEvent(dispatcher);

            // Default bearings: the start bearing points back along the ground track and the end
            // bearing points along it, so a track of 90 gives 270 and 90. UpdateBearing replaces
            // them when the line has at least two captures.
            _startBearing = (_line.GetGroundTrack() + 180) % 360;
            _endBearing = _line.GetGroundTrack();
            UpdateBearing();
            UpdateDistances();

            // Builds six crosses, where i % 3 picks colour and distance and i < 3 picks the start.
            // Bearings and distances must already be set, because GetImageAndPosition reads them.
            for (var i = 0; i < 6; i++)
            {
                var group = new GeoGroup();
                // Each group is turned to the ground track of the line given here; later updates
                // move the groups but do not reorient them.
                group.Orientation = new DegreeAngle(_line.GetGroundTrack());
                this.add(group);

                Position pos = null;
                ScreenImage image = null;

                GetImageAndPosition(i, ref pos, ref image);

                var point = new LatLongPoint(new DegreeAngle(pos.Latitude), new DegreeAngle(pos.Longitude));
                group.Position = point;

                // The size setting is truncated to whole pixels.
                var crossSize = (int)_viewportSpecificEventGroup.TimeToStartCrossSize.Data;
                UpdateImageCorners(image, crossSize);

                group.add(image);

                _markersGroups.Add(group);
                _images.Add(image);
            }

            Visibility = true;
        }

        /// <summary>
        /// Creates a new image and computes where cross i goes. Indices 0 and 3 are green at the
        /// inner distance, 1 and 4 orange at the middle distance, and 2 and 5 red at the outer
        /// distance. Indices 0 to 2 are displaced from the first capture along the start bearing,
        /// and 3 to 5 from the last capture along the end bearing. For example, i = 4 gives the
        /// orange image placed _middleMeters from the last capture.
        /// </summary>
        private void GetImageAndPosition(int i, ref Position pos, ref ScreenImage image)
        {
            // The cross image is the same with or without captures: green, orange or red.
            var name = i % 3 == 0 ? "GreenishPlus" : i % 3 == 1 ? "OrangePlus" : "RedPlus";
            // The image file is looked up in the application's base directory, with white set as
            // the transparent colour.
            image = new ScreenImage()
            {
                FileName = $"{AppDomain.CurrentDomain.BaseDirectory ?? "."}/{name}.png",
                TransparentColor = new Color(255, 255, 255)
            };

            // Exit early if no captures
            if (_line.Captures.Count == 0)
            {
                // With no captures, the first and last capture positions cannot be read, so a
                // default position is returned.
                pos = new Position();
                return;
            }

            switch (i % 3)
            {
                // Green
                case 0:
                    if (i < 3) {
                        pos = MathExtended.CalculatePointWithDisplacement(_line.GetFirstCapturePosition(), _startBearing, _innerMeters);
                        break;
                    }
                    pos = MathExtended.CalculatePointWithDisplacement(_line.GetLastCapturePosition(), _endBearing, _innerMeters);

                    break;
                // Orange
                case 1:
                    if (i < 3)
                    {
                        pos = MathExtended.CalculatePointWithDisplacement(_line.GetFirstCapturePosition(), _startBearing, _middleMeters);
                        break;
                    }
                    pos = MathExtended.CalculatePointWithDisplacement(_line.GetLastCapturePosition(), _endBearing, _middleMeters);

                    break;
                // Red
                case 2:
                    if (i < 3)
                    {
                        pos = MathExtended.CalculatePointWithDisplacement(_line.GetFirstCapturePosition(), _startBearing, _outerMeters);
                        break;
                    }
                    pos = MathExtended.CalculatePointWithDisplacement(_line.GetLastCapturePosition(), _endBearing, _outerMeters);

                    break;
            }
        }

        /// <summary>
        /// The start bearing runs from the second capture to the first, so it points outward past
        /// the start; the end bearing runs from the second-to-last capture to the last. With fewer
        /// than two captures the previous bearings stay.
        /// </summary>
        private void UpdateBearing()
        {
            // Exit early condition to prevent exceptions
            if (_line.Captures.Count < 2)
            {
                return;
            }

            _startBearing = MathExtended.CalculateBearing(_line.Captures[1].PlannedPosition, _line.GetFirstCapturePosition());
            _endBearing = MathExtended.CalculateBearing(_line.Captures[_line.Captures.Count - 2].PlannedPosition, _line.GetLastCapturePosition());
        }

        /// <summary>
        /// With Seconds, each cross value is multiplied by ownship speed, so a speed of 50 and an
        /// inner value of 10 give 500. Meters are used as is, and feet and kilometres are
        /// converted. A unit not listed leaves the previous distances.
        /// </summary>
        private void UpdateDistances()
        {
            switch (_terralensViewsGroup.CrossesUnits.Data)
            {
                case CrossesUnits.Seconds:
                    _innerMeters = _flightControlGroup.OwnShipSpeed.Data * _terralensViewsGroup.InnerCross.Data;
                    _middleMeters = _flightControlGroup.OwnShipSpeed.Data * _terralensViewsGroup.MiddleCross.Data;
                    _outerMeters = _flightControlGroup.OwnShipSpeed.Data * _terralensViewsGroup.OuterCross.Data;
                    break;
                case CrossesUnits.Meters:
                    _innerMeters = _terralensViewsGroup.InnerCross.Data;
                    _middleMeters = _terralensViewsGroup.MiddleCross.Data;
                    _outerMeters = _terralensViewsGroup.OuterCross.Data;
                    break;
                case CrossesUnits.Foot:
                    _innerMeters = StandardToUiUnitConverter.GetDistanceInMeter(_terralensViewsGroup.InnerCross.Data, DistanceUnit.Foot);
                    _middleMeters = StandardToUiUnitConverter.GetDistanceInMeter(_terralensViewsGroup.MiddleCross.Data, DistanceUnit.Foot);
                    _outerMeters = StandardToUiUnitConverter.GetDistanceInMeter(_terralensViewsGroup.OuterCross.Data, DistanceUnit.Foot);
                    break;
                case CrossesUnits.Km:
                    _innerMeters = StandardToUiUnitConverter.GetDistanceInMeter(_terralensViewsGroup.InnerCross.Data, DistanceUnit.Km);
                    _middleMeters = StandardToUiUnitConverter.GetDistanceInMeter(_terralensViewsGroup.MiddleCross.Data, DistanceUnit.Km);
                    _outerMeters = StandardToUiUnitConverter.GetDistanceInMeter(_terralensViewsGroup.OuterCross.Data, DistanceUnit.Km);
                    break;
            }
        }

        /// <summary>
        /// Recomputes distances, then moves every group. The image that GetImageAndPosition creates
        /// here is discarded and only the position is used, so the existing images keep their
        /// colour and size.
        /// </summary>
        private void UpdateAllCrosses()
        {
            UpdateDistances();

            for(var i = 0; i < _markersGroups.Count; i++)
            {
                Position pos = null;
                ScreenImage image = null;
                GetImageAndPosition(i, ref pos, ref image);

                var point = new LatLongPoint(new DegreeAngle(pos.Latitude), new DegreeAngle(pos.Longitude));
                _markersGroups[i].Position = point;
            }
        }

        /// <summary>
        /// Sets a square centred on the group's position with corners at plus and minus size, so a
        /// size of 8 gives a 16 pixel square.
        /// </summary>
        private void UpdateImageCorners(ScreenImage image, int size)
        {
            image.setCorners(new ScreenPoint(-size, -size), new ScreenPoint(size, -size), new ScreenPoint(size, size), new ScreenPoint(-size, size));
        }

        /// <summary>
        /// Subscribes seven values, each under its own EventId. Callbacks reach HandleDataEvent on
        /// the given dispatcher at Render priority.
        /// </summary>
        private void SubscribeToDataEvent(Dispatcher dispatcher)
        {
            _dataEventDispatcher = new DataEventDispatcher(this, dispatcher as Dispatcher, DispatcherPriority.Render);

            _terralensViewsGroup.CrossesUnits.Subscribe(_dataEventDispatcher, (int)EventId.kCrossesUnits);
            _terralensViewsGroup.InnerCross.Subscribe(_dataEventDispatcher, (int)EventId.kInnerCross);
            _terralensViewsGroup.MiddleCross.Subscribe(_dataEventDispatcher, (int)EventId.kMiddleCross);
            _terralensViewsGroup.OuterCross.Subscribe(_dataEventDispatcher, (int)EventId.kOuterCross);

            _flightControlGroup.OwnShipSpeed.Subscribe(_dataEventDispatcher, (int)EventId.kOwnshipSpeed);
            _flightControlGroup.CurrentFlightLine.Subscribe(_dataEventDispatcher, (int)EventId.kFlightLineSelected);

            _viewportSpecificEventGroup.TimeToStartCrossSize.Subscribe(_dataEventDispatcher, (int)EventId.kCrossSize);
        }

        /// <summary>
        /// Uses the same ids as SubscribeToDataEvent, then drops the dispatcher.
        /// </summary>
        private void UnsubscribeToDataEvent()
        {
            _terralensViewsGroup.CrossesUnits.Unsubscribe(_dataEventDispatcher, (int)EventId.kCrossesUnits);
            _terralensViewsGroup.InnerCross.Unsubscribe(_dataEventDispatcher, (int)EventId.kInnerCross);
            _terralensViewsGroup.MiddleCross.Unsubscribe(_dataEventDispatcher, (int)EventId.kMiddleCross);
            _terralensViewsGroup.OuterCross.Unsubscribe(_dataEventDispatcher, (int)EventId.kOuterCross);

            _flightControlGroup.OwnShipSpeed.Unsubscribe(_dataEventDispatcher, (int)EventId.kOwnshipSpeed);
            _flightControlGroup.CurrentFlightLine.Unsubscribe(_dataEventDispatcher, (int)EventId.kFlightLineSelected);

            _viewportSpecificEventGroup.TimeToStartCrossSize.Unsubscribe(_dataEventDispatcher, (int)EventId.kCrossSize);

            _dataEventDispatcher = null;
        }

        /// <summary>
        /// Execute the logic when a given Data Event triggers the event
        /// </summary>
        /// <param name="clientId">The id of the event, equal to the one set on Subscribe</param>
        /// <param name="dataEvent">The Data event that contains information about what triggered the event</param>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // A new selected line needs both new bearings and new positions. A change to a
            // distance input only needs repositioning, which recomputes the distances first. A
            // size change only resizes the existing images in place.
            switch (clientId)
            {
                case (int)EventId.kFlightLineSelected:
                    // Replaces the tracked line with the selected one, so the crosses follow the
                    // selection rather than the line passed to the constructor.
                    _line = _flightControlGroup.CurrentFlightLine.Data;
                    UpdateBearing();
                    UpdateAllCrosses();
                    break;
                case (int)EventId.kCrossesUnits:
                case (int)EventId.kInnerCross:
                case (int)EventId.kMiddleCross:
                case (int)EventId.kOuterCross:
                case (int)EventId.kOwnshipSpeed:
                    UpdateAllCrosses();
                    break;
                case (int)EventId.kCrossSize:
                    foreach (var image in _images)
                    {
                        var crossSize = (int)_viewportSpecificEventGroup.TimeToStartCrossSize.Data;
                        UpdateImageCorners(image, crossSize);
                    }
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes first so no further events arrive, then drops the references before the
        /// base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UnsubscribeToDataEvent();
            _markersGroups.Clear();
            _images.Clear();
            _line = null;
            base.Dispose(disposing);
        }
    }
}
