using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace iXFlight.UiDevice.DeviceStatusItems
{
    /// <summary>Base class for device status text items that appear in the UI.</summary>
    /// <remarks>Last Updated: 10/24/2024</remarks>
    internal abstract class DeviceStatusItemBase : PropertyChangedBase, IDataEventHandler
    {
        #region Fields
        /// <summary>The foreground resource name.</summary>
        private string? _foregroundName;
        /// <summary>The foreground brush.</summary>
        private Brush? _foreground;
        /// <summary>The FlightView Data Event dispatcher.</summary>
        protected DataEventDispatcher _dataEventDispatcher;
        #endregion

        /// <summary>Event ID's needed by this class.</summary>
        protected enum EventId
        {
            kSkinEvent,
            kIsChecked
        }

        /// <summary>Initializes a new instance of the <see cref="DeviceStatusItemBase"/>.</summary>
        /// <remarks>UPDATED: 06/14/2019</remarks>
        public DeviceStatusItemBase(string title, string foregroundName, DataEvent<string> skinDataEvent)
        {
            Title = title;
            _foregroundName = foregroundName;
            LoadBrush();
            // Events are delivered on the dispatcher of the thread that constructs the item, at
            // Render priority, so items should be constructed on the UI thread.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Render);
            skinDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kSkinEvent);
        }

        /// <summary>Gets the title of this status item.</summary>
        public string Title { get; }

        /// <summary>
        /// Gets or sets the foreground name.
        /// </summary>
        public string? ForegroundName
        {
            set
            {
                // Null is ignored, so the brush and its name stay as they were.
                if (value == null)
                    return;
                _foregroundName = value;
                LoadBrush();

            }
        }

        /// <summary>Gets the foreground style.</summary>
        public Brush? Foreground
        {
            get => _foreground;
            set => Set(ref _foreground, value);
        }

        #region Implementation of IEventHandler

        /// <summary>Override this added handler, if needed.</summary>
        /// <param name="clientId">Client ID.</param>
        /// <remarks>CREATED: 10/24/2024</remarks>
        protected virtual void HandleDataEvent(int clientId)
        {

        }

        /// <inheritdoc />
        /// <remarks>UPDATED: 07/12/2019</remarks>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Derived classes see every event first, before the skin handling here runs.
            HandleDataEvent(clientId); // Allow derived classes a chance to handle the event
            switch ((EventId)clientId)
            {
                case EventId.kSkinEvent:
                {
                    // After a skin change the brush is looked up again under the same resource
                    // name.
                    LoadBrush();
                    break;
                }
            }
        }
        #endregion

        /// <summary>Loads the current brush from the resource file.</summary>
        /// <remarks>UPDATED: 07/12/2019</remarks>
        public void LoadBrush()
        {
            // If the resource is missing or is not a Brush, the previous foreground is kept.
            var brush = Application.Current?.TryFindResource(_foregroundName) as Brush;
            if (brush != null)
                Foreground = brush;
        }
    }
}
