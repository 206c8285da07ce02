/*
 * Base for checklist items that show a device's status. Each instance builds its own dispatcher,
 * named by its title, and ties a data event dispatcher to itself and that dispatcher.
 * HandleDataEvent drops events once the item is terminated and logs any exception from the
 * DataEventHandler override. Terminate runs once: it sets the flag, calls OnTerminate, then
 * requests dispatcher shutdown.
 */
using System;
using System.Threading;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using iXFlight.UiPreFlight.ChecklistItems;
using System.Windows.Threading;

namespace iXFlight.UiDevice
{
	abstract class DeviceStatusViewModel : 
		CheckListItemBase, IDataEventHandler
    {
        protected readonly DataEventDispatcher _dataEventDispatcher;
        private readonly Dispatcher _dispatcher;
        protected static string GoodColor = "DeviceStatusGoodTextBrush";
        protected static string NormalColor = "DeviceStatusRegularTextBrush";
        protected static string WarningColor = "DeviceStatusWarningTextBrush";
        protected static string BadColor = "DeviceStatusBadTextBrush";
        protected static string DisabledColor = "DeviceStatusDisabledTextBrush";
        /// <summary>
        /// Set once by Terminate; after that, HandleDataEvent ignores every event and later
        /// Terminate calls return at once.
        /// </summary>
        private bool _isTerminated;

        #region Construction

        public DeviceStatusViewModel(string title) : base(title)
		{
            Title = title;
            _dispatcher = ThreadFactory.CreateThread(Title, ThreadPriority.Normal, true);
            _dataEventDispatcher = new DataEventDispatcher(this, _dispatcher, DispatcherPriority.Normal);
        }

		#endregion

		#region Properties

		protected struct TextWithColor
        {
            #region Properties

            public string Text { get; set; }
            public string Color { get; set; }

            #endregion
        }

        #endregion

        #region Public methods

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (_isTerminated)
                return;

            // Exceptions from a subclass handler are logged with the title and swallowed, so they
            // do not reach the caller.
            try
            {
                DataEventHandler(clientId, dataEvent);
            }
            catch (Exception exception)
            {
                Logger.LogError(
                    $"DeviceStatusViewModel-" +
                    $"{Title} error in HandleDataEvent - " +
                    $"{exception.Message}");
            }
        }

		#endregion

		#region Protected methods

		/// <summary>
		/// Default for subclasses that do not override it: only logs a warning naming the title.
		/// </summary>
		protected virtual void DataEventHandler(int clientId, DataEventBase dataEvent)
		{
			Logger.LogWarning("DeviceStatusViewModel.DataEventHandler not implemented for " + Title);
		}
		#endregion

		#region Overrridden methods

		public override void Terminate()
		{
			if (_isTerminated)
				return;

			_isTerminated = true;

			// Subclass cleanup runs before shutdown is requested; BeginInvokeShutdown returns
			// without waiting for the shutdown to finish.
			OnTerminate();

			_dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
		}

		protected virtual void OnTerminate()
		{
		}

		#endregion
	}
}
