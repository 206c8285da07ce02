/*
 * Presents a boolean data event for editing. Value reads and writes the event's Data, and the
 * DataEventSignalled override raises Value's change notification so the view re-reads it.
 */
using P1Infrastructure.DataEvents;

using P1Infrastructure.Logging;

namespace iXFlight.Commands.Screens
{
    internal class DataEventBoolViewModel : DataEventViewModel
    {
        private DataEvent<bool> _dataEvent;

        public DataEventBoolViewModel(DataEvent<bool> dataEvent) : base(dataEvent)
        {
            _dataEvent = dataEvent;
        }

        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange("Value");
        }

        public void SetToDefault()
        {
            _dataEvent.SetToDefault();
        }

        public string    SettingsName
        {
            get
            {
                return _dataEvent.Name;
            }
        }

        public bool Value
        {
            get
            {
                return _dataEvent.Data;
            }
            // If assigning Data throws, the attempt is logged as illegal and Value is re-notified
            // so the control falls back to the stored value.
            set
            {
                try
                {
                    _dataEvent.Data = value;
                }
                catch (System.Exception)
                {
                    Logger.LogInformation("Illegal value specified");
                    NotifyOfPropertyChange("Value");
                }
            }
        }
    }
}
