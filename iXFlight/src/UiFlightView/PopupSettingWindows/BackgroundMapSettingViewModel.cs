/*
 * Builds the background map popup: an opacity slider and a map chooser, both bound to events of
 * the given viewport-specific event group.
 */
using iXFlight.EventGroups;
using iXFlight.UiFlightView.PopupSettingWindows.PopupSettings;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// A view model for the Pilot view's background map popup setting window.
    /// </summary>
    class BackgroundMapSettingViewModel : PopupWindowBase
    {
        public BackgroundMapSettingViewModel(ViewportSpecificEventGroup viewportSpecificEventGroup) : base("Background Map Settings")
        {
            // Bounds 0 to 100 in steps of 1, with the upper bound passed first.
            var mapOpacity = new PopupSettingsSliderUInt("Map Opacity", 100, 0, 1, viewportSpecificEventGroup.BackgroundMapOpacity);
            // The chosen map is read and written through SelectedBackgroundMap, while
            // BackgroundMapList supplies the choices.
            var Backgroundmap = new PopupSettingsComboBox("Background Map", viewportSpecificEventGroup.SelectedBackgroundMap, viewportSpecificEventGroup.BackgroundMapList);

            Items.Add(mapOpacity);
            Items.Add(Backgroundmap);
        }
    }
}
