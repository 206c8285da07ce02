/*
 * Keeps a localized speed-unit label in step with a speed-unit data event and supplies a converter
 * between stored speeds and the chosen unit. Construction subscribes through a current-thread
 * dispatcher and sets the label once. Later events refresh the label through the caller's action,
 * then raise OnUnitChanged.
 */
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;

namespace iXFlight.EventHandlers.Settings
{
    using iXFlight.UiSettings.DataObjectSettings;
    using P1Infrastructure.Localization;
    using System;

    internal class SpeedUnitTextEventHandler : IDataEventHandler
    {
        private DataEvent<SpeedUnit> _unitDataEvent;
        private Action<string> _unitTextUpdateAction;

        public event System.Action OnUnitChanged;

        public SpeedUnitTextEventHandler(DataEvent<SpeedUnit> unitDataEvent, Action<string> unitTextUpdateAction)
        {
            _unitDataEvent = unitDataEvent;
            _unitTextUpdateAction = unitTextUpdateAction;

            DataEventDispatcher dat = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _unitDataEvent.Subscribe(dat);
            // Sets the label before any change event is delivered.
            UpdateUnitTextFromUnitDataEvent();
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            UpdateUnitTextFromUnitDataEvent();
            OnUnitChanged?.Invoke();
        }

        private void UpdateUnitTextFromUnitDataEvent()
        {
            string unitText =  StandardToUiUnitConverter.GetSpeedUnitText(_unitDataEvent.Data);
            string retVal = Strings.Lookup("Settings.Unit", unitText );
            _unitTextUpdateAction.Invoke(retVal);
        }

        /// <summary>
        /// Each lambda reads unitDataEvent.Data when it runs, so conversions follow later unit
        /// changes without a new converter. Display text rounds, e.g. 99.4 shows as "99";
        /// double.Parse throws on text that is not a number.
        /// </summary>
        public static ValueConverter<double, double> CreateUnitConverter(DataEvent<SpeedUnit> unitDataEvent)
        {
            return new ValueConverter<double, double>
            {
                ToPresentation = stdValue => StandardToUiUnitConverter.GetSpeed(stdValue, unitDataEvent.Data),
                ToUnderlying = uiValue => StandardToUiUnitConverter.GetSpeedInMeterPerSecond(uiValue, unitDataEvent.Data),
                ToPresentationFromString = pValueString => double.Parse(pValueString),
                ToPresentationString = pValue => string.Format("{0:0}", pValue)
            };
        }
    }
}
