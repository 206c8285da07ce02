/*
 * Drives a focus control window that shows and adjusts a camera's focus encoder and reports the
 * matching focus distance. SetProperties attaches an encoder property and a distance property,
 * subscribes to their change events, and shows the slider only when both are present and enabled.
 * Every change, whether from the camera or from the buttons, ends in UpdateValues, which rebuilds
 * the labels, recomputes the button limits and re-announces the slider value. Pressing and holding
 * an increase or decrease button starts a 100 ms timer whose ticks step the encoder by a growing
 * amount; releasing or leaving the button stops it. Both timers share one acceleration factor,
 * which each mouse-down resets.
 */
using CaptureEngine.Contract;
using Caliburn.Micro;
using P1WindowsFoundation.KeyboardManager;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace iXFlight.UiFlightManagement.PopupSettingsWindows
{
    internal class FocusWindowViewModel : Screen
    {
        private SizeToContent _windowSizeToContent;
        private ICameraProperty<uint> _encoderProperty;
        private ICameraProperty<double> _distanceProperty;

        private string _encoderValue = "?";
        private string _distanceValue = "?";

        /// <summary>
        /// Starts hidden; SetProperties decides visibility once properties are attached.
        /// </summary>
        private bool _isSliderVisible = false;

        private DispatcherTimer _decrementTimer = new();
        private DispatcherTimer _incrementTimer = new();

        /// <summary>
        /// Shared by both repeat timers: negative values count down a hold delay, and values from 1
        /// up become the step size. Each mouse-down resets it to -4.
        /// </summary>
        private double _acceleratorFactor = -4;

        /// <summary>
        /// These are plain fields rather than notifying properties, so CheckLimits raises their
        /// change notifications by hand after writing them.
        /// </summary>
        public bool IsDecreaseEnabled = false;
        public bool IsIncreaseEnabled = false;

        public FocusWindowViewModel(IPreviewKeyboardHandler keyboardHandler) 
        {
            Title = "Focus";

            _incrementTimer.Tick += IncrementTick;
            _decrementTimer.Tick += DecrementTick;

            // The TimeSpan has 0 days, hours, minutes and seconds plus 100 milliseconds, so both
            // timers tick ten times a second while running.
            _decrementTimer.Interval = _incrementTimer.Interval = new(0,0,0,0, 100);
        }
        protected override void OnViewAttached(object view, object context)
        {
            // Lets the window size itself to its content in both directions.
            WindowSizeToContent = SizeToContent.WidthAndHeight;
            base.OnViewAttached(view, context);
            this.Activated += OnActivated;
        }
        public void OnExit()
        {
            TryCloseAsync();
        }
        private Task OnActivated(object screen, ActivationEventArgs args)
        {
            return Task.CompletedTask;
        }
        public void SetProperties(ICameraProperty<uint> encoder, ICameraProperty<double> distance)
        {
            // Both properties must exist and be enabled. If either fails, both are dropped, the
            // labels fall back to "??" and the slider is hidden.
            if (encoder == null || encoder.IsEnabled == false || distance == null || distance.IsEnabled == false)
            {
                // Unhooks the old handlers before dropping the references, so changes on those
                // camera properties no longer call UpdateValues.
                if (_encoderProperty != null) _encoderProperty.PropertyChanged -= OnEncoderPropertyChanged;
                if (_distanceProperty != null) _distanceProperty.PropertyChanged -= OnDistancePropertyChanged;
                _encoderProperty = null;
                _distanceProperty = null;
                IsSliderVisible = false;
            }
            else
            {
                _encoderProperty = encoder;
                _distanceProperty = distance;
                _encoderProperty.PropertyChanged += OnEncoderPropertyChanged;
                _distanceProperty.PropertyChanged += OnDistancePropertyChanged;
                IsSliderVisible = true;
                // The slider range is announced here; UpdateValues below then announces the slider
                // value.
                NotifyOfPropertyChange(nameof(MaxValue));
                NotifyOfPropertyChange(nameof(MinValue));
            }
            // Runs on both paths so the labels and button limits match whatever is now attached.
            UpdateValues();
        }
        private void UpdateValues()
        {
            string distStr = "Focus Distance: ";
            if (_encoderProperty != null)
                EncoderValue = _encoderProperty.Value.Raw.ToString();
            else
                EncoderValue = "??";
            if (_distanceProperty != null)
            {
                // Distance is formatted by magnitude: 2.5 gives "2.50m", 250.26 gives "250.3m" and
                // 1234.6 gives "1235m". Infinity skips the unit formats and uses the value's
                // default text.
                if (double.IsInfinity(_distanceProperty.Value.Raw))
                    DistanceValue = distStr + $"{_distanceProperty.Value.Raw}";
                else if (_distanceProperty.Value.Raw < 100)
                    DistanceValue = distStr + _distanceProperty.Value.Raw.ToString("#.00m");
                else if (_distanceProperty.Value.Raw < 1000)
                    DistanceValue = distStr + _distanceProperty.Value.Raw.ToString("#.0m");
                else
                    DistanceValue = distStr + _distanceProperty.Value.Raw.ToString("#m");
            }
            else
            {
                DistanceValue = distStr + "??";
            }
            
            CheckLimits();

            NotifyOfPropertyChange(nameof(SliderValue));
        }

        private void CheckLimits()
        {
            if (_encoderProperty != null)
            {
                // Comparisons are strict: at MaxValue increase is disabled and at MinValue
                // decrease is disabled. With no encoder, both are disabled.
                IsIncreaseEnabled = _encoderProperty.Value.Raw < _encoderProperty.Range.MaxValue;
                IsDecreaseEnabled = _encoderProperty.Value.Raw > _encoderProperty.Range.MinValue;
            }
            else
            {
                IsIncreaseEnabled = false;
                IsDecreaseEnabled = false;
            }

            NotifyOfPropertyChange(nameof(IsIncreaseEnabled));
            NotifyOfPropertyChange(nameof(IsDecreaseEnabled));
        }

        private void OnEncoderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateValues();
        }

        private void OnDistancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateValues();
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
        /// Steps the encoder up, clamped to the range maximum. For example, value 98, max 100 and
        /// steps 5 give 103, which is clamped to 100. At the maximum it returns before UpdateValues
        /// runs.
        /// </summary>
        private void Increment(uint steps = 1)
        {
            if (_encoderProperty != null && _encoderProperty.IsEnabled)
            {
                if (_encoderProperty.Value.Raw == _encoderProperty.Range.MaxValue) return;
                var val = Math.Min(_encoderProperty.Value.Raw + steps, _encoderProperty.Range.MaxValue);
                _encoderProperty.SetValue(val);
            }
            UpdateValues();
        }

        private void Decrement(uint steps = 1)
        {
            if (_encoderProperty != null && _encoderProperty.IsEnabled)
            {
                if (_encoderProperty.Value.Raw == _encoderProperty.Range.MinValue) return;
                // Guards the unsigned subtraction: value 3 with steps 5 would wrap around, so the
                // minimum is used instead. Value 20 with steps 5 gives 15, raised to the minimum
                // if it falls below it.
                var val = _encoderProperty.Value.Raw > steps
                    ? Math.Max(_encoderProperty.Value.Raw - steps, _encoderProperty.Range.MinValue)
                    : _encoderProperty.Range.MinValue;
                _encoderProperty.SetValue(val);
            }
            UpdateValues();
        }

        private void IncrementTick(object sender, EventArgs e)
        {
            // Hold delay: starting from -4, the first five ticks only count up to 1, so stepping
            // begins on the sixth tick, about 600 ms after the press.
            if(_acceleratorFactor < 1)
            {
                _acceleratorFactor++;
                return;
            }
            // Grows by 20 percent per tick and stops growing at the first value of 50 or more. The
            // values 1.2, 1.44, 1.73 and 2.07 round to steps 1, 1, 2 and 2.
            if (_acceleratorFactor < 50) 
                _acceleratorFactor = _acceleratorFactor * 1.2;
            Increment((uint)Math.Round(_acceleratorFactor));
        }
        
        /// <summary>
        /// Uses the same hold delay and acceleration as IncrementTick, applied downward through
        /// Decrement.
        /// </summary>
        private void DecrementTick(object sender, EventArgs e)
        {
            if (_acceleratorFactor < 1)
            {
                _acceleratorFactor++;
                return;
            }
            if (_acceleratorFactor < 50) 
                _acceleratorFactor = _acceleratorFactor * 1.2;
            Decrement((uint)Math.Round(_acceleratorFactor));
        }

        public void OnIncrementMouseDown(object sender, MouseButtonEventArgs args)
        {
            // Leaving Handled false lets the press keep routing to other handlers.
            args.Handled = false;
            _incrementTimer.Start();
            _acceleratorFactor = -4;
        }

        public void OnIncrementMouseUp(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _incrementTimer.Stop();
            // Stopping the timer ends the repeat; the next mouse-down sets the factor back to -4
            // anyway.
            _acceleratorFactor = 1;
        }

        public void OnIncrementMouseLeave(object sender, MouseEventArgs args)
        {
            // Leaving the button while it is held also stops the repeat, because a release outside
            // the button does not reach the mouse-up handler.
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

        public SizeToContent WindowSizeToContent { get => _windowSizeToContent; set => Set(ref _windowSizeToContent, value); }

        public string Title { get; protected set; }

        public string EncoderValue 
        { 
            get => _encoderValue;
            set => Set(ref _encoderValue, value);
        }

        public string DistanceValue
        {
            get => _distanceValue;
            set => Set(ref _distanceValue, value);
        }

        public int TickFrequency => 1;
        /// <summary>
        /// Exposes the raw encoder value as an int. The setter calls SetValue directly, with no
        /// clamp here and no UpdateValues call, so the labels refresh only through the encoder's
        /// PropertyChanged handler.
        /// </summary>
        public int SliderValue
        {
            get
            {
                if (_encoderProperty != null)
                    return (int)_encoderProperty.Value.Raw;
                return 0;
            }
            set
            {
                if(_encoderProperty != null)
                    _encoderProperty.SetValue((uint)value);
            }
        }
        /// <summary>
        /// Returns 0 with no encoder attached; SetProperties hides the slider in that state.
        /// </summary>
        public int MinValue 
        { 
            get
            {
                if (_encoderProperty != null)
                    return (int)_encoderProperty.Range.MinValue;
                return 0;
            } 
        }

        public int MaxValue
        {
            get
            {
                if (_encoderProperty != null)
                    return (int)_encoderProperty.Range.MaxValue;
                return 0;
            }
        }
        public string ValueLabel => "Focus Distance:";

        public bool IsSliderVisible 
        { 
            get => _isSliderVisible; 
            set=> Set(ref _isSliderVisible, value); 
        }
    }
}
