/*
 * Provides a closable view model base that holds a bindable list of button items and passes
 * "Close" to ClosableViewModel.
 */
using Caliburn.Micro;
using P1WindowsFoundation.Window;

namespace iXFlight.UiSettings
{
    internal class SettingsViewBase : ClosableViewModel
    {
        public BindableCollection<PropertyChangedBase> ButtonItems { get; set; } = new BindableCollection<PropertyChangedBase>();

        public SettingsViewBase() : base("Close")
        {

        }
    }
}
