/*
 * Builds the layers of the pilot viewport. It reuses the shared event-driven layer loading from
 * the base class under the name "Pilot" and then applies the background map opacity from the
 * viewport-specific group. Unless the flight plan is empty, it also adds a pilot capture layer to
 * the viewport.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.EventDriven.Common.Managers;
using iXFlight.FlightManagement.Viewports.EventDriven.Pilot.CaptureModel;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Pilot.Managers
{
    internal sealed class PilotLayersManager : EventsLayersManager
    {
        public PilotLayersManager(IXViewport viewport, IXBlackBoard blackboard, FlightPlan flightPlan, UserDisplayEventGroup userDisplayEventGroup, ViewportSpecificEventGroup viewportSpecificEventGroup, FlightControlEventGroup flightControlGroup, TerralensViewsEventGroup terralensViewsSettingsGroup, FlightPlanDataEventGroup flightPlanDataEventGroup)
            : base("Pilot", blackboard, viewport, flightPlan, userDisplayEventGroup, viewportSpecificEventGroup, flightControlGroup, terralensViewsSettingsGroup, flightPlanDataEventGroup)
        {
        }

        public override void LoadMaps(FlightPlan flightPlan)
        {
            base.LoadMaps(flightPlan);
            // Opacity is applied right after the base call and before the empty-plan check. The
            // loaded maps therefore get the configured opacity even when no capture layer follows.
            SetMapOpacity(_viewSpecificGroup.BackgroundMapOpacity.Data);

            if (_flightPlan.IsEmptyFlightPlan)
                return;

            // The capture layer is kept in the inherited _capturePresentationLayer field as well
            // as being added to the viewport.
            _capturePresentationLayer = new PilotCaptureLayer(_flightPlan, _terralensViewsGroup, _flightControlGroup, _viewSpecificGroup);
            _viewport.Add(_capturePresentationLayer);
        }
    }
}
