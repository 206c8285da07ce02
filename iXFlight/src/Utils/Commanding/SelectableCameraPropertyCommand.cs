/*
 * A relay command tied to one selectable camera property that re-queries can-execute when any
 * listed trigger property of that object changes. The handler is registered when Property is
 * assigned, so triggers have no effect before a property is set.
 */
namespace iXFlight.Utils.Commanding
{
    using System;
    using System.Linq;
    using CaptureEngine.Contract;
    using EngineUtils;
    using P1WindowsFoundation.Utils;

    internal class SelectableCameraPropertyCommand<T> : RelayCommand, ISelectableCameraPropertyCommand<T>
    {
        private ISelectableCameraProperty<T> _property;
        private readonly string[] _canExecuteTriggers;

        public SelectableCameraPropertyCommand(Action<ISelectableCameraProperty<T>> execute, Predicate<ISelectableCameraProperty<T>> canExecute, params string[] canExecuteTriggers)
            : base(o => execute(o as ISelectableCameraProperty<T>), o => canExecute(o as ISelectableCameraProperty<T>))
        {
            this._canExecuteTriggers = canExecuteTriggers;
        }

        public ISelectableCameraProperty<T> Property
        {
            get
            {
                return this._property;
            }

            set
            {
                // Assigning the same instance again returns early and registers no second handler.
                if (this._property == value)
                {
                    return;
                }

                this._property = value;
                this.RegisterTriggers();
            }
        }

        private void RegisterTriggers()
        {
            // When no trigger names are passed, params yields an empty array rather than null, so
            // a handler is still registered but never fires.
            if (this._property == null || this._canExecuteTriggers == null)
            {
                return;
            }

            WeakEventHandler.PropertyChanged<ISelectableCameraProperty<T>, SelectableCameraPropertyCommand<T>>(this._property, this, (_, b, args) =>
            {
                // The lambda reads the triggers through the command passed in as b rather than
                // through this.
                if (b._canExecuteTriggers.Any(s => s == args.PropertyName))
                {
                    RelayCommand.RaiseCanExecuteChanged();
                }
            });
        }
    }
}
