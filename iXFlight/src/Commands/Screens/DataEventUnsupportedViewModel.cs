/*
 * Row for a data event whose type has no editor. It shows "Unsupported" as its value, starts with
 * Show false and ignores notifications, but it can still reset the event to its default.
 */
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.Commands.Screens
{
	class DataEventUnsupportedViewModel : DataEventViewModel
	{
		DataEventBase _dataEvent;

		public DataEventUnsupportedViewModel(DataEventBase dataEvent) : base(dataEvent)
		{
			_dataEvent = dataEvent;
			Show = false;
		}

		protected override void DataEventSignalled()
		{
		}

		public void SetToDefault()
		{
			_dataEvent.SetToDefault();
		}

		public string SettingsName
		{
			get
			{
				return _dataEvent.Name;
			}
		}

		public string ValueAsText
		{
			get
			{
				return "Unsupported";
			}
		}
	}
}
