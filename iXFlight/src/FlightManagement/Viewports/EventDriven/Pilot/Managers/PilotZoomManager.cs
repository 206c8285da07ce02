/*
 * Turns zoom input into a camera range for the pilot viewport. User zoom in, zoom out and reset
 * each adjust an offset stored in the viewport-specific event group, with one offset for
 * single-line view and one for multi-line view. HandleCameraRange adds the offset of the active
 * zoom mode to the shared camera range and assigns the sum to Range. Because the two modes keep
 * separate offsets, zooming in one mode leaves the other's offset untouched.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Viewports.Common.BaseManagers;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Pilot.Managers
{
    
    internal sealed class PilotZoomManager : BaseZoomManager
    {
        public PilotZoomManager(ViewportSpecificEventGroup viewSpecificGroup, TerralensViewsEventGroup terralensViewsGroup, UserDisplayEventGroup userDisplayGroup)
            : base(viewSpecificGroup, terralensViewsGroup, userDisplayGroup)
        {
        }

        // Camera Range

        protected override void HandleCameraRange()
        {
            // Only the two listed modes change Range; any other mode keeps the previous value. For
            // example, a camera range of 2000 plus a multi-line offset of -500 gives a Meter of
            // 1500. The mode is read here from ActiveZoomMode in the terralens views group, while
            // the zoom handlers below pick the offset by ZoomedViewMode in the user display group.
            switch (_terralensViewsGroup.ActiveZoomMode.Data)
            {
                case ZoomedView.SingleLine:
                    Range = new SolviZa.Meter(_terralensViewsGroup.CameraRange.Data + _viewSpecificGroup.SingleLineZoom.Data);
                    break;
                case ZoomedView.MultiLines:
                    Range = new SolviZa.Meter(_terralensViewsGroup.CameraRange.Data + _viewSpecificGroup.MultiLineZoom.Data);
                    break;
            }
        }

        // User-Controlled Zoom

        protected override void OnUserZoomedIn(double factor)
        {
            // Zooming in lowers the offset by 250 per unit of factor in multi-line mode and by 10
            // in single-line mode, truncated to int. A factor of 1.5 lowers the multi-line offset
            // by 375, and a factor of 0.05 leaves the single-line offset unchanged, since 0.5
            // truncates to 0.
            if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.MultiLines)
                _viewSpecificGroup.MultiLineZoom.Data -= (int)(250 * factor);

            else if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.SingleLine)
                _viewSpecificGroup.SingleLineZoom.Data -= (int)(10 * factor);
        }

        protected override void OnUserZoomedOut(double factor)
        {
            // Mirrors zooming in, with the same step sizes and truncation but raising the offset.
            if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.MultiLines)
                _viewSpecificGroup.MultiLineZoom.Data += (int)(250 * factor);

            else if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.SingleLine)
                _viewSpecificGroup.SingleLineZoom.Data += (int)(10 * factor);
        }

        protected override void OnUserZoomReset()
        {
            // Reset clears only the offset of the current mode. HandleCameraRange then yields the
            // plain camera range for that mode.
            if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.MultiLines)
                _viewSpecificGroup.MultiLineZoom.Data = 0;
            
            else if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.SingleLine)
                _viewSpecificGroup.SingleLineZoom.Data = 0;
        }
    }
}
