/*
 * Keeps a localized distance-unit label in step with a distance-unit data event and supplies a
 * converter between stored distances and the chosen unit. The constructor subscribes through a
 * dispatcher and sets the label once. Each later event refreshes the label through the caller's
 * action, then raises OnUnitChanged.
 */
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;

namespace iXFlight.EventHandlers.Settings
{
    using iXFlight.UiSettings.DataObjectSettings;
    using P1Infrastructure.Localization;
    using System;

    internal class DistanceUnitTextEventHandler : IDataEventHandler
    {
        private DataEvent<DistanceUnit> _unitDataEvent;
        private Action<string> _unitTextUpdateAction;

        public event System.Action OnUnitChanged;

        public DistanceUnitTextEventHandler(DataEvent<DistanceUnit> unitDataEvent, Action<string> unitTextUpdateAction)
        {
            _unitDataEvent = unitDataEvent;
            _unitTextUpdateAction = unitTextUpdateAction;
            // Events reach HandleDataEvent through this dispatcher, on the thread that built the
            // handler, at Normal priority.
            DataEventDispatcher dat = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _unitDataEvent.Subscribe(dat);
            // Gives the caller label text before any change arrives.
            UpdateUnitTextFromUnitDataEvent();
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            UpdateUnitTextFromUnitDataEvent();
            OnUnitChanged?.Invoke();
        }

        private void UpdateUnitTextFromUnitDataEvent()
        {
            string unitText = StandardToUiUnitConverter.GetDistanceUnitText(_unitDataEvent.Data);
            string retVal = Strings.Lookup("Settings.Unit",unitText);
            _unitTextUpdateAction.Invoke(retVal);
        }

        /// <summary>
        /// The lambdas read unitDataEvent.Data on every call, so each conversion uses the unit in
        /// effect at that moment. The display string rounds to a whole number, e.g. 12.6 shows as
        /// "13"; text that is not a number makes double.Parse throw.
        /// </summary>
        public static ValueConverter<double, double> CreateUnitConverter(DataEvent<DistanceUnit> unitDataEvent)
        {
            return new ValueConverter<double, double>
            {
                ToPresentation = stdValue => StandardToUiUnitConverter.GetDistance(stdValue, unitDataEvent.Data),
                ToUnderlying = uiValue => StandardToUiUnitConverter.GetDistanceInMeter(uiValue, unitDataEvent.Data),
                ToPresentationFromString = pValueString => double.Parse(pValueString),
                ToPresentationString = pValue => string.Format("{0:0}", pValue)
            };
        }
    }
}
