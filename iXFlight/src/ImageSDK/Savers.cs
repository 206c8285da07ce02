/*
 * Enumerates pixel channel layouts and a choice of 8 or 16 bits per pixel. The first member of
 * each, RGB and Bpp8, is its default.
 */
#region Using Directives
using VelvaTo;
using P1Infrastructure.Logging;
using Logger = P1Infrastructure.Logging.Logger;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using iXFlight.FlightManagement.Plan;
#endregion

namespace iXFlight.ImageSDK
{
    #region PixelFormat
    public enum PixelFormat { RGB, RGBA, BGR, BGR0, RGGB }
    #endregion

    #region BitsPerPixel
    public enum BitsPerPixel { Bpp8, Bpp16 }
    #endregion
}
