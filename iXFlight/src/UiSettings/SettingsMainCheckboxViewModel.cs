/*
 * Presents an IBoolDataObject as a checkbox: IsChecked and IsEnabled read straight through to the
 * data object, writes go through SetValue, and DataEventSignalled pushes changes signalled by the
 * data object to the view. When askForSureness is set, a write first asks a yes/no question, and
 * the value is stored only if the user confirms.
 */
using System;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
using P1WindowsFoundation;
using iXFlight.UiSettings.DataObjectSettings;

namespace iXFlight.UiSettings
{
    //
    // SettingsMainCheckboxViewModel: Class
    //
    // dTag: KBC-GUI-FR-SETTINGS-002
    //
    // This  class is used in the simple setup tab preseneting a setting as a checkbox
    //
    internal class SettingsMainCheckboxViewModel : SettingsDataObjectBase<SettingsMainCheckboxView>
    {
        private IBoolDataObject _dataObject;
        private bool _askForSureness;

        public SettingsMainCheckboxViewModel(IBoolDataObject dataObject, bool askForSureness = false) : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;
            _askForSureness = askForSureness;

            Title = _dataObject.Name;
        }

        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange(() => IsChecked);
            NotifyOfPropertyChange(() => IsEnabled);
        }

        public event EventHandler<bool> CheckboxChanged;

        public bool IsChecked
        {
            get
            {
                return _dataObject.Value;
            }
            set
            {
                if (_askForSureness)
                {
                    // Only the yes callback stores the value; the no callback is empty, so
                    // declining leaves the data object unchanged and raises no CheckboxChanged.
                    PopupMessage.ShowYesNo("Wait!", $"Are you sure you want to change the {this.Title} ?", () => { 
                            SetValue(value);
                        }, 
                        () => { });
                }
                else
                {
                    SetValue(value);
                }
            }
        }

        private void SetValue(bool value)
        {
            // The data object is written first, so CheckboxChanged listeners already read the new
            // value.
            _dataObject.Value = value;
            NotifyOfPropertyChange(() => IsChecked);
            CheckboxChanged?.Invoke(this, value);
        }

        public bool IsEnabled
        {
            get
            {
                return _dataObject.IsEnabled;
            }
        }

    }
}
