#region Using Directives

using System;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;

#endregion

namespace iXFlight.UiFlightView.PopupSettingWindows.PopupSettings
{
    /// <summary>
    ///     A slider to adjust property values.
    /// </summary>
    /// <typeparam name="T">The Type of the MaxValue and MinValue.</typeparam>
    /// <typeparam name="U">The Unit used for display values.</typeparam>
    internal class PopupSettingsSlider<T, U> : PopupSettingsItemBase where T : IComparable, IConvertible
    {
        #region Properties

        /// <summary>
        ///     Initializes a new instance of <see cref="PopupSettingsSlider{T, U}" />.
        /// </summary>
        /// <param name="sliderTitle">The title for the slider.</param>
        /// <param name="maxValue">The Maximum Value of the slider.</param>
        /// <param name="minValue">The Minimum Value of the slider.</param>
        /// <param name="tickFrequency">The tick frequency of the slider.</param>
        /// <param name="unit">The Unit used for display values.</param>
        /// <param name="dataEvent">The data event.</param>
        /// <param name="dataConverter">Function to convert data for display.</param>
        /// <param name="unitConverter">Function to convert data from display.</param>
        public PopupSettingsSlider(
            string sliderTitle,
            T maxValue,
            T minValue,
            T tickFrequency,
            U unit,
            DataEvent<T> dataEvent,
            ToUnitConverter unitConverter,
            ToDatatypeConverter dataConverter)
        {
            SliderTitle = sliderTitle;
            _maxValue = maxValue;
            _minValue = minValue;
            TickFrequency = tickFrequency;
            _unit = unit;
            // The dispatcher is taken from the calling thread, so data event callbacks reach
            // HandleDataEvent on that thread. Construct this on the UI thread so property change
            // notifications are raised there.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _dataEvent = dataEvent;
            // The subscription key is kept for Destruct. Without that call the data event keeps a
            // reference to this item.
            _dataEventKey = _dataEvent.Subscribe(_dataEventDispatcher);
            _unitConverter = unitConverter;
            _dataConverter = dataConverter;
        }

        #endregion

        #region GUI Variables

        /// <summary>
        ///     Get or set the title of the slider.
        /// </summary>
        public string SliderTitle { get; }

        /// <summary>
        ///     Get or set the maximum value for the slider.
        /// </summary>
        public T MaxValue
        {
            // The limits are stored in data units and converted on every read. A change of Unit
            // therefore shows new limits without rescaling the stored values.
            get => _unitConverter(_maxValue, _unit);
            // Set compares against the stored data unit value, so a change notification is raised
            // only when the converted value differs.
            set => Set(ref _maxValue, _dataConverter(value, _unit));
        }

        /// <summary>
        ///     Get or set the minimum value for the slider.
        /// </summary>
        public T MinValue
        {
            get => _unitConverter(_minValue, _unit);
            set => Set(ref _minValue, _dataConverter(value, _unit));
        }

        /// <summary>
        ///     Get or set the tick frequency of the slider.
        /// </summary>
        public T TickFrequency { get; }

        /// <summary>
        ///     Get or set the slider Value.
        /// </summary>
        public T SliderValue
        {
            // The value itself lives in the data event, not in this item. Its notifications arrive
            // through HandleDataEvent.
            get => _unitConverter(_dataEvent.Data, _unit);
            // The display value is converted back to data units before it is stored. The data
            // event then notifies every subscriber, this slider included.
            set => _dataEvent.Data = _dataConverter(value, _unit);
        }

        /// <summary>
        ///     Get or set the display unit.
        /// </summary>
        public U Unit
        {
            get => _unit;
            set
            {
                // Only the converted properties are refreshed. Unit itself gets no change
                // notification here.
                _unit = value;
                Notify();
            }
        }

        /// <summary>
        ///     Get or set the display format of the number.
        /// </summary>
        public string NumberFormat { get => _numberFormat; set => Set(ref _numberFormat, value); }

