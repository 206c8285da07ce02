/*
 * View model for one section of the settings navigation, holding its child groups and an expanded
 * state that drives their visibility. The view toggles expansion through IsExpanded. Holding Shift
 * while doing so raises ShiftExpand so a listener can apply the same state elsewhere. DoExpand
 * sets the state from code without raising that event.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using P1Infrastructure.Logging;

namespace iXFlight.UiSettings.Navigation;

class SettingsNavigationSectionViewModel : Settings2Item
{
    private bool _isSectionVisible;
    public event EventHandler<bool> ShiftExpand;
    public double TextOpacity { get; set; } = 1;
    private bool _isExpanded = true;

    public SettingsNavigationSectionViewModel(string sectionName)
    {
        Title = sectionName;
        GroupList = new BindableCollection<SettingsNavigationGroupViewModel>();
    }

    /// <summary>
    /// Changes expansion without the Shift check, so a ShiftExpand handler can call it on other
    /// sections without raising the event again.
    /// </summary>
    public void DoExpand(bool value)
    {
        _isExpanded = value;
        NotifyOfPropertyChange("IsExpanded");
        NotifyOfPropertyChange("IsChildrenVisible");
    }
    
    public bool IsExpanded
    {
        get
        {
            return _isExpanded;
        }
        // Shift is read from the live keyboard state when the setter runs, so it is only
        // meaningful when the user is clicking. The new value is passed to ShiftExpand listeners.
        set
        {
            _isExpanded = value;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                Logger.LogInformation("ShiftClick");
                ShiftExpand?.Invoke(this, value);
            }
            NotifyOfPropertyChange("IsExpanded");
            NotifyOfPropertyChange("IsChildrenVisible");
        }
    }

    /// <summary>
    /// Derived from _isExpanded, so both setters raise its change notification themselves.
    /// </summary>
    public Visibility IsChildrenVisible
    {
        get
        {
            if(_isExpanded)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }
    }

    public bool IsSectionVisible
    {
        get
        {
            return _isSectionVisible;
        }
        set
        {
            _isSectionVisible = value;
            NotifyOfPropertyChange("TextOpacity");
            NotifyOfPropertyChange("IsSectionVisible");
        }
    }

    public IObservableCollection<SettingsNavigationGroupViewModel> GroupList { get; set; }
}
