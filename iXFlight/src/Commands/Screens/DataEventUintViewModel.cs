/*
 * Row view model for a uint data event, exposing its value as editable text and as a slider. The
 * slider's range comes from a min/max validator when one exists. Data event notifications refresh
 * both the text and the slider, and edits from either one write straight into the event's Data.
 */
using System;
using System.Windows;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.Commands.Screens
{
	class DataEventUintViewModel : DataEventViewModel
	{
		DataEvent<uint> _dataEvent;
		double _minValue;
		double _maxValue;
		double _defaultMinValue;
		double _defaultMaxValue;
		double _stepValue;
		bool _isSliderVisible;

		public DataEventUintViewModel(DataEvent<uint> dataEvent) : base(dataEvent)
		{
			_dataEvent = dataEvent;

			IDataEventValidator<uint> validator = _dataEvent.Validator;
			_stepValue = 1;

			_maxValue = uint.MaxValue;
			_minValue = 0;

			// The defaults are taken before the validator is read, so SetToDefault resets the
			// range to 0..uint.MaxValue, not to the validator's bounds: Min 10 and Max 100 become
			// 0 and 4294967295.
			_defaultMinValue = _minValue;
			_defaultMaxValue = _maxValue;

			if (validator is DataEventValidatorMinMax<uint> validatorMinMax)
			{
				_maxValue = validatorMinMax.Max;
				_minValue = validatorMinMax.Min;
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
			set
			{
				try
				{
					_dataEvent.Data = uint.Parse(value);
				}
				catch (Exception)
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
				return _isSliderVisible ? Visibility.Visible : Visibility.Hidden;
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
			set
			{
				// Math.Round rounds halves to even, so 2.5 stores 2 and 3.5 stores 4.
				_dataEvent.Data = (uint)Math.Round(value);
			}
		}

		public double MinMaxWidth
		{
			get { return 185; }
		}
	}
}
