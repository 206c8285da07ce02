using iXFlight.EventGroups;
using iXFlight.UiSettings.DataObjectSettings;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static iXFlight.EventGroups.UiConfigurationEventGroup;

namespace iXFlight.UiSettings.DataObjectSettings
{
    /// <summary>
    /// The SettingsConvertedNumericViewModel provides an ‘interface’ between the SettingsConvertedNumericView and the underlying data.
    /// (SettingsConvertedNumericViewModel inherits from SettingsDataObjectBase with a type 
    /// argument specifying the SettingsConvertedNumericView XAML.) 
    /// In accordance with the MVVM principle, the ‘view’ is decoupled from the underlying data and, 
    /// hence, can be changed without impacting the underlying data.
    /// </summary>
    /// <typeparam name="TP">
    /// Represents the presentation data type - this will be the same as the underlying when the converter performs no conversion.
    /// </typeparam>
    /// <typeparam name="TU">
    /// Represents the underlying data type - this will be the same as the presentation when the converter performs no conversion.
    /// </typeparam>
    internal class SettingsConvertedNumericViewModel<TP, TU> : SettingsDataObjectBase<SettingsConvertedNumericView> where TU : struct
    {
        /// <summary>
        /// The underlying numeric data.
        /// </summary>
        private INumericDataObject<TU> _dataObject;
        /// <summary>
        /// The class that will be used to convert to and from presentation units and the underlying data.
        /// </summary>
        private ValueConverter<TP, TU> _converter;
        /// <summary>
        /// Used to facilitate undo functionality.
        /// </summary>
        private TU? _previous;

        /// <summary>
        /// Distinguishes whether the user’s drag of the slider has started.
        /// </summary>
        private bool _draggingInProgress = false;

        /// <summary>
        /// The minimum window width at which to show sliders. Defaults to 950.
        /// This can be overridden by the resource "SettingShowSliderBreakPointWidth" 
        /// being defined in an app resource file.
        /// </summary>
        private double _minWidth = 950;

        /// <summary>
        /// The event group listener for the ‘show advanced settings’ events.
        /// </summary>
        private DataEvent<SettingAccessLevels> _levelEvent;

        /// <summary>
        /// Initializes an instance of SettingsConvertedNumericViewModel for a data event.
        /// </summary>
        /// <param name="dataObject">The underlying data object.</param>
        /// <param name="converter">The converter that will handle conversions between the presentation and the underlying data.</param>
        public SettingsConvertedNumericViewModel(INumericDataObject<TU> dataObject, ValueConverter<TP, TU> converter):
            base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;
            _converter = converter;

            Title = SettingsName;

            // Access-level tracking exists only when the data event is a SettingsDataEvent<TU>
            // (it holds the underlying value); otherwise _levelEvent stays null.
            if (_dataObject.DataEventBase is SettingsDataEvent<TU> settingsDataEvent)
            {
                _levelEvent = settingsDataEvent.AccessLevelEvent;
                _levelEvent.Subscribe(DataEventHandler);

                AccessLevelSetting = settingsDataEvent.Level;
            }
        }

        /// <summary>
        /// Handles the data event and, in particular, decides what needs to be notified of a change to the property
        /// set e.g. <c>SettingsValue</c>, <c>SliderValue</c>, <c>IsDecreaseEnabled</c> and <c>IsIncreaseEnabled</c>.
        /// </summary>
        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange(nameof(SettingsValue));
            NotifyOfPropertyChange(nameof(SliderValue));
            NotifyOfPropertyChange(nameof(IsDecreaseEnabled));
            NotifyOfPropertyChange(nameof(IsIncreaseEnabled));

