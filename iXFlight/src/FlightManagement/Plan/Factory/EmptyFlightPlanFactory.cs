/*
 * Builds a flight plan that has a region of interest but no flight lines or captures.
 * CreateFlightPlan loads the ROI extent from the text file through the base class and stops if
 * there is none. ReadEmptyFlightPlan then derives the plan range and center from that extent and
 * publishes zero line and capture counts on the event groups. The camera system is resolved after
 * that. UpdateFlightPlanMaps only reloads the ROI, because an empty plan has no map sources to
 * sort.
 */
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using P1Infrastructure.Logging;
using System;

namespace iXFlight.FlightManagement.Plan.Factory
{
    class EmptyFlightPlanFactory : BaseFlightPlanFactory
    {
        public EmptyFlightPlanFactory(FlightControlEventGroup flightControlEventGroup, FlightViewEventGroup flightViewEventGroup, ApplicationLog flightPlanLog)
            : base(flightControlEventGroup, flightViewEventGroup, flightPlanLog)
        {
        }

        public override FlightPlan CreateFlightPlan(string flightPlanFolder, FlightPlanDataEventGroup flightPlanDataEventGroup)
        {
            FlightPlan newEmptyFlightPlan = new FlightPlan(flightPlanFolder, FlightPlanType.EmptyFlightPlan, _flightControlEventGroup, _flightViewEventGroup, flightPlanDataEventGroup, _flightPlanLog);
            
            UpdateRoiFromTxtFile(newEmptyFlightPlan);
            // ReadEmptyFlightPlan dereferences RoiExtent, so a plan without an extent has to stop
            // here instead of failing later with a null reference.
            if(newEmptyFlightPlan.RoiExtent == null)
            {
                throw new Exception("EmptyFlightPlanFactory: Could not find AOI for empty project");
            }

            ReadEmptyFlightPlan(newEmptyFlightPlan, flightPlanDataEventGroup);
            
            // An empty plan has no lines to name a sensor, so UpdateCameraSystem runs with this
            // placeholder as the expected camera system.
            newEmptyFlightPlan.ExpectedCameraSystem = "TBD";
            UpdateCameraSystem(newEmptyFlightPlan, flightPlanDataEventGroup);

            return newEmptyFlightPlan;
        }

        public override void UpdateFlightPlanMaps(FlightPlan flightPlan)
        {
            UpdateRoiFromTxtFile(flightPlan);
        }

        public void ReadEmptyFlightPlan(FlightPlan flightPlan, FlightPlanDataEventGroup flightPlanEventGroup)
        {
            flightPlan.IsEmptyFlightPlan = true;

            _flightPlanLog.LogInformation("==============================================");
            _flightPlanLog.LogInformation("Read Empty IX-Plan Files: {0}", flightPlan.IXPlanName);
            _flightPlanLog.LogInformation("==============================================");

            // The range is measured from the first ROI corner to the second, so PlanRange is that
            // corner-to-corner distance in meters.
            var polarPoint = new PolarPoint(flightPlan.RoiExtent.FirstCorner.getRangeAndBearing(flightPlan.RoiExtent.SecondCorner)); //get range and bearing of ROI
            flightPlan.PlanRange = polarPoint.Range.MeterValue;
            flightPlan.PlanCenter = flightPlan.RoiExtent.Center;

            // The captures are cleared before the counters are recomputed, so the state counters
            // report zero captures for this plan.
            flightPlan.Captures.Clear();
            flightPlan.UpdateCaptureStateCounters();

            flightPlanEventGroup.NumberOfFlightLines.Data = 0;
            flightPlanEventGroup.NumberOfCapturePoints.Data = 0;
            // Status is set to true even though both counts are zero, marking the empty plan as
            // successfully read.
            flightPlanEventGroup.Status.Data = true;

            _flightViewEventGroup.IsEmptyFlightPlan.Data = true;

            _flightPlanLog.LogInformation("==============================================");
            _flightPlanLog.LogInformation("Finished Reading IX-Plan Files: {0}", flightPlan.IXPlanName);
            _flightPlanLog.LogInformation("==============================================");
        }
    }
}
