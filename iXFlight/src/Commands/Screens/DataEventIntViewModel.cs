/*
 * Presents an int data event as a text field and a slider. Its range starts at the Int32 extremes,
 * which are also the defaults SetToDefault restores. The range narrows to the bounds of a
 * DataEventValidatorMinMax<int> when the event's validator is one. ValueAsText and SliderValue
 * both write the event's Data, and DataEventSignalled refreshes both.
 */
using System;
using System.Windows;
using P1Infrastructure.DataEvents;

using P1Infrastructure.Logging;

namespace iXFlight.Commands.Screens
{
    internal class DataEventIntViewModel : DataEventViewModel
    {
        public DataEventIntViewModel(DataEvent<int> dataEvent) : base(dataEvent)
        {
            _dataEvent = dataEvent;

            var validator = _dataEvent.Validator;
            _stepValue = 1;
            _maxValue = Int32.MaxValue;
            _minValue = Int32.MinValue;
            _defaultMinValue = _minValue;
            _defaultMaxValue = _maxValue;

            // Both branches leave the slider visible; only a min/max validator changes the range.
            if (validator is DataEventValidatorMinMax<int>)
            {
                var iValidator = (DataEventValidatorMinMax<int>)validator;
                _maxValue = iValidator.Max;
                _minValue = iValidator.Min;
                _isSliderVisible = true;
            }
            else
            {
                _isSliderVisible = true;
            }
        }

        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange("ValueAsText");
            NotifyOfPropertyChange("SliderValue");
        }

        /// <summary>
        /// The MinValue and MaxValue setters run here, so the range returns to the Int32 extremes
        /// and is re-notified before the event restores its own default.
        /// </summary>
        public void SetToDefault()
        {
            MinValue = _defaultMinValue;
            MaxValue = _defaultMaxValue;
            _dataEvent.SetToDefault();
        }

        public string SettingsName
        {
            get
            {
                return _dataEvent.Name;
            }
        }

        public string ValueAsText
        {
            get
            {
                return _dataEvent.Data.ToString();
            }
            // int.Parse rejects text such as 3.5 or an empty string. That, or any exception from
            // assigning Data, is logged, and both bindings are re-notified so the controls show
            // the stored number again.
            set
            {
                try
                {
                    _dataEvent.Data = int.Parse(value);
                }
                catch (System.Exception)
                {
                    Logger.LogInformation("Illegal value specified");
                    NotifyOfPropertyChange("ValueAsText");
                    NotifyOfPropertyChange("SliderValue");
                }
            }
        }

        public Visibility IsSliderVisible
        {
            get
            {                
                if (_isSliderVisible)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public double MinValue
        {
            get
            {
                return _minValue;
            }
            set
            {
                _minValue = value;
                _isSliderVisible = true;
                NotifyOfPropertyChange("MinValue");
                NotifyOfPropertyChange("IsSliderVisible");
            }
        }

        public double MaxValue
        {
            get
            {
                return _maxValue;
            }
            set
            {
                _maxValue = value;
                _isSliderVisible = true;
                NotifyOfPropertyChange("MaxValue");
                NotifyOfPropertyChange("IsSliderVisible");
            }
        }

        public double StepValue
        {
            get
            {
                return _stepValue;
            }
        }


        public double SliderValue
        {
            get
            {
                return _dataEvent.Data;

            }
            // The slider yields doubles. Math.Round with its default to-even rule, followed by the
            // int cast, turns 3.6 into 4 and 2.5 into 2.
            set
            {
                _dataEvent.Data = (int)Math.Round(value);
            }            
        }

        public double MinMaxWidth
        {
            get
            {
                return 185;
            }
        }

        #region Data
        /// <summary>
        /// Typed reference to the same event passed to the base constructor, giving direct int
        /// access to Data.
        /// </summary>
        private DataEvent<int> _dataEvent;
        private double _minValue;
        private double _maxValue;
        private double _defaultMinValue;
        private double _defaultMaxValue;
        private double _stepValue;
        private bool _isSliderVisible;
        #endregion
    }
}
