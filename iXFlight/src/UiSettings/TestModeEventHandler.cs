/*
 * Mirrors a boolean test-mode data event into the settings view model's ShowTestModeSettings flag
 * and, whenever that event reads false on delivery, returns every data event added through
 * AddDataEvent to its default. The constructor subscribes through a DataEventDispatcher built on
 * the creating thread's dispatcher. It also copies the event's current value into the view, so the
 * settings show correctly before any event arrives.
 */
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace iXFlight.UiSettings
{
    /// <summary>
    /// Shows or hides the test mode settings and resets the registered data events when test mode
    /// ends.
    /// </summary>
    class TestModeEventHandler : IDataEventHandler
    {
        #region Constructor

        public TestModeEventHandler(DataEvent<bool> TestModeEnabledEvent, SettingsViewModel settingsView)
        {
            _settingsView = settingsView;

            _testModeEnabledEvent = TestModeEnabledEvent;
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);

            _testModeEnabledEvent.Subscribe(_dataEventDispatcher);

            _settingsView.ShowTestModeSettings = _testModeEnabledEvent.Data;

        }
                                         

        #endregion Constructor

        #region Methods

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // The clientId and dataEvent arguments are not read; the value comes from the stored
            // event, so any delivery re-applies the current state.
            bool testMode = _testModeEnabledEvent.Data;
            _settingsView.ShowTestModeSettings = testMode;

            // Leaving test mode returns every registered event to its default value.
            if (!testMode)
            {
                foreach (DataEventBase dataEventTBD in _dataEventList)
                {
                    dataEventTBD.SetToDefault();
                }
            }
        }

        public void AddDataEvent(DataEventBase dataEvent)
        {
            // Duplicates are not checked, so an event added twice is reset twice.
            _dataEventList.Add(dataEvent);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Starts empty, in which case leaving test mode only hides the settings.
        /// </summary>
        public List<DataEventBase> _dataEventList = new List<DataEventBase>();

        #endregion Properties

        #region Fiels

        DataEventDispatcher _dataEventDispatcher;
        DataEvent<bool> _testModeEnabledEvent;
        SettingsViewModel _settingsView;

        #endregion Fiels
    }
}
