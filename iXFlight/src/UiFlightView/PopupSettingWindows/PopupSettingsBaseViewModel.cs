/*
 * Caliburn.Micro screen base for popup setting windows. It exposes the title and setting items of
 * a PopupWindowBase for binding, together with a window id, and requires subclasses to implement
 * OnExit.
 */
using Caliburn.Micro;
using iXFlight.UiFlightView.PopupSettingWindows.PopupSettings;
using P1Infrastructure.DataEvents;
using P1WindowsFoundation.KeyboardManager;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// Base view model for the popup setting windows.
    /// </summary>
    abstract class PopupSettingsBaseViewModel : Screen
    {
        public string Title { get; protected set; }
        public BindableCollection<PopupSettingsItemBase> Items { get; }
        public abstract void OnExit();
        public string m_windowId { get; }

        public PopupSettingsBaseViewModel(PopupWindowBase popupWindowBase, string windowId, IPreviewKeyboardHandler keyboardHandler) : base()
        {
            // Both values are read once, at construction, so a later reassignment of
            // popupWindowBase.Title is not reflected here.
            Items = popupWindowBase.Items;
            Title = popupWindowBase.Title;
            m_windowId = windowId;
        }
    }
}
