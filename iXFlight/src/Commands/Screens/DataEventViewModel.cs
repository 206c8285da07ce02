/*
 * Base class for data event rows. It subscribes to its event through a dispatcher built on the
 * constructing thread's current dispatcher, and turns notifications from the expected client into
 * the subclass hook DataEventSignalled. Three flags set by the screen decide visibility, which the
 * view reads through IsVisible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;


namespace iXFlight.Commands.Screens
{
	abstract class DataEventViewModel : PropertyChangedBase, IDataEventHandler
	{
		protected bool _showByFilter;
		protected bool _show;
		protected bool _showAll;

		protected abstract void DataEventSignalled();

		public DataEventViewModel(DataEventBase dataEvent)
		{
			DataEventHandler = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);
			dataEvent.Subscribe(DataEventHandler);
			DataEventName = dataEvent.Name;
			_showByFilter = true;
			_show = true;
		}

		public virtual void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			// Notifications from any other client id are logged as warnings and do not refresh the
			// row.
			if (clientId != (int)DataEvents.ClientIds.eCAP_CLIENT_ID)
			{
				Logger.LogWarning("Unexpected event received: " + dataEvent.Name);
				return;
			}
			DataEventSignalled();
		}

		public void TextBoxEnterUpdate(ActionExecutionContext context)
		{
			KeyEventArgs? e = context.EventArgs as KeyEventArgs;
			TextBox? box = context.Source as TextBox;
			if (box is null) return;

			// Pressing Enter pushes the text box's current text into its bound source, so the
			// bound property's setter runs at that moment.
			if (e.Key == Key.Enter)
			{
				DependencyProperty prop = TextBox.TextProperty;
				BindingExpression? binding = BindingOperations.GetBindingExpression(box, prop);
				binding?.UpdateSource();
			}

		}

		public string DataEventName
		{
			get;
			private set;
		}

		public System.Windows.Visibility IsVisible
		{
			get
			{

				// A row is visible only if it passes the filter and is either marked shown or all
				// rows are being shown. Show false with ShowAll true and a matching filter still
				// gives Visible.
				if (_show || _showAll)
				{
					if (_showByFilter)
					{
						return System.Windows.Visibility.Visible;
					}
				}

				return System.Windows.Visibility.Collapsed;
			}
		}

		public bool ShowAll
		{
			get
			{
				return _showAll;
			}
			set
			{
				_showAll = value;
				NotifyOfPropertyChange("IsVisible");
			}
		}

		public bool Show
		{
			get
			{
				return _show;
			}
			set
			{
				_show = value;
				NotifyOfPropertyChange("IsVisible");
				NotifyOfPropertyChange("Show");
			}
		}

		public bool ShowByFilter
		{
			get
			{
				return _showByFilter;
			}
			set
			{
				_showByFilter = value;
				NotifyOfPropertyChange("IsVisible");
				NotifyOfPropertyChange("Show");
			}
		}

		protected DataEventDispatcher DataEventHandler
		{
			get;
		}
	}
}
