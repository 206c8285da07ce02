using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;

namespace iXFlight.FlightManagement.Common.PositionedModels.CaptureModel
{
    /// <summary>
    /// Base class for all layers that call base presentation class
    /// </summary>
    abstract class BasicCaptureLayer : IXPresentationLayer2D
    {
        /// <summary>
        /// The protected constructor limits creation to derived layers.
        /// </summary>
        protected BasicCaptureLayer() { }
    }
}
