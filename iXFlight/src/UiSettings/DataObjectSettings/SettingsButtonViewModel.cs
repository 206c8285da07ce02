/*
 * Presents a value-less data object as a push button, and each press signals that object's data
 * event. When waitForCompletion is set, the pressed button is disabled until OnCompletion
 * re-enables it. OnCompletion goes through the button's dispatcher, so it can be called from a
 * non-UI thread. Incoming signals are ignored because DataEventSignalled is empty.
 */
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
using System.Windows;
using System.Windows.Controls;
using static iXFlight.EventGroups.UiConfigurationEventGroup;

namespace iXFlight.UiSettings.DataObjectSettings
{
    internal class SettingsButtonViewModel : SettingsDataObjectBase<SettingsButtonView>
    {
        IEmptyDataObject _emptyDataObject;
        bool _waitForCompletion;
        /// <summary>
        /// Only the most recently pressed button is kept, and only in wait-for-completion mode.
        /// </summary>
        Button _button;

        public SettingsButtonViewModel(IEmptyDataObject emptyDataObject, bool waitForCompletion = false) : base(emptyDataObject.DataEventBase)
        {
            _emptyDataObject = emptyDataObject;
            ButtonContent = "Press Here";
            _waitForCompletion = waitForCompletion;
            Title = SettingsName;

            // The access level is taken only from a SettingsTriggerEvent; any other event type
            // leaves it unset here.
            if (_emptyDataObject.DataEventBase is  SettingsTriggerEvent settingsTriggerEvent)
            {
                AccessLevelSetting = settingsTriggerEvent.Level;
            }
        }
        protected override void DataEventSignalled()
        {
        }

        public void SignalButton(Button button)
        {
            if (_waitForCompletion)
            {
                _button = button;
                // The button is disabled before signalling, so a handler that finishes at once and
                // calls OnCompletion still finds the button to re-enable.
                _button.IsEnabled = false;
            }
            
            _emptyDataObject.DataEventBase.Signal();
        }

        public void OnCompletion()
        {
            if (_waitForCompletion && _button != null)
            {
                // Dispatcher.Invoke runs the re-enable on the button's UI thread and blocks the
                // caller until it is done.
                _button.Dispatcher.Invoke(() => _button.IsEnabled = true);
            }
        }

        public override void OnChangeSettingLevel(int level)
        {
            if (_emptyDataObject.DataEventBase is SettingsTriggerEvent settingsTriggerEvent)
            {
                settingsTriggerEvent.Level = (SettingAccessLevels)level;
                AccessLevelSetting = settingsTriggerEvent.Level;
            }
        }

        public string SettingsName
        {
            get
            {
                return _emptyDataObject.Name;
            }
        }

        public string ButtonContent
        {
            get; set;
        }
    } 
}
