using System.ComponentModel;
using P1Infrastructure.DataEvents;

namespace iXFlight.UiDevice.DeviceStatusItems
{
    /// <summary>A device status item that contains a content (like a display property).</summary>
    /// <remarks>Last Updated: 10/24/2024</remarks>
    internal sealed class DeviceStatusItemWithContent : DeviceStatusItemBase
    {
        /// <summary>Initializes a new instance of the <see cref="DeviceStatusItemWithContent"/>.</summary>
        /// <param name="title">Title.</param>
        /// <param name="content">Content</param>
        /// <param name="foregroundName">Resource key for the foreground style.</param>
        /// <param name="skinDataEvent">The skin data event.</param>
        /// <remarks>UPDATED: 10/24/2024</remarks>
        public DeviceStatusItemWithContent(string title, INotifyPropertyChanged? content, string foregroundName, DataEvent<string> skinDataEvent) : base(title, foregroundName, skinDataEvent)
        {
            // The content is fixed at construction, and its own property changes, such as the
            // legend text, are what drive later updates.
            Content = content;
            // This notification is raised once so a view that is already bound picks up the
            // content.
            NotifyOfPropertyChange(() => Content);
        }

        /// <summary>The content (like a display property) of this item.</summary>
        public INotifyPropertyChanged? Content { get; }
    }
}
