/*
 * Builds the image footprint popup: a combo box choosing the visible camera and four checkboxes
 * for footprint display options. Every control reads and writes an event of the given
 * viewport-specific group. The camera combo box additionally receives the active camera system
 * event.
 */
using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;
using iXFlight.UiFlightView.PopupSettingWindows.PopupSettings;
using VelvaTo.CameraSystem;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// A view model for the Pilot view's image footprint popup setting window.
    /// </summary>
    class OrthoSettingsViewModel : PopupWindowBase
    {
        public OrthoSettingsViewModel(ViewportSpecificEventGroup viewportSpecificEventGroup, DataEvent<CameraSystemConfiguration> activeCameraSystem) : base("Image Footprint Settings")
        {
            // Unlike the checkboxes, this control is given the active camera system event
            // alongside the selection stored in the viewport group.
            var camera = new PopupSettingsComboBoxOrientation("Visible Camera", viewportSpecificEventGroup.SelectedCamera, activeCameraSystem);
            Items.Add(camera);

            var showImageCenters = new PopupSettingsCheckbox("Show Image Center Points", viewportSpecificEventGroup.ShowImageCenters);
            Items.Add(showImageCenters);

            // The Area Of Interest checkbox is bound to the group's ShowROI event.
            var showAreaOfInterest = new PopupSettingsCheckbox("Show Area Of Interest", viewportSpecificEventGroup.ShowROI);
            Items.Add(showAreaOfInterest);

            var ShowOnlyImagesOutlineOnMap = new PopupSettingsCheckbox("Show Only Image Outline", viewportSpecificEventGroup.ShowOnlyImagesOutlineOnMap);
            Items.Add(ShowOnlyImagesOutlineOnMap);

            var showAllOfTheColorType = new PopupSettingsCheckbox("Show All Of The Same Color Type", viewportSpecificEventGroup.ShowAllCamerasOfSameColorTypeOnMap);
            Items.Add(showAllOfTheColorType);
        }
    }
}
