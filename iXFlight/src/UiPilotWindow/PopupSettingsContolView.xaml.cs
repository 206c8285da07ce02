/*
 * Code-behind for the popup settings control, plus a view model that forwards the base class's
 * OnExit call to subscribers through the OnExiting event.
 */
using System.Windows.Controls;
using iXFlight.UiFlightView.PopupSettingWindows;
using P1WindowsFoundation.KeyboardManager;

namespace iXFlight.UiPilotWindow;

/// <summary>
/// Interaction logic for PopupSettingsContolView.xaml
/// </summary>
public partial class PopupSettingsContolView : UserControl
{
    public PopupSettingsContolView()
    {
        InitializeComponent();
    }
}

internal class PopupSettingsContolViewModel : PopupSettingsBaseViewModel
{
    public delegate void Exit();

    /// <summary>
    /// Starts with an empty handler, so Invoke never meets a null delegate even when nothing has
    /// subscribed.
    /// </summary>
    public event Exit OnExiting = () => { };

    public PopupSettingsContolViewModel(PopupWindowBase popupWindowBase, string windowId, IPreviewKeyboardHandler keyboardHandler) : base(popupWindowBase, windowId,keyboardHandler)
    {
    }
    
    public override void OnExit()
    {
        OnExiting.Invoke();
    }
}
