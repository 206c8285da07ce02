/*
 * Holds shared constants for unknown or failed values, and names the flight-plan formats.
 */
#nullable enable
using System.Text.Json;
using VelvaTo;
using P1Infrastructure.Logging;
using System.Text.Json.Serialization;
using Logger = P1Infrastructure.Logging.Logger;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using P1Infrastructure.DataEvents;
using System.Linq.Expressions;
using ICameraProperty = CaptureEngine.Contract.ICameraProperty;

namespace iXFlight.FlightManagement.Plan
{
    public static class Constants
    {
        /// <summary>
        /// These are const, so other assemblies compile the values in and must be rebuilt if they
        /// change.
        /// </summary>
        public const int cUnknown = -1;
        public const string cUnknownCameraSystem = "";
        public const string cErrorInCameraSystem = "Error";
    }

    public enum FlightPlanType
    {
        /// <summary>
        /// First member, so a default FlightPlanType is EmptyFlightPlan.
        /// </summary>
        EmptyFlightPlan,
        iXPlan_Shpefile,
        iXPlan_GeoJson,
        IxdeVikJson,
    }
}
