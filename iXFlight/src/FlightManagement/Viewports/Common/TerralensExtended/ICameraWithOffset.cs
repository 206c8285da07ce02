/*
 * Contract for a viewport camera that takes X and Y screen offsets and pans through Pan or
 * PanScreen, both given a WorldPoint.
 */
using System.Windows;
using SolviZa;
using P1Infrastructure.DataEvents;
using Logger = P1Infrastructure.Logging.Logger;

namespace iXFlight.FlightManagement.Viewports.Common.TerralensExtended
{
    #region Replan
    internal interface ICameraWithOffset
    {
        void SetOffsets(ScreenDistance offsetX, ScreenDistance offsetY);
        void Pan(WorldPoint distance);
        void PanScreen(WorldPoint distance);
    }
    #endregion
}
