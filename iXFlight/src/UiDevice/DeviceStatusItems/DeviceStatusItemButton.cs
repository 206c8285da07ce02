using System.Windows.Input;
using P1Infrastructure.DataEvents;

namespace iXFlight.UiDevice.DeviceStatusItems
{
    /// <summary>A button on the device status view.</summary>
    /// <remarks>Last Updated: 06/14/2020</remarks>
    internal class DeviceStatusItemButton : DeviceStatusItemBase
    {
        #region Fields
        /// <summary>The text following the button (left of center)</summary>
        private string? _text;
        #endregion

        /// <summary>Initializes a new instance of the <see cref="DeviceStatusItemButton"/>.</summary>
        /// <param name="title">Title.</param>
        /// <param name="text">Text.</param>
        /// <param name="buttonTitle">Title of the button.</param>
        /// <param name="buttonCommand">Command executed by the button.</param>
        /// <param name="foreground">Resource key for the foreground style.</param>
        /// <param name="skinDataEvent">The skin data event.</param>
        /// <remarks>UPDATED: 06/14/2019</remarks>
        public DeviceStatusItemButton(string title, string text, string buttonTitle, ICommand buttonCommand, string foreground, DataEvent<string> skinDataEvent) : base(title, foreground, skinDataEvent)
        {
            // The text uses Set, so it raises a change notification; the button title and the
            // command are fixed at construction.
            Text = text;
            ButtonTitle = buttonTitle;
            ButtonCommand = buttonCommand;
        }

        /// <summary>The text following the button (left of center).</summary>
        /// <remarks>UPDATED: 06/14/2019</remarks>
        public string? Text
        {
            // Setting the text raises PropertyChanged so that a bound view updates.
            get => _text;
            set => Set(ref _text, value);
        }

        /// <summary>Title on the button.</summary>
        public string? ButtonTitle { get; }
        /// <summary>The command executed on press of the button.</summary>
        public ICommand? ButtonCommand { get; }
    }
}
