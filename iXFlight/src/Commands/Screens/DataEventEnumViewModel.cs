/*
 * Presents a data event whose single generic type argument is an enum as a list of names to choose
 * from. The constructor reads the enum's values once by reflection. Value hands the view their
 * names, and SelectedValue maps a chosen name back to its enum value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.Commands.Screens
{
    internal class DataEventEnumViewModel : DataEventViewModel
    {
        public DataEventEnumViewModel(DataEventBase dataEvent) : base(dataEvent)
        {
            _dataEvent = dataEvent;
            Type t = dataEvent.GetType();
            // Events that are not generic over exactly one type argument get no values, and
            // nothing is logged for them; _enumValues stays null and the list stays empty.
            if (t.GenericTypeArguments.Length == 1)
            {
                Type enumType = t.GenericTypeArguments[0];
                if (enumType.IsEnum)
                {
                    _enumValues = Enum.GetValues(enumType);
                    Type underlyingType = Enum.GetUnderlyingType(enumType);
                    foreach (var enumValue in _enumValues)
                    {
                        _list.Add(enumValue.ToString());
                    }
                }
                else
                {
                    Logger.LogInformation("Unsupported DataEvent: {0}", dataEvent.GetType().Name);
                }
            }
        }

        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange("SelectedValue");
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

        public List<string>    Value
        {
            get
            {
                return _list;
            }
        }

        public string    SelectedValue
        {
            get
            {
                return _dataEvent.ToString();
            }
            // Names are compared with each enum value's ToString. The match is written through the
            // Data property found by reflection, because the event is held only as DataEventBase.
            // A name that matches nothing, or an event without enum values, leaves Data untouched.
            set
            {
                if (_enumValues != null)
                {
                    foreach (var enumValue in _enumValues)
                    {
                        if (value == enumValue.ToString())
                        {
                            PropertyInfo propertyInfo = _dataEvent.GetType().GetProperty("Data");
                            propertyInfo.SetValue(_dataEvent, enumValue, null);
                            if (enumValue != propertyInfo.GetValue(_dataEvent))
                            {
                                NotifyOfPropertyChange("SelectedValue");
                            }
                        }
                    }
                }
            }
        }

        #region DataModel
        private DataEventBase _dataEvent;
        private Array _enumValues;
        private List<string> _list = new List<string>();

        #endregion
    }
}
