/*
 * Presents an IListDataObject as a drop-down: SettingsList supplies the choices as strings, and
 * SettingsValue reads and writes the current choice through the data object's string form. Writes
 * notify the view and raise DropDownChanged with the chosen string, and changes signalled by the
 * data object refresh SettingsValue.
 */
using System;
using System.Collections.Generic;
using P1Infrastructure.DataObjects;
using iXFlight.UiSettings.DataObjectSettings;

namespace iXFlight.UiSettings
{
    //
    // SettingsMainDropDownViewModel: Class
    //
    // dTag: KBC-GUI-FR-SETTINGS-002
    //
    // This class is used for a drop down setting in the simple setup tab
    //
    internal class SettingsMainDropDownViewModel : SettingsDataObjectBase<SettingsMainDropDownView>
    {
        private IListDataObject _dataObject;

        public SettingsMainDropDownViewModel(IListDataObject dataObject) : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;

            // SettingsName reads _dataObject, so this must come after the field is assigned.
            Title = SettingsName;
        }

        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange(() => SettingsValue);
        }

        public event EventHandler<string> DropDownChanged;

        public string SettingsName
        {
            get
            {
                return _dataObject.Name;
            }
        }

        public List<string> SettingsList
        {
            get
            {
                return _dataObject.ValueAsStringList;
            }
        }

        public string SettingsValue
        {
            get
            {
                return _dataObject.ValueAsString;
            }
            set
            {
                _dataObject.ValueAsString = value;
                NotifyOfPropertyChange(() => SettingsValue);
                // Raised after each write, even when the same value is chosen again.
                DropDownChanged?.Invoke(this, value);
            }
        }
    }
}
