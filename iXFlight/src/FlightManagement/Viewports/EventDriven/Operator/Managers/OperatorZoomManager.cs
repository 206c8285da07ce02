/*
 * Turns display mode and zoom mode into the map camera range and applies user zoom gestures.
 * HandleCameraRange sets pilot-mode range to CameraRange plus the single-line or multi-line
 * offset. Project mode uses ProjectCameraRange directly, while mode None and active panning leave
 * the range untouched. Zoom in, out and reset adjust those offsets or the project range, which
 * HandleCameraRange then reads.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Viewports.Common.BaseManagers;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Operator.Managers
{
	internal sealed class OperatorZoomManager : BaseZoomManager
	{
		#region Ctor
		public OperatorZoomManager(ViewportSpecificEventGroup viewSpecificGroup,
									TerralensViewsEventGroup terralensViewsGroup,
									UserDisplayEventGroup userDisplayGroup)
			: base(viewSpecificGroup, terralensViewsGroup, userDisplayGroup)
		{
		}
        #endregion


        #region Handle changes in TerraLens camera range
        protected override void HandleCameraRange()
		{
			// TerraLens will already handle this when panning with the Hand
			if (_viewSpecificGroup.IsPanning.Data) return;

			switch (_viewSpecificGroup.UserDisplayMode.Data)
			{
				case DisplayMode.None:
					break;

				case DisplayMode.Pilot:
					switch (_terralensViewsGroup.ActiveZoomMode.Data)
					{
						case ZoomedView.SingleLine:
							// Range is base plus offset: a base of 1000 with an offset of -20
							// gives 980 m.
							Range = new Meter(_terralensViewsGroup.CameraRange.Data + _viewSpecificGroup.SingleLineZoom.Data);
							break;
						
                        case ZoomedView.MultiLines:
                            Range = new Meter(_terralensViewsGroup.CameraRange.Data + _viewSpecificGroup.MultiLineZoom.Data);
							break;
					}
					break;

				case DisplayMode.Project:
					// Project mode ignores zoom offsets and uses the stored project range as is.
					Range = new Meter(_viewSpecificGroup.ProjectCameraRange.Data);
					break;
			}
		}
        #endregion


        #region Handle User zoom
        /// <summary>
        /// Zooming in subtracts to shrink the range, with steps truncated to int. At factor 1.5 the
        /// multi-line offset drops by 375, the single-line one by 15 and the project range by 375.
        /// </summary>
        protected override void OnUserZoomedIn(double factor)
		{
			switch (_viewSpecificGroup.UserDisplayMode.Data)
			{
				case DisplayMode.Pilot:
					if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.MultiLines)
						_viewSpecificGroup.MultiLineZoom.Data -= (int)(250 * factor);
					else if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.SingleLine)
						_viewSpecificGroup.SingleLineZoom.Data -= (int)(10 * factor);
					break;

				// Any mode other than Pilot, including None, changes ProjectCameraRange.
				default:
					_viewSpecificGroup.ProjectCameraRange.Data -= (int)(250 * factor);
					break;
			}
		}

		/// <summary>
		/// Mirror of zooming in, with the same step sizes added instead of subtracted.
		/// </summary>
		protected override void OnUserZoomedOut(double factor)
		{
			switch (_viewSpecificGroup.UserDisplayMode.Data)
			{
				case DisplayMode.Pilot:
					if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.MultiLines)
						_viewSpecificGroup.MultiLineZoom.Data += (int)(250 * factor);
					else if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.SingleLine)
						_viewSpecificGroup.SingleLineZoom.Data += (int)(10 * factor);
					break;

				default:
					_viewSpecificGroup.ProjectCameraRange.Data += (int)(250 * factor);
					break;
			}
		}

		/// <summary>
		/// Reset clears only the current view's offset, keeping the other view's offset. Outside
		/// pilot mode it restores ProjectCameraDefaultRange.
		/// </summary>
		protected override void OnUserZoomReset()
		{
			switch (_viewSpecificGroup.UserDisplayMode.Data)
			{
				case DisplayMode.Pilot:
					if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.MultiLines)
						_viewSpecificGroup.MultiLineZoom.Data = 0;
					else if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.SingleLine)
						_viewSpecificGroup.SingleLineZoom.Data = 0;
					break;

				default:
					_viewSpecificGroup.ProjectCameraRange.Data = _terralensViewsGroup.ProjectCameraDefaultRange.Data;
					break;
			}
		}
		#endregion
	}
}
