using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;

namespace iXFlight.UiDevice.DeviceStatusItems
{
    /// <summary>An checkbox on the device status view.</summary>
    /// <remarks>Last Updated: 01/18/2021</remarks>
    internal class DeviceStatusItemCheckbox : DeviceStatusItemBase
    {
        #region Fields
        /// <summary>The data event that corresponds to whether this is checked or not.</summary>
        private readonly DataEvent<Available<bool>> _isCheckedEvent;
        /// <summary>Flag indicating whether this checkbox requires a user response whether or not he or she is sure.</summary>
        private readonly bool _askForSureness;
        /// <summary>Flag indicating whether this checkbox only mirrors its event and ignores user changes.</summary>
        private readonly bool _readOnly;
        #endregion

        /// <summary>Initializes a new instance of the <see cref="DeviceStatusItemCheckbox"/>.</summary>
        /// <param name="title">The title for this item.</param>
        /// <param name="foreground">Resource key for the foreground style.</param>
        /// <param name="isChecked">The data event that corresponds to whether this is checked or not.</param>
        /// <param name="skinDataEvent">The skin data event.</param>
        /// <param name="askForSureness">Flag indicating whether this checkbox requires a user response on changes, whether or not he or she is sure.</param>
        /// <param name="readOnly">Flag indicating whether this checkbox only mirrors its event.</param>
        /// <remarks>UPDATED: 07/12/2019</remarks>
        public DeviceStatusItemCheckbox(string title, string foreground, DataEvent<Available<bool>> isChecked, DataEvent<string> skinDataEvent, bool askForSureness = false, bool readOnly = false) : base(title, foreground, skinDataEvent)
        {
            _isCheckedEvent = isChecked;
            _askForSureness = askForSureness;
            _readOnly = readOnly;
            // The shared event drives both IsChecked and IsEnabled through the kIsChecked client
            // ID.
            _isCheckedEvent.Subscribe(_dataEventDispatcher, (int)EventId.kIsChecked);
        }

        #region Overrides of DeviceStatusItemBase

        /// <inheritdoc />
        protected override void HandleDataEvent(int clientId)
        {
            switch ((EventId)clientId)
            {
                case EventId.kIsChecked:
                {
                    // Both properties read from the same event data, so any change to it can
                    // affect either one.
                    NotifyOfPropertyChange(() => IsChecked); // Update the checkbox
                    NotifyOfPropertyChange(() => IsEnabled); // Update whether or not this is enabled
                    break;
                }
            }
        }
        #endregion

        /// <summary>Gets or sets a value indicating whether this item is checked.</summary>
        public bool IsChecked
        {
            get => _isCheckedEvent.Data.Data;
            set
            {
                if (_readOnly)
                {
                    // A read-only row puts the view back to the event's value.
                    NotifyOfPropertyChange(() => IsChecked);
                }
                else if (_askForSureness)
                {
                    // The change is applied only if the user answers yes; a no leaves the value
                    // unchanged.
                    PopupMessage.ShowYesNo("Wait!",$"Are you sure you want to change the {Title} ?",
                        () =>
                        {
                            // The enabled flag is kept as it is and only the checked value is
                            // replaced.
                            _isCheckedEvent.Data = new Available<bool>(IsEnabled, value);
                        },() =>  {  });
                }
                else
                {
                    _isCheckedEvent.Data = new Available<bool>(IsEnabled, value);
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether this item is enabled.</summary>
        public bool IsEnabled
        {
            get => _isCheckedEvent.Data.IsEnabled;
            // Every setter replaces the whole Available value, which keeps the enabled and checked
            // flags together in one event update.
            set => _isCheckedEvent.Data = new Available<bool>(value, IsChecked);
        }
    }
}
