/*
 * Wraps a single BasicAircraftPresentation in a 2D presentation layer. The constructor builds the
 * presentation from the aircraft, blackboard and event groups, adds it to the layer and brings it
 * to the front.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;

namespace iXFlight.FlightManagement.Common.PositionedModels.AircraftModel
{
    internal sealed class BasicAircraftLayer : IXPresentationLayer2D
    {
        public BasicAircraftLayer(AircraftOwner owner, Aircraft aircraft, IXBlackBoard blackboard, UserDisplayEventGroup userDisplayGroup, ViewportSpecificEventGroup viewportSpecificEventGroup, FlightControlEventGroup flightControlGroup, TerralensViewsEventGroup terralensViewsSettingsGroup, FlightPlanDataEventGroup flightPlanDataEventGroup)
        {
            Presentation = new BasicAircraftPresentation(owner, aircraft, blackboard, userDisplayGroup, viewportSpecificEventGroup, flightControlGroup, terralensViewsSettingsGroup, flightPlanDataEventGroup);
            @add(Presentation);
            BringToFront(Presentation);
        }

        protected override void Dispose(bool disposing)
        {
            // Clears the reference before base disposal, so Presentation returns null once the
            // layer has been disposed.
            Presentation = null;
            base.Dispose(disposing);
        }

        public BasicAircraftPresentation Presentation { get; private set; }
    }
}
