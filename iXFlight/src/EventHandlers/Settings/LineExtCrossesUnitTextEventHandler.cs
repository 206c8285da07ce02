/*
 * Keeps a localized crosses-unit label current and supplies a pass-through converter for values
 * shown with it. The label is looked up from the enum value's name and pushed to every
 * OnUnitTextChanged subscriber. Adding a subscriber pushes it at once; each data event pushes it
 * again, then raises OnUnitChanged.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;

namespace iXFlight.EventHandlers.Settings
{
    using iXFlight.UiSettings.DataObjectSettings;
    using P1Infrastructure.Localization;
    using System;

    internal class LineExtCrossesUnitTextEventHandler : IDataEventHandler
    {
        private DataEvent<CrossesUnits> _unitDataEvent;

        public event System.Action OnUnitChanged;

        public event Action<string> OnUnitTextChanged
        {
            // Adding a handler recomputes the label and invokes the whole list, so handlers added
            // earlier also receive the text again.
            add
            {
                _onUnitTextChanged += value;
                UpdateUnitTextFromUnitDataEvent();
            }
            remove
            {
                _onUnitTextChanged -= value;
            }
        }
        private event Action<string> _onUnitTextChanged;
        public LineExtCrossesUnitTextEventHandler(DataEvent<CrossesUnits> unitDataEvent, Action<string> unitTextUpdateAction)
        {
            DataEventDispatcher dat = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            unitDataEvent.Subscribe(dat);

            // Must be set before the add below, because the add accessor reads
            // _unitDataEvent.Data.
            _unitDataEvent = unitDataEvent;
            OnUnitTextChanged += unitTextUpdateAction;
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            UpdateUnitTextFromUnitDataEvent();
            OnUnitChanged?.Invoke();
        }

        private void UpdateUnitTextFromUnitDataEvent()
        {
            string unitText = _unitDataEvent.Data.ToString();
            string retVal = Strings.Lookup("Settings.Unit",unitText);
            _onUnitTextChanged?.Invoke(retVal);            
        }

        /// <summary>
        /// Values pass through unchanged in both directions. Only the string form rounds, e.g. 7.8
        /// shows as "8".
        /// </summary>
        public static ValueConverter<double, double> CreateUnitConverter(DataEvent<CrossesUnits> unitDataEvent)
        {
            return new ValueConverter<double, double>
            {
                ToPresentation = stdValue => stdValue,
                ToUnderlying = uiValue => uiValue,
                ToPresentationFromString = pValueString => double.Parse(pValueString),
                ToPresentationString = pValue => string.Format("{0:0}", pValue)
            };
        }
    }
}
