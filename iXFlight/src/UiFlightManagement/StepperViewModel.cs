/*
 * Steps a single camera property through its list of selectable values, one index per button
 * press, and shows the selected value's presentation string. ReverseStepping swaps which direction
 * each button moves, and the enable flags follow the current index. Changes raised by the property
 * itself refresh both the text and the flags.
 */
using Caliburn.Micro;
using CaptureEngine.Contract;
using System.ComponentModel;
using System.Windows.Media;
using P1Infrastructure.Logging;

namespace iXFlight.UiFlightManagement
{
    internal class StepperViewModel : PropertyChangedBase
    {
        private string _label = "";
        private string _value = "?";
        private bool _isIncrementEnabled = true;
        private bool _isDecrementEnabled = true;
        private Brush _color = Brushes.Blue;
        private ISelectableCameraProperty<double> _property;
        private bool _isEnabled = false;

        public StepperViewModel(string name, bool reverseStepping=false)
        {
            Label = name;
            ReverseStepping = reverseStepping;
        }

        /// <summary>
        /// Refreshes the text and button flags whenever the attached property reports a change;
        /// Increment and Decrement do not recompute the flags themselves.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this._property != null)
            {
                Value = _property.Value.PresentationString;
                CheckLimits();
            }
        }

        public void OnIncrement()
        {
            if(ReverseStepping)
                Decrement();
            else
                Increment();
        }

        public void OnDecrement()
        {
            if (ReverseStepping)
                Increment();
            else
                Decrement();
        }

        /// <summary>
        /// Selects the next index; at the last index nothing happens. With no property, the text
        /// becomes "??".
        /// </summary>
        private void Increment()
        {
            if (_property != null)
            {
                var newIndex = _property.CurrentIndex + 1;
                if (newIndex > _property.Values.Count - 1)
                    return;
                _property.Select(newIndex);
                Value = _property.Values[newIndex].PresentationString;
            }
            else
            {
                Value = "??";
            }
        }

        /// <summary>
        /// Mirror of Increment, stopping at index 0.
        /// </summary>
        private void Decrement()
        {
            if (_property != null)
            {
                var newIndex = _property.CurrentIndex - 1;
                if (newIndex < 0)
                    return;
                _property.Select(newIndex);
                Value = _property.Values[newIndex].PresentationString;
            }
            else
            {
                Value = "??";
            }
        }

        /// <summary>
        /// Enable flags come from the current index and are swapped under ReverseStepping; e.g.
        /// index 4 of five values gives canIncrement false, so without reversing the increment
        /// button is disabled. With no property the flags are left as they were.
        /// </summary>
        private void CheckLimits()
        {

            if (_property != null)
            {
                var currentIndex = _property.CurrentIndex;
                var canIncrement=currentIndex < _property.Values.Count-1;
                var canDecrement= currentIndex>0;
                IsIncrementEnabled = ReverseStepping ? canDecrement : canIncrement;
                IsDecrementEnabled = ReverseStepping ? canIncrement : canDecrement;
            }
        }

        public string Value
        {
            get { return _value; }
            set { Set(ref _value, value); }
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
            set { Set(ref _isIncrementEnabled, value);}
        }

        public bool IsDecrementEnabled
        {
            get { return _isDecrementEnabled; }
            set { Set(ref _isDecrementEnabled, value);}
        }

        public Brush Color
        {
            get { return _color; }
            set { Set(ref _color, value);}
        }

        /// <summary>
        /// Write-only binding point. The handler is detached from the old property before the new
        /// one is stored. A null value shows "??", disables the control, makes it transparent and
        /// leaves both step flags true, while a real property is attached, displayed and checked
        /// against its limits.
        /// </summary>
        public ISelectableCameraProperty<double> Property
        {
            set
            {
                if(this._property != null)
                    this._property.PropertyChanged -= OnPropertyChanged;
                this._property = value;
                if (this._property == null)
                {
                    Value = "??";
                    IsEnabled = false;
                    IsIncrementEnabled = true;
                    IsDecrementEnabled = true;
                    Color = Brushes.Transparent;
                    return;
                }

                _property.PropertyChanged += OnPropertyChanged;
                Value = _property.Value.PresentationString;
                IsEnabled = true;
                CheckLimits();
            }
        }
        /// <summary>
        /// Set from the constructor; changing it later affects the next press, while the flags
        /// update only on the next property change or assignment.
        /// </summary>
        public bool ReverseStepping { get; set; }
    }
}
