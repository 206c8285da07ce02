/*
 * Shows a long-valued selectable camera setting as an on/off switch when two callbacks find an on
 * index and an off index in the value list; otherwise it falls back to the list. Both indices are
 * recomputed on every property change or replacement. The slider's 0 and 1 map to selecting the
 * off and on indices through the base SelectedIndex.
 */
using Caliburn.Micro;
using CaptureEngine.Contract;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using System;
using System.Windows.Controls;
using D = System.Diagnostics;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    internal class SelectableCameraSettingWithSwitchViewModel : SelectableCameraSettingViewModel<long>
    {
        private string _onValueString;
        private string _offValueString;
        /// <summary>
        /// Each callback returns an index into the property's value list, or -1 when that value is
        /// absent.
        /// </summary>
        private readonly Func<ISelectableCameraProperty<long>, int> _getOnIndex;
        private readonly Func<ISelectableCameraProperty<long>, int> _getOffIndex;

        public string SliderOnText { get; private set; } = "On";
        public string SliderOffText { get; private set; } = "Off";
        private int _offIndex = -1;
        private int _onIndex = -1;

        /// <summary>
        /// No settings element is passed to the base, so this setting has no settings mirror.
        /// </summary>
        public SelectableCameraSettingWithSwitchViewModel(ISelectableCameraProperty<long> property, string propertyId, bool isInGroup, DataEvent<SyncedCameraProperty> syncedCameraProperty, SelectableCameraSettingWithSwitchViewModelArgs args) : base(property, propertyId, isInGroup, syncedCameraProperty)
        {
            this._onValueString = args.OnValueString;
            this._offValueString = args.OffValueString;
            this._getOnIndex = args.GetOnIndex;
            this._getOffIndex = args.GetOffIndex;
            SliderOffText = this._offValueString;
            SliderOnText = this._onValueString;
            // The base constructor already ran the overridden hooks while these fields were still
            // null, so the indices are computed here for the first time.
            this.OnCameraPropertyChanged();
        }

        protected override void OnCameraPropertyChanged()
        {
            // Guards the call made from the base constructor before the callbacks are assigned.
            if (_getOnIndex is null || _getOffIndex is null)
            {
                return;
            }

            this._onIndex = _getOnIndex(Property);
            this._offIndex = _getOffIndex(Property);
            // The switch needs both values, for example on=3 and off=-1 gives the list.
            ShowSwitch = this._onIndex != -1 && this._offIndex != -1;
            NotifyOfPropertyChange(nameof(IsOnValue));
            NotifyOfPropertyChange(nameof(IsOffValue));
            NotifyOfPropertyChange(nameof(IsUndefinedValue));
            NotifyOfPropertyChange(nameof(ShowSwitch));
            NotifyOfPropertyChange(nameof(ShowDropDown));
            NotifyOfPropertyChange(nameof(SliderValue));
        }

        /// <summary>
        /// Does not call the base versions; only the switch-related notifications in
        /// OnCameraPropertyChanged are raised.
        /// </summary>
        protected override void OnCameraPropertyReplaced()
        {
            this.OnCameraPropertyChanged();
        }

        public double SliderValue
        {
            get
            {
                // Undefined values also report 0, so the switch shows the off position for them.
                if (IsOnValue)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }

            }
            set
            {
                // Only exactly 0 or 1 selects anything; for example, 0.5 changes nothing.
                if(value == 0)
                {
                    this.SelectedIndex = this._offIndex;
                }
                else if (value == 1)
                {
                    this.SelectedIndex = this._onIndex;
                }
            }
        }

        /// <summary>
        /// SliderOnText is copied only in the constructor, so setting this later does not change
        /// the slider label.
        /// </summary>
        public string OnValueString
        {
            get
            {
                return this._onValueString;
            }
            set
            {
                Set(ref this._onValueString, value);
            }
        }
        public string OffValueString
        {
            get
            {
                return this._offValueString;
            }
            set
            {
                Set(ref this._offValueString, value);
            }
        }

        public bool IsOnValue
        {
            get
            {
                return Property.CurrentIndex == _onIndex;
            }
        }
        public bool IsOffValue
        {
            get
            {
                return Property.CurrentIndex == _offIndex;
            }
        }
        public bool IsUndefinedValue
        {
            get
            {
                // True when the current index matches neither the on index nor the off index.
                return !IsOnValue && !IsOffValue;
            }
        }
        public bool ShowSwitch { get; private set; }
        public bool ShowDropDown
        {
            get
            {
                return !ShowSwitch;
            }
        }
    }
}
