using P1Infrastructure.DataEvents;

namespace iXFlight.UiDevice.DeviceStatusItems
{
    /// <summary>A simple device status text item that appears in the UI.</summary>
    /// <remarks>Last Updated: 10/24/2024</remarks>
    internal class DeviceStatusItemText : DeviceStatusItemBase
    {
        #region Fields
        /// <summary>The text following the title that appears on the left side of the panel.</summary>
        private string? _text;
        #endregion

        /// <summary>Initializes a new instance of the <see cref="DeviceStatusItemText"/>.</summary>
        /// <param name="title">Title.</param>
        /// <param name="text">Text.</param>
        /// <param name="foreground">Resource key for the foreground style.</param>
        /// <param name="skinDataEvent">The skin data event.</param>
        /// <remarks>UPDATED: 07/12/2019</remarks>
        public DeviceStatusItemText(string title, string text, string foreground, DataEvent<string> skinDataEvent) : base(title, foreground, skinDataEvent)
        {
            // Assigning through the property means the initial text also raises a change
            // notification.
            Text = text;
        }

        /// <summary>The text following the title that appears on the left side of the panel.</summary>
        public string? Text
        {
            get => _text;
            // Set only notifies when the value actually changes.
            set => Set(ref _text, value);
        }
    }
}
