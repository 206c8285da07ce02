/*
 * Wraps shared DataEvent values as bindable items for a settings popup: a button, a checkbox and
 * several combo boxes. Every item except the button subscribes to its DataEvents through a
 * DataEventDispatcher and keeps the returned keys so Destruct can unsubscribe. An incoming event
 * enters the public HandleDataEvent, which passes only the client id to a per-item override; that
 * override raises property-change notifications so bound controls read the value again. Setters
 * write straight back into the DataEvent, converting the UI string to the stored type where
 * needed.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using SolviZa;
using iXFlight.Utils;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;

namespace iXFlight.UiFlightView.PopupSettingWindows.PopupSettings
{
	/// <summary>
	/// Base for all popup items: Notify raises change notifications for the bound properties, and
	/// Destruct releases whatever the item subscribed to.
	/// </summary>
	internal abstract class PopupSettingsItemBase : PropertyChangedBase, P1Infrastructure.DataEvents.IDataEventHandler
	{
		public abstract void Notify();

		public abstract void Destruct();

		protected virtual void HandleDataEvent(int clientId)
		{ }

		/// <summary>
		/// Interface entry point; the event object is dropped, so a subclass can tell its sources
		/// apart only by the client id it chose when subscribing.
		/// </summary>
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			HandleDataEvent(clientId);
		}
	}

	/// <summary>
	/// Holds no subscription, so Destruct and Notify have nothing to do.
	/// </summary>
	internal class PopupSettingsButton : PopupSettingsItemBase
	{
		private readonly TriggerEvent _dataEvent;

		public PopupSettingsButton(string question, string title, TriggerEvent dataEvent)
		{
			Question = question;
			Title = title;
			_dataEvent = dataEvent;
		}

		public string Question { get; }
		public string Title { get; }

		public override void Destruct()
		{
		}

		public override void Notify()
		{
		}

		/// <summary>
		/// Each click signals the trigger once; nothing is read back.
		/// </summary>
		public void OnClicked()
		{
			_dataEvent.Signal();
		}
	}

	internal class PopupSettingsCheckbox : PopupSettingsItemBase
	{
		private DataEvent<bool> _dataEvent;
		private DataEventDispatcher _dataEventDispatcher;
		private int _dataEventKey;

		public PopupSettingsCheckbox(string question, DataEvent<bool> dataEvent)
		{
			Question = question;
			_dataEvent = dataEvent;
			// The dispatcher handed over is the one of the thread running this constructor.
			_dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher);
			// The key is kept for Destruct; client id 0 is the value HandleDataEvent switches on.
			_dataEventKey = (int) _dataEvent.Subscribe(_dataEventDispatcher, 0);
		}

		public string Question { get; }

		protected override void HandleDataEvent(int clientId)
		{
			switch (clientId)
			{
				case 0:
					Notify();
					break;
			}
		}

		public override void Destruct()
		{
			_dataEvent.Unsubscribe(_dataEventKey);
		}

		public override void Notify()
		{
			// The name is a plain string and must match the IsChecked property, or bound controls
			// stop updating.
			NotifyOfPropertyChange("IsChecked");
		}

		public bool IsChecked
		{
			// No local copy: reads and writes go straight to the shared DataEvent.
			get => _dataEvent.Data;
			set => _dataEvent.Data = value;
		}
	}






	/// <summary>
	/// Takes its options from one DataEvent and its selection from another.
	/// </summary>
	internal class PopupSettingsComboBox : PopupSettingsItemBase
	{
		private DataEvent<string> _valueDataEvent;
		private int _valueDataEventKey;

		private DataEvent<List<string>> _listDataEvent;
		private int _listDataEventKey;

		public PopupSettingsComboBox(string title, DataEvent<string> valueDataEvent, DataEvent<List<string>> listDataEvent)
		{
			ComboBoxTitle = title;
			_valueDataEvent = valueDataEvent;
			_listDataEvent = listDataEvent;

			var dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher);
			// Both subscriptions share one dispatcher and are told apart by ClientId values 0 and
			// 1.
			_valueDataEventKey = (int)_valueDataEvent.Subscribe(dataEventDispatcher, (int)ClientId.kIndexEvent);
			_listDataEventKey = (int)_listDataEvent.Subscribe(dataEventDispatcher, (int)ClientId.kListEvent);
		}

		private enum ClientId
		{
			kIndexEvent,
			kListEvent,
		}


		public override void Destruct()
		{
			_valueDataEvent.Unsubscribe(_valueDataEventKey);
			_listDataEvent.Unsubscribe(_listDataEventKey);
		}

		public override void Notify()
		{
			NotifyOfPropertyChange(() => ItemsSource);
			NotifyOfPropertyChange(() => SelectedValue);
		}

		protected override void HandleDataEvent(int clientId)
		{
			// Any event, from the value or from the list, refreshes both properties.
			Notify();
		}

		public string ComboBoxTitle { get; }

	
		/// <summary>
		/// Returns the DataEvent's list instance itself, not a copy.
		/// </summary>
		public List<string> ItemsSource => _listDataEvent.Data;

		public string SelectedValue
		{
			get => _valueDataEvent.Data;
			set => _valueDataEvent.Data = value;
		}
	}

	/// <summary>
	/// The options are fixed at construction from the allowed values in the DataEvent's validator.
	/// </summary>
	internal class PopupSettingsComboBoxUint : PopupSettingsItemBase
	{
		private DataEventDispatcher _dataEventDispatcher;
		private DataEvent<uint> _valueDataEvent;
		private int _valueDataEventKey;

		public PopupSettingsComboBoxUint(string title, DataEvent<uint> valueDataEvent)
		{
			ComboBoxTitle = title;
			_valueDataEvent = valueDataEvent;
			// Requires the validator to be a DataEventValidatorList<uint>; any other validator
			// makes the cast yield null and the constructor throw NullReferenceException.
			var list = new List<string>();
			(_valueDataEvent.Validator as DataEventValidatorList<uint>).List.ForEach((item) =>
			{
				list.Add(item.ToString());
			});
			ItemsSource = list;

			_dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher);
			_valueDataEventKey = (int)_valueDataEvent.Subscribe(_dataEventDispatcher, (int)ClientId.kIndexEvent);
		}

		protected override void HandleDataEvent(int clientId)
		{
			switch ((ClientId)clientId)
			{
				case ClientId.kIndexEvent:
					Notify();
					break;
			}
		}

		public override void Destruct()
		{
			_valueDataEvent.Unsubscribe(_valueDataEventKey);
		}

		public override void Notify()
		{
			NotifyOfPropertyChange("SelectedValue");
		}

		public string ComboBoxTitle { get; }

		public List<string> ItemsSource { get; }

		public string SelectedValue
		{
			// Formatted with the same default ToString as the options, so a value of 25 gives
			// "25", which matches its list entry.
			get => $"{_valueDataEvent.Data}";
			// uint.Parse throws on text that is not a non-negative integer.
			set => _valueDataEvent.Data = uint.Parse(value);
		}

		private enum ClientId
		{
			kIndexEvent,
			kListEvent,
		}
	}

	/// <summary>
	/// Stores a fraction in the DataEvent and shows it as whole percents.
	/// </summary>
	internal class PopupSettingsComboBoxPercents : PopupSettingsItemBase
	{
		private DataEventDispatcher _dataEventDispatcher;
		private DataEvent<double> _valueDataEvent;
		private int _valueDataEventKey;

		public PopupSettingsComboBoxPercents(string title, DataEvent<double> valueDataEvent, int min, int max)
		{
			ComboBoxTitle = title;
			_valueDataEvent = valueDataEvent;
			var range = new List<string>();
			// With min 0 and max 100 this gives "0%" to "100%", 101 entries; if min is greater
			// than max, the list stays empty.
			for (int i = min; i <= max; i++)
			{
				range.Add($"{i}%");
			}

			ItemsSource = range;
			_dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher);
			_valueDataEventKey = (int)_valueDataEvent.Subscribe(_dataEventDispatcher, 0);
		}

	

		protected override void HandleDataEvent(int clientId)
		{
			switch (clientId)
			{
				case 0:
					Notify();
					break;
			}
		}

	
		public override void Destruct()
		{
			_valueDataEvent.Unsubscribe(_valueDataEventKey);
		}

		public override void Notify()
		{
			NotifyOfPropertyChange(() => SelectedValue);
		}

		public string ComboBoxTitle { get; }

		public List<string> ItemsSource { get; }

		public string SelectedValue
		{
			// Example: Data 0.25 is shown as "25%".
			get => $"{_valueDataEvent.Data * 100.0}%";
			set
			{
				// Strips the percent sign, then scales: "40%" parses to 40 and is stored as 0.4.
				var sd = double.Parse(value.Replace("%", ""));
				_valueDataEvent.Data = (sd / 100);
			}
		}
		
	}

	/// <summary>
	/// Shows camera names but stores the selected camera's id.
	/// </summary>
	internal class PopupSettingsComboBoxOrientation : PopupSettingsItemBase
	{
		private DataEvent<int> _valueDataEvent;
		private int _valueDataEventKey;
		private int _listDataEventKey;
		private readonly DataEvent<CameraSystemConfiguration> _activeCameraSystem;
		/// <summary>
		/// These maps are rebuilt together in UpdateList; the setter uses name to id, and the
		/// getter uses id to name.
		/// </summary>
		private Dictionary<string, int> _name2IdList = new Dictionary<string, int>();
		private Dictionary<int, string> _id2NameList = new Dictionary<int, string>();

		public PopupSettingsComboBoxOrientation(string title, DataEvent<int> valueDataEvent, DataEvent<CameraSystemConfiguration> activeCameraSystem)
		{
			ComboBoxTitle = title;
			_valueDataEvent = valueDataEvent;
			ItemsSource = new List<string>();
			_activeCameraSystem = activeCameraSystem;
			var dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher);
			_valueDataEventKey = (int)_valueDataEvent.Subscribe(dataEventDispatcher, (int)ClientId.kIndexEvent);
			_listDataEventKey = (int)_activeCameraSystem.Subscribe(dataEventDispatcher, (int)ClientId.kListEvent);
			// Fills the list and maps before any binding reads SelectedValue.
			UpdateList();
		}

		private void UpdateList()
		{
			// The list is cleared and refilled in place, so ItemsSource stays the same instance.
			ItemsSource.Clear();
			_name2IdList.Clear();
			_id2NameList.Clear();
			var config = _activeCameraSystem.Data;
			// A null configuration leaves everything empty: the getter then returns "" and the
			// setter ignores every value.
			if (config != null)
				foreach (CameraConfiguration cameraConfiguration in config.Cameras)
				{
					// A null name is keyed as "" here but kept as null in the id map; two cameras
					// with the same name or the same id make Dictionary.Add throw
					// ArgumentException.
					_name2IdList.Add(cameraConfiguration.Name ?? "", cameraConfiguration.Id);
					_id2NameList.Add(cameraConfiguration.Id, cameraConfiguration.Name);
					ItemsSource.Add(cameraConfiguration.Name ?? "");
				}
				
		}

		private enum ClientId
		{
			kIndexEvent,
			kListEvent,
		}


		public override void Destruct()
		{
			_valueDataEvent.Unsubscribe(_valueDataEventKey);
			_activeCameraSystem.Unsubscribe(_listDataEventKey);
		}

		/// <summary>
		/// A list event rebuilds the list and maps first, and then both kinds of event notify, so
		/// the shown name follows a changed camera set.
		/// </summary>
		protected override void HandleDataEvent(int clientId)
		{
			switch ((ClientId)clientId)
			{
				case ClientId.kListEvent:
					UpdateList();
					break;
			}
			Notify();
		}

		public override void Notify()
		{
			NotifyOfPropertyChange(() => SelectedValue);
		}

		public string ComboBoxTitle { get; }

		public List<string> ItemsSource { get; }

		public string SelectedValue
		{
			get {
				var item = _valueDataEvent.Data;
				// An id that belongs to no listed camera shows as "".
				if (_id2NameList.ContainsKey(item))
				{
					return _id2NameList[item];
				}

				return "";
			}
			set {
				// Names not in the map are ignored, and the stored id stays as it was.
				if (_name2IdList.ContainsKey(value))
				{
					_valueDataEvent.Data = _name2IdList[value];
				}
			}
		}
	}
}