            // _levelEvent is read without a null check, so this handler assumes the data event was
            // a SettingsDataEvent<TU>.
            if (AccessLevelSetting != _levelEvent.Data)
            {
                AccessLevelSetting = _levelEvent.Data;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the spinner ‘Increase’ button is enabled.
        /// </summary>
        public bool IsIncreaseEnabled
        {
            get
            {
                // dynamic dispatch resolves + and > at run time against the actual TP, so this
                // works for any numeric presentation type but throws at run time if TP has no such
                // operators.
                dynamic value = SliderValue;
                dynamic max = MaxValue;
                // The button is disabled once a whole StepValue no longer fits below the maximum.
                return value + StepValue > max ? false : true;
            }
        }

        /// <summary>
        /// Increases the underlying data value by the step size.
        /// The result is limited to the maximum value.
        /// </summary>
        public void Increase()
        {
            dynamic value = SliderValue;
            dynamic max = MaxValue;
            // Clamping keeps the result at or below the maximum: with value 8, step 5 and max 10,
            // 13 is not below 10, so the value becomes exactly 10.
            if (value + StepValue < max)
                SliderValue = (TP)(value + StepValue);
            else
                SliderValue = (TP)max;
        }

        /// <summary>
        /// Gets a value indicating whether the spinner ‘Decrease’ button is enabled.
        /// </summary>
        public bool IsDecreaseEnabled
        {
            get
            {
                dynamic value = SliderValue;
                dynamic min = MinValue;
                // As with the increase button, a whole StepValue must fit above the minimum.
                return value - StepValue < min ? false : true;
            }
        }

        /// <summary>
        /// Decreases the underlying data value by the step size.
        /// The result is limited to the minimum value.
        /// </summary>
        public void Decrease()
        {
            dynamic value = SliderValue;
            dynamic min = MinValue;
            // Mirrors Increase: with value 3, step 5 and min 0, 3 is not above 5, so the value is
            // clamped to exactly 0.
            if (value > min + StepValue)
                SliderValue = (TP)(value - StepValue);
            else
                SliderValue = (TP)min;
        }

        /// <summary>
        /// Determines whether the data has been changed since the show settings process was invoked.
        /// </summary>
        public void HasValueChanged()
        {
            // _previous must have been set first; every caller here assigns it before calling,
            // otherwise Value on a null nullable throws InvalidOperationException.
            if (_previous.Value.Equals(_dataObject.Value) != true)
            {
                // The flag is only ever set here, never cleared, so undoing back to the original
                // value leaves HasChanged true.
                HasChanged = true;
            }
        }

        /// <summary>
        /// The name of the underlying setting.
        /// </summary>
        public string SettingsName => _dataObject.Name;

        /// <summary>
        /// The value that will be displayed in the control.
        /// This property facilitates represents the ‘presentation string’ for the underlying settings value.
        /// The underlying value is converted first into the presentation units and then converted into
        /// the presentation string representation.
        /// 
        /// For example, if the 'value converter' is ‘angle 0 to 360 to 0 to 2 Pi'‘ and the underlying value is 2.1239, then
        /// the presentation value will be 121.187 and the control will display ‘121.2°’ (depending on settings units/precision).
        /// </summary>
        public virtual string SettingsValue
        {
            get => _converter.ToPresentationString(_converter.ToPresentation(_dataObject.Value));
            set
            {
                // The undo snapshot is taken before parsing, so even input that fails to parse
                // replaces the previous undo value with the current one.
                _previous = _dataObject.Value;
                IsUndoMenuItemEnabled = true;

                double doubleTry;
                // The text must parse as a double before the converter sees it; other text leaves
                // the stored value unchanged, and the notification below redisplays the stored
                // value in place of what was typed.
                if (double.TryParse(value, out doubleTry) == true)
                {
                    // The string goes through the converter rather than using doubleTry, so unit
                    // conversion and any converter formatting rules still apply.
                    TP pvalue = _converter.ToPresentationFromString(value);
                    TU uvalue = _converter.ToUnderlying(pvalue);
                    _dataObject.Value = uvalue;
                }

                NotifyOfPropertyChange(nameof(SettingsValue));
                this.HasValueChanged();
            }
        }

        /// <summary>
        /// The maximum value that this setting can have.
        /// </summary>
        public TP MaxValue => _converter.ToPresentation(_dataObject.MaxValue);

        /// <summary>
        /// The minimum value that this setting can have.
        /// </summary>
        public TP MinValue => _converter.ToPresentation(_dataObject.MinValue);

        /// <summary>
        /// The amount by which to step the value when it is increased or decreased.
        /// </summary>
        public TP StepValue => _converter.ToPresentation(_dataObject.StepValue);

        /// <summary>
        /// Whether to hide slider settings.
        /// A slider is visible when <c>HideSliderSettings==false</c>, <c>IsSliderVisible==true</c> and the <c>SettingsConvertedNumericView</c>‘s
        /// <c>SizeChanged</c> event is triggered and the new width of the area into which the control is placed meets 
        /// or exceeds a minimum width given by the <c>SettingShowSliderBreakPointWidth</c> resource; if it does not exist, a default 
        /// settings of 950 is used.
        /// </summary>
        public override bool HideSliderSettings
        {
            get => base.HideSliderSettings;
            set => base.HideSliderSettings = value;
        }

        /// <summary>
        /// Whether to show slider settings.
        /// A slider is visible when <c>HideSliderSettings==false</c>, <c>IsSliderVisible==true</c> and the <c>SettingsConvertedNumericView</c>‘s
        /// <c>SizeChanged</c> event is triggered and the new width of the area into which the control is placed meets 
        /// or exceeds a minimum width given by the <c>SettingShowSliderBreakPointWidth</c> resource; if it does not exist, a default 
        /// settings of 950 is used.
        /// </summary>
        public override bool IsSliderVisible {
            get
            {
                // Note that the slider’s visibility is actually bound to this property (which, in turn, 
                // is bound to a converter so that visibility is either collapsed or visible).

                // The rule is that the slider is initially hidden due to the SizeChanged call up with the data 
                // context changing. Therefore, we have to ensure that the property change is raised when
                // the window size changes. See the OnSizeChanged method.

                var result = Application.Current.TryFindResource("SettingShowSliderBreakPointWidth");
                // The resource is looked up on every read, so a changed application resource takes
                // effect the next time visibility is re-evaluated; if it is absent, the last value
                // of _minWidth, initially 950, is kept.
                if (result != null)
                {
                    // Only a boxed double is accepted; an integer resource such as 900 is not
                    // converted and produces the warning instead.
                    if (result is double)
                    {
                        _minWidth = (double)result;
                    }
                    else
                    {
                        Logger.LogWarning("Cannot calculate slider width breakpoint");
                    }
                }
                return !HideSliderSettings && base.IsSliderVisible && Width >= _minWidth; }
            set => base.IsSliderVisible = value;
        }

        /// <summary>
        /// The setting value as expressed in presentation units.
        /// Use <c>SettingsValue</c> for moving between presentation units and underlying data.
        /// </summary>
        public TP SliderValue
        {
            get => _converter.ToPresentation(_dataObject.Value);
            set
            {
                // While dragging, the snapshot taken in OnSliderDragStarted is kept, so a single
                // undo restores the value from before the whole drag rather than from the last
                // intermediate tick.
                if (_draggingInProgress != true)
                {
                    _previous = _dataObject.Value;
                    IsUndoMenuItemEnabled = true;
                }
                // Every slider change is written straight to the data object, so each drag tick
                // updates the underlying setting.
                TU uvalue = _converter.ToUnderlying(value);
                _dataObject.Value = uvalue;
                this.HasValueChanged();
            }
        }

        /// <summary>
        /// Handles touch screen interactions by setting <c>Handled</c> to <c>True</c>.
        /// </summary>
        /// <param name="sender">The slider.</param>
        /// <param name="e">The touch event parameters.</param>
        public void OnTouchDown(object sender, TouchEventArgs e)
        {
            // Marking touch as handled stops the touch from being routed further; the slider is
            // then driven by the promoted mouse events.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the ‘drag about to commence’ for the slider.
        /// Stores the current underlying setting value for future use as an ‘undo buffer’.
        /// </summary>
        public void OnSliderDragStarted()
        {
            // This is set before the snapshot so that SliderValue updates during the drag do not
            // overwrite it.
            _draggingInProgress = true;

            _previous = _dataObject.Value;
            IsUndoMenuItemEnabled = true;
        }

        /// <summary>
        /// Called when the slider drag is complete.
        /// </summary>
        public void OnSliderDragCompleted()
        {
            _draggingInProgress = false;
        }
       
        /// <summary>
        /// Gets or sets the unit of measure.
        /// </summary>
        public override string Unit {
            get
            {
                return base.Unit;
            }
            set
            {
                base.Unit = value;
                // A unit change alters the presentation of the same stored value, so the value,
                // slider and button states are refreshed along with the range and step.
                DataEventSignalled();

                NotifyOfPropertyChange(nameof(MaxValue));
                NotifyOfPropertyChange(nameof(MinValue));
                NotifyOfPropertyChange(nameof(StepValue));
            }
        }

        /// <summary>
        /// Sets the underlying data event to its default.
        /// </summary>
        public override void OnSetToDefault()
        {
            _previous = _dataObject.Value;
            IsUndoMenuItemEnabled = true;

            // The reset goes through the data event rather than assigning Value, so it uses the
            // event's own default.
            _dataObject.DataEventBase.SetToDefault();

            this.HasValueChanged();
        }

        /// <summary>
        /// Reverts the change made to the underlying data.
        /// </summary>
        public override void OnUndo()
        {
            // Undo works only once per change: after a restore _previous is cleared, so a second
            // undo does nothing until a new edit is made.
            if (_previous.HasValue == false)
            {
                return;
            }
            _dataObject.Value = _previous.Value;
            _previous = null;
            IsUndoMenuItemEnabled = false;

            // SliderValue and the button states are not notified here; they are refreshed only if
            // the data event itself signals the change.
            NotifyOfPropertyChange(nameof(SettingsValue));
        }

        /// <summary>
        /// Change a setting’s access level.
        /// </summary>
        /// <param name="level">The new setting’s level (not scenario level).</param>
        public override void OnChangeSettingLevel(int level)
        {
            if (_dataObject.DataEventBase is SettingsDataEvent<TU> settingsDataEvent)
            {
                // The int is cast without range checking, so a value outside the enum is stored as
                // it is.
                settingsDataEvent.Level = (SettingAccessLevels)level;

                AccessLevelSetting = settingsDataEvent.Level;
            }
        }

        /// <summary>
        /// Accessed from the View when the view changes size.
        /// </summary>
        /// <param name="e">The event parameters.</param>
        public void OnSizeChanged(EventArgs e)
        {
            // Only a real SizeChangedEventArgs triggers re-evaluation, so Width has been updated
            // before visibility is recalculated.
            if (e is SizeChangedEventArgs eventArgs)
            {
                // See the comment on the IsSliderVisible property.
                NotifyOfPropertyChange(() => IsSliderVisible);
            }
        }

        /// <summary>
        /// Visibility is re-evaluated on load because the first evaluation can happen before a
        /// width is known, which hides the slider.
        /// </summary>
        public void OnLoaded()
        {
            // See the comment on the IsSliderVisible property.
            NotifyOfPropertyChange(() => IsSliderVisible);
        }
    }
}
