using System.ComponentModel;
using System.Windows.Input;

namespace iXFlight.Utils.Commanding
{
    /// <summary>
    /// Represents a <see cref="ICommand"/> that can track its availability.
    /// </summary>
    public interface IAvailabilityTrackingCommand : ICommand
    {
        /// <summary>
        /// Returns the command itself so several sources can be chained in one expression.
        /// </summary>
        IAvailabilityTrackingCommand RequeryOnPropertyChanged(
            INotifyPropertyChanged source,
            params string[] properties);
    }
}
