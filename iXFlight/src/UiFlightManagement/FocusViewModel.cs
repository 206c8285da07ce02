/*
 * Drives a focus control for one camera: a uint property is stepped within its range and shown raw
 * as EncoderValue, while a double read-back property is formatted as DistanceValue. A click steps
 * by one; holding a button runs a 100 ms DispatcherTimer that waits a few ticks and then grows the
 * step size. Change events from either property refresh the texts and the button flags.
 * DistanceValue needs the uint property set and enabled, so if ReadProperty is assigned first it
 * reads "??" until a later change refreshes it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http.Headers;
using Caliburn.Micro;
using CaptureEngine.Contract;
using iXFlight.UiFlightManagement.PopupSettingsWindows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;

namespace iXFlight.UiFlightManagement
{
    internal class FocusViewModel:PropertyChangedBase
    {
        private bool _isEnabled;
        private string _label = "";
        private readonly DispatcherTimer _decrementTimer = new DispatcherTimer();
        private readonly DispatcherTimer _incrementTimer = new DispatcherTimer();
        private string _encoderValue = "?";
        private string _distanceValue = "?";
        private bool _isIncrementEnabled = true;
        private bool _isDecrementEnabled=true;
        private readonly IWindowManager _windowManager;
        private readonly FocusWindowViewModel _focusWindowViewModel;
        private Brush _color = Brushes.Blue;
        /// <summary>
        /// Shared by both hold timers: below 1 it counts down a start delay, and from 1 on it is
        /// rounded to give the step size. Mouse down sets it to -4, and release or leave sets it to
        /// 1.
        /// </summary>
        private double _acceleratorFactor = -4;
        private ICameraProperty<uint> _property;
        private ICameraProperty<double> _readProperty;

        public FocusViewModel(string name, IWindowManager windowManager,FocusWindowViewModel focusWindowViewModel)
        {
            Label = name;
            _windowManager = windowManager;
            _focusWindowViewModel = focusWindowViewModel;
            _incrementTimer.Tick+=IncrementTick;
            _decrementTimer.Tick+=DecrementTick;
            _decrementTimer.Interval=_incrementTimer.Interval=new TimeSpan(0,0,0,0,100);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_property != null && _property.IsEnabled)
            {
                EncoderValue = _property.Value.Raw.ToString();
                CheckLimits();
            }
            // Distance is refreshed here only when the read-back value is infinite, because then
            // DistanceValue embeds EncoderValue and would otherwise show a stale encoder number.
            if (_readProperty != null)
            {
                if(double.IsInfinity(_readProperty.Value.Raw))
                    UpdateValue();
            }
        }

        private void OnReadPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateValue();
        }

        /// <summary>
        /// Precision drops as distance grows, using the current culture's decimal separator: 12.346
        /// gives "12.35m", 250.26 gives "250.3m" and 1234.6 gives "1235m". A missing or disabled
        /// property yields "??".
        /// </summary>
        private void UpdateValue()
        {
            if (_property != null && this._property.IsEnabled && _readProperty != null)
            {
                if (double.IsInfinity(_readProperty.Value.Raw))
                    DistanceValue = $"{_readProperty.Value.Raw} ({EncoderValue})";
                else if (_readProperty.Value.Raw < 100)
                    DistanceValue = _readProperty.Value.Raw.ToString("#.00m");
                else if (_readProperty.Value.Raw < 1000)
                    DistanceValue = _readProperty.Value.Raw.ToString("#.0m");
                else
                    DistanceValue = _readProperty.Value.Raw.ToString("#m");
            }
            else
                DistanceValue = "??";


        }

        /// <summary>
        /// A value equal to Range.MaxValue disables increment and one equal to Range.MinValue
        /// disables decrement; with no property both are disabled.
        /// </summary>
        private void CheckLimits()
        {

            if (_property != null)
            {
                IsIncrementEnabled = _property.Value.Raw < _property.Range.MaxValue;
                IsDecrementEnabled = _property.Value.Raw > _property.Range.MinValue;
            }
            else
            {
                IsIncrementEnabled = false;
                IsDecrementEnabled = false;
            }
        }

        /// <summary>
        /// Clamps at Range.MaxValue and re-reads the value after SetValue so EncoderValue shows
        /// what the property holds; e.g. raw 995, max 1000, steps 8 writes 1000. At the maximum
        /// nothing is written.
        /// </summary>
        private void Increment(uint steps=1)
        {
            if (_property != null && _property.IsEnabled)
            {
                if(_property.Value.Raw == _property.Range.MaxValue)
                    return;
                var newValue = Math.Min(_property.Value.Raw + steps, _property.Range.MaxValue);
                _property.SetValue(newValue);
                EncoderValue = _property.Value.Raw.ToString();
            }
            else
                EncoderValue = "??";

        }

        /// <summary>
        /// Clamped towards Range.MinValue: raw 10, min 8, steps 5 gives Max(5, 8) = 8.
        /// </summary>
        private void Decrement(uint steps = 1)
        {
            if (_property != null && this._property.IsEnabled)
            {
                if(_property.Value.Raw == _property.Range.MinValue)
                    return;
                // The subtraction is unsigned, so it runs only when the step is smaller than the
                // value; otherwise the minimum is used.
                var newValue = _property.Value.Raw > steps
                    ? Math.Max(_property.Value.Raw - steps, _property.Range.MinValue)
                    : _property.Range.MinValue;
                _property.SetValue(newValue);
                EncoderValue = _property.Value.Raw.ToString();
            }
            else
                EncoderValue = "??";
        }
       

        public void OnIncrement()
        {
            Increment();
        }

        public void OnDecrement()
        {
            Decrement();
        }

        /// <summary>
        /// Runs every 100 ms while increment is held. From -4, the first five ticks only raise the
        /// factor to 1, so stepping starts after about half a second; then it grows 20% per tick,
        /// giving steps 1, 1, 2, 2, 2, 3 and so on, until it reaches 50.
        /// </summary>
        private void IncrementTick(object sender, EventArgs e)
        {
            if (_acceleratorFactor < 1)
                _acceleratorFactor += 1;
            else
            {
                if (_acceleratorFactor < 50)
                    _acceleratorFactor *= 1.2;
                Increment((uint)Math.Round(_acceleratorFactor));
            }
        }

        private void DecrementTick(object sender, EventArgs e)
        {
            if (_acceleratorFactor < 1)
                _acceleratorFactor += 1;
            else
            {
                if (_acceleratorFactor < 50)
                    _acceleratorFactor *= 1.2;
                Decrement((uint)Math.Round(_acceleratorFactor));
            }
        }

        /// <summary>
        /// Starts repeating and restarts the delay; Handled is left false so the event keeps
        /// routing to other handlers.
        /// </summary>
        public void OnIncrementMouseDown(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _incrementTimer.Start();
            _acceleratorFactor = -4;
        }

        /// <summary>
        /// Release stops repeating; the MouseLeave handlers do the same, so dragging the pointer
        /// off a held button also stops it.
        /// </summary>
        public void OnIncrementMouseUp(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _incrementTimer.Stop();
            _acceleratorFactor = 1;
        }

        public void OnIncrementMouseLeave(object sender, MouseEventArgs args)
        {
            _incrementTimer.Stop();
            _acceleratorFactor = 1;
        }


        public void OnDecrementMouseDown(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _decrementTimer.Start();
            _acceleratorFactor = -4;
        }

        public void OnDecrementMouseUp(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _decrementTimer.Stop();
            _acceleratorFactor = 1;
        }

        public void OnDecrementMouseLeave(object sender, MouseEventArgs args)
        {
            _decrementTimer.Stop();
            _acceleratorFactor = 1;
        }


        /// <summary>
        /// Opens the window view model passed to the constructor; the returned task is not awaited.
        /// </summary>
        public void OnShowFocusWindow()
        {
            _windowManager.ShowWindowAsync(this._focusWindowViewModel);
        }

        public string EncoderValue
        {
            get { return _encoderValue; }
            set { Set(ref _encoderValue, value); }
        }

        public string DistanceValue
        {
            get { return _distanceValue; }
            set { Set(ref _distanceValue, value); }
        }

        public string Label
        {
            get { return _label; }
            set { Set(ref _label, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { Set(ref _isEnabled, value); }
        }

        public bool IsIncrementEnabled
        {
            get { return _isIncrementEnabled; }
            set { Set(ref _isIncrementEnabled, value); }
        }

        public bool IsDecrementEnabled
        {
            get { return _isDecrementEnabled; }
            set { Set(ref _isDecrementEnabled, value); }
        }

        public Brush Color
        {
            get { return _color; }
            set { Set(ref _color, value);}
        }

        /// <summary>
        /// Write-only binding point. The handler is detached only if the old property was enabled,
        /// matching the rule that only an enabled property is subscribed.
        /// </summary>
        public ICameraProperty<uint> Property
        {
            set {
                if (_property != null && _property.IsEnabled)
                    _property.PropertyChanged -= OnPropertyChanged;
                _property = value;
                // Missing or disabled: show placeholders, disable the control and make it
                // transparent; the step flags are set true rather than computed.
                if (_property == null || !_property.IsEnabled)
                {
                    EncoderValue = "??";
                    IsEnabled = false;
                    IsIncrementEnabled = true;
                    IsDecrementEnabled = true;
                    Color = Brushes.Transparent;
                }
                else
                {
                    _property.PropertyChanged += OnPropertyChanged;
                    EncoderValue = _property.Value.Raw.ToString();
                    IsEnabled = true;
                    CheckLimits();
                }
            }
        }

        /// <summary>
        /// Attaches only to an enabled read-back property, like Property, and recomputes
        /// DistanceValue at once.
        /// </summary>
        public ICameraProperty<double> ReadProperty
        {
            set
            {
                if (_readProperty != null && _readProperty.IsEnabled)
                    _readProperty.PropertyChanged -= OnReadPropertyChanged;
                _readProperty = value;
                if (_readProperty != null && _readProperty.IsEnabled)
                    _readProperty.PropertyChanged += OnReadPropertyChanged;
                UpdateValue();
            }
        }
    }
}
