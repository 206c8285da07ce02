/*
 * A relay command whose can-execute state can be re-queried whenever chosen properties change on a
 * source object.
 */
namespace iXFlight.Utils.Commanding
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using EngineUtils;
    using P1WindowsFoundation.Utils;

    public class AvailabilityTrackingCommand : RelayCommand, IAvailabilityTrackingCommand
    {
        public AvailabilityTrackingCommand(Action<object> execute, Predicate<object> canExecute = null)
            : base(execute, canExecute)
        {
        }

        [SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "Not Required")]
        public IAvailabilityTrackingCommand RequeryOnPropertyChanged(INotifyPropertyChanged source, params string[] properties)
        {
            WeakEventHandler.PropertyChanged<INotifyPropertyChanged, AvailabilityTrackingCommand>(source, this, (_, __, args) =>
            {
                // Names match exactly and case-sensitively; an empty list never matches, and a
                // null or empty PropertyName matches only if it is listed.
                if (properties.Any(s => s == args.PropertyName))
                {
                    RelayCommand.RaiseCanExecuteChanged();
                }
            });

            // Returning the command allows chained calls; each call adds another subscription.
            return this;
        }
    }
}
