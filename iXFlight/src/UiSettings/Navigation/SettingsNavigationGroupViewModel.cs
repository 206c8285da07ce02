/*
 * View model for one group entry in the settings navigation, titled with the given group name and
 * tracking whether the group counts as visible.
 */
using System.Windows;
using Caliburn.Micro;

namespace iXFlight.UiSettings.Navigation;

class SettingsNavigationGroupViewModel : Settings2Item
{
    private bool _isGroupVisible;
    public double TextOpacity { get; set; } = 1;

    public SettingsNavigationGroupViewModel(string groupName)
    {
        Title = groupName;
    }

    public bool IsGroupVisible
    {
        get
        {
            return _isGroupVisible;
        }
        // Also raises a change for TextOpacity, so bindings re-read the opacity whenever
        // visibility is toggled.
        set
        {
            _isGroupVisible = value;
            NotifyOfPropertyChange("TextOpacity");
            NotifyOfPropertyChange("IsGroupVisible");
        }
    }
}
