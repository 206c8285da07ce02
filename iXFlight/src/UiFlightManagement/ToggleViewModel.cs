/*
 * Keeps two flags, IsOnValue and IsOffValue, in step with the current index of a selectable camera
 * property, and switches that index when toggled. Assigning Property moves the PropertyChanged
 * subscription from the old property to the new one and sets the flags from its current index.
 * Later changes on the property refresh the flags through OnPropertyChanged. OnToggle selects the
 * opposite index and sets the flags at once, without waiting for the change event.
 */
using System.ComponentModel;
using CaptureEngine.Contract;
using Caliburn.Micro;
using System;
using System.Windows.Media;
using P1Infrastructure.Logging;

namespace iXFlight.UiFlightManagement
{
    /// <summary>
    /// Switches a camera setting between two value indexes, by default 1 for on and 0 for off.
    /// </summary>
    internal class ToggleViewModel:PropertyChangedBase
    {
        private bool _isEnabled;
        private int _onIndex = 1;
        private int _offIndex;
        private bool _isOnValue;
        private bool _isOffValue;
        private ISelectableCameraProperty<long> _property;
        private Brush _color = Brushes.Blue;

        /// <summary>
        /// The indexes are stored as given and not checked against each other. If both are equal, a
        /// current index matching them sets both flags to true.
        /// </summary>
        public ToggleViewModel(string onText, string offText, int onIndex=1, int offIndex=0)
        {
            OnText = onText;
            OffText = offText;
            _onIndex = onIndex;
            _offIndex = offIndex;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this._property != null)
            {
                var currentIndex = _property.CurrentIndex;
                // If the current index is neither, both flags are false and the next toggle
                // selects the on index.
                IsOnValue = currentIndex == _onIndex;
                IsOffValue = currentIndex == _offIndex;
            }
        }

        /// <summary>
        /// A failure to select is logged instead of thrown out of the button handler.
        /// </summary>
        public void OnToggle()
        {
            try
            {
                if (_property != null)
                {
                    if (IsOnValue)
                    {
                        // The flags change only after Select returns, so if Select throws they
                        // keep their old values and control goes straight to the catch.
                        _property.Select(_offIndex);
                        IsOnValue = false;
                        IsOffValue = true;
                    }
                    else
                    {
                        _property.Select(_onIndex);
                        IsOnValue = true;
                        IsOffValue = false;
                    }
                }
            }
            catch(Exception e)
            {
                // The full exception text goes into an information-level log entry, and the method
                // then returns normally.
                Logger.LogInformation("Unable to change Camera Property (Toggle) "+e.ToString());
            }
        }

        public bool IsOnValue
        {
            get { return _isOnValue; }
            set { Set(ref _isOnValue, value); }
        }

        public bool IsOffValue
        {
            get { return _isOffValue; }
            set { Set(ref _isOffValue, value); }
        }

        public string OnText { get; }
        public string OffText { get; }



        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { Set(ref _isEnabled, value);}
        }

        public Brush Color
        {
            get { return _color; }
            set { Set(ref _color, value); }
        }

        public ISelectableCameraProperty<long> Property
        {
            set
            {
                // Unsubscribing before the field is replaced stops an earlier property from still
                // updating these flags.
                if (this._property != null)
                    this._property.PropertyChanged -= OnPropertyChanged;
                this._property = value;
                // Clearing the property leaves both states unmarked and the toggle disabled.
                if (this._property == null)
                {
                    IsOnValue = false;
                    IsOffValue = false;
                    IsEnabled = false;
                    Color = Brushes.Transparent;
                    return;
                }

                _property.PropertyChanged += OnPropertyChanged;
                IsEnabled = true;
                // The index is read right away so the flags are correct before any change event.
                // With the defaults, index 1 gives on true and off false, and index 2 leaves both
                // false.
                int index = _property.CurrentIndex;
                IsOnValue = index == _onIndex;
                IsOffValue = index == _offIndex;
            }
        }
    }
}