        /// <summary>
        ///     Indicate if the user can increase the value.
        /// </summary>
        public bool IsIncreaseEnabled => 
            !((dynamic)SliderValue + TickFrequency > MaxValue);

        /// <summary>
        ///     Indicate if the user can decrease the value.
        /// </summary>
        public bool IsDecreaseEnabled => 
              !((dynamic)SliderValue - TickFrequency < MinValue);

        /// <summary>
        ///     Increase the slider value by TickFrequency up to the maximum value.
        /// </summary>
        public void Increase()
        {
            dynamic value = SliderValue;
            // The guard checks only the current value, not value plus step. With max 10, value 9
            // and step 5, the result is 14, beyond the maximum. IsIncreaseEnabled is what blocks
            // this in the UI.
            if (value < MaxValue)
            {
                SliderValue = value + TickFrequency;
            }
        }

        /// <summary>
        ///     Decrease the slider value by TickFrequency up to the minimum value.
        /// </summary>
        public void Decrease()
        {
            dynamic value = SliderValue;
            // Same as Increase: min 0, value 1 and step 5 give -4. For uint, the dynamic
            // subtraction wraps to a large value in an unchecked context.
            if (value > MinValue)
            {
                SliderValue = value - TickFrequency;
            }
        }

        #endregion

        #region Variables

        /// <summary>
        ///     The maximum value.
        /// </summary>
        private T _maxValue;

        /// <summary>
        ///     The minimum value.
        /// </summary>
        private T _minValue;

        /// <summary>
        ///     The display unit.
        /// </summary>
        private U _unit;

        /// <summary>
        ///     The number display format.
        /// </summary>
        private string _numberFormat = "F0";

        #endregion

        #region Data Conversion

        /// <summary>
        ///     Delegate to convert the data to display data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="unit">The Unit.</param>
        /// <returns>The converted data.</returns>
        public delegate T ToUnitConverter(T data, U unit);

        /// <summary>
        ///     Delegate to convert the display data to data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="unit">The Unit.</param>
        /// <returns>The converted data.</returns>
        public delegate T ToDatatypeConverter(T data, U unit);

        /// <summary>
        ///     Function to convert data to display data.
        /// </summary>
        private readonly ToUnitConverter _unitConverter;

        /// <summary>
        ///     Function to convert display data to data.
        /// </summary>
        private readonly ToDatatypeConverter _dataConverter;

        #endregion

        #region Data Synchronization

        /// <summary>
        ///     The dispatcher for data events.
        /// </summary>
        private readonly DataEventDispatcher _dataEventDispatcher;

        /// <summary>
        ///     The data event.
        /// </summary>
        private readonly DataEvent<T> _dataEvent;

        /// <summary>
        ///     Key for the data event subscription.
        /// </summary>
        private readonly int _dataEventKey;

        /// <summary>
        ///     Handler for data events.
        /// </summary>
        /// <param name="clientId">Key for the data event subscription.</param>
        protected override void HandleDataEvent(int clientId)
        {
            // The clientId is ignored because this item holds only one subscription.
            Notify();
        }

        /// <summary>
        ///     Notify the view to refresh the property.
        /// </summary>
        public override void Notify()
        {
            // The limits and the enabled flags depend on the value and the unit, so all of them
            // are refreshed together.
            NotifyOfPropertyChange(nameof(SliderValue));
            NotifyOfPropertyChange(nameof(MaxValue));
            NotifyOfPropertyChange(nameof(MinValue));
            NotifyOfPropertyChange(nameof(IsIncreaseEnabled));
            NotifyOfPropertyChange(nameof(IsDecreaseEnabled));
        }

        /// <summary>
        ///     Destruct the event subscriptions.
        /// </summary>
        public override void Destruct()
        {
            _dataEvent.Unsubscribe(_dataEventKey);
        }

        #endregion
    }
}
