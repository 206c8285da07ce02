/*
 * Declares a conductor view model for the main view; it adds no members of its own.
 */
using P1WindowsFoundation.Window;

namespace iXFlight.UiMainWindow;

internal class UiMainViewModel : ConductorEx<Caliburn.Micro.PropertyChangedBase>
{
    public UiMainViewModel()
    {
    }
}
