/*
 * View model that puts a numeric data object into a settings view as text, slider value and step
 * buttons, with reset to default, one-step undo and access level. Each edit path stores the prior
 * text in _previous before writing, so a single undo can restore it. During a slider drag only the
 * drag start stores it, so undo returns to the value before the drag. Data event signals re-raise
 * the bound properties and pick up access level changes, and slider visibility also depends on the
 * view's width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using iXFlight.EventGroups;
using static iXFlight.EventGroups.UiConfigurationEventGroup;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;

namespace iXFlight.UiSettings.DataObjectSettings
{
  internal class SettingsNumericViewModel<T> : SettingsDataObjectBase<SettingsNumericView>
  {
    private INumericDataObject<T> _dataObject;
    /// <summary>
    /// Text of the value before the last edit; null means there is nothing to undo.
    /// </summary>
    private string _previous;
    private bool _draggingInProgress;
    /// <summary>
    /// Fallback width breakpoint, replaced whenever IsSliderVisible finds a double resource.
    /// </summary>
    private double _minWidth = 950;
    private DataEvent<SettingAccessLevels> _levelEvent;
    private bool _minMaxIsVisible = true;

    public SettingsNumericViewModel(INumericDataObject<T> dataObject)
      : base(dataObject.DataEventBase)
    {
      _dataObject = dataObject;

      Title = SettingsName;

      // The cast yields null for a data event that is not a SettingsDataEvent<T>; then no access
      // level is followed or set.
      dynamic settings = dataObject.DataEventBase as SettingsDataEvent<T>;
      if (settings != null)
      {
        _levelEvent = settings.AccessLevelEvent;
        _levelEvent.Subscribe(DataEventHandler);
        AccessLevelSetting = settings.Level;
      }
    }


    protected override void DataEventSignalled()
    {
      NotifyOfPropertyChange(nameof(SettingsValue));
      NotifyOfPropertyChange(nameof(SliderValue));
      NotifyOfPropertyChange(nameof(IsDecreaseEnabled));
      NotifyOfPropertyChange(nameof(IsIncreaseEnabled));
      
      // _levelEvent is set only when the data event is a SettingsDataEvent<T>; a plain data event,
      // such as the trigger interval's, has no access level to follow.
      if (_levelEvent != null && AccessLevelSetting != _levelEvent.Data)
      {
        AccessLevelSetting = _levelEvent.Data;
      }
    }

    public override void OnSetToDefault()
    {
      _previous = _dataObject.ValueAsString;
      IsUndoMenuItemEnabled = true;
      _dataObject.DataEventBase.SetToDefault();
      HasValueChanged();
    }

    /// <summary>
    /// Undo covers only one step: _previous is cleared, so a second undo does nothing until another
    /// edit stores a value.
    /// </summary>
    public override void OnUndo()
    {
      if (_previous == null)
      {
        return;
      }

      _dataObject.ValueAsString = _previous;
      _previous = null;
      IsUndoMenuItemEnabled = false;
      NotifyOfPropertyChange(() => SettingsValue);
    }

    public override void OnChangeSettingLevel(int level)
    {
      dynamic settings = _dataObject.DataEventBase as SettingsDataEvent<T>;
      if (settings != null)
      {
        settings.Level = (SettingAccessLevels) level;
        AccessLevelSetting = settings.Level;
      }
    }

    public void OnSizeChanged(EventArgs e)
    {
      if (e is not SizeChangedEventArgs)
      {
        return;
      }

      NotifyOfPropertyChange(() => IsSliderVisible);
    }

    public void OnLoaded()
    {
      NotifyOfPropertyChange(() => IsSliderVisible);
    }

    /// <summary>
    /// Uses a fixed margin of one, not StepValue: with MaxValue 10, a value of 9 is enabled (10 is
    /// not above 10), while 9.5 is disabled (10.5).
    /// </summary>
    public bool IsIncreaseEnabled => (dynamic)SliderValue + 1 > MaxValue ? false : true;
    public void Increase()
    {
      // dynamic lets the generic T take part in arithmetic, resolved at run time. The result is
      // clamped: value 8, step 5, max 10 gives 13, not below 10, so 10.
      dynamic value = SliderValue;
      dynamic max = MaxValue;
      if (value + StepValue < max)
      {
        SliderValue = value + StepValue;
      }
      else
      {
        SliderValue = max;
      }
    }

    public bool IsDecreaseEnabled => (dynamic)SliderValue - 1 < MinValue ? false : true;
    public void Decrease()
    {
      // Clamped the same way at the low end: value 3, step 5, min 0 fails 3 > 5, so the value
      // becomes 0.
      dynamic value = SliderValue;
      dynamic min = MinValue;
      if (value > min + StepValue)
      {
        SliderValue = value - StepValue;
      }
      else
      {
        SliderValue = min;
      }
    }

    /// <summary>
    /// Only ever sets HasChanged to true. After a reset whose default equals the prior text,
    /// nothing is flagged.
    /// </summary>
    public void HasValueChanged()
    {
      if (_previous != _dataObject.ValueAsString)
      {
        HasChanged = true;
      }
    }

    public string SettingsName => _dataObject.Name;

    public virtual string SettingsValue
    {
      get { return _dataObject.ValueAsString; }
      set
      {
        // Skipped while dragging, so _previous keeps the value stored by OnSliderDragStarted.
        if (!_draggingInProgress)
        {
          _previous = _dataObject.ValueAsString;
          IsUndoMenuItemEnabled = true;
        }

        _dataObject.ValueAsString = value;
        HasValueChanged();
      }
    }

    public T MaxValue => _dataObject.MaxValue;

    public T MinValue => _dataObject.MinValue;

    public T StepValue => _dataObject.StepValue;

    public override bool HideSliderSettings
    {
      get => base.HideSliderSettings;
      set
      {
        base.HideSliderSettings = value;
        // Re-shows the min/max range, and through MinMaxIsVisible the unit, whatever value is
        // given.
        MinMaxIsVisible = true;
      }
    }

    public override bool IsSliderVisible
    {
      get
      {
        // Looked up on every read. A resource that is not a double logs a warning and keeps the
        // last width.
        var widthbreakpoint = Application.Current.TryFindResource("SettingShowSliderBreakPointWidth");
        if (widthbreakpoint != null)
        {
          var point =  widthbreakpoint as double?;
          if (point != null)
          {
            _minWidth = point.Value;
          }
          else
          {
            Logger.LogWarning("Cannot calculate slider width breakpoint");
          }
        }

        return (HideSliderSettings == false) && base.IsSliderVisible && Width >= _minWidth;
      }
      set => base.IsSliderVisible = value;
    }

    public T SliderValue
    {
      get { return _dataObject.Value; }
      set
      {
        if (!_draggingInProgress)
        {
          _previous = _dataObject.ValueAsString;
          IsUndoMenuItemEnabled = true;
        }

        _dataObject.Value = value;
        HasValueChanged();
      }
    }

    public void OnTouchDown(object sender, TouchEventArgs e)
    {
      // Marking the routed touch event handled keeps normal handlers further along its route from
      // acting on it.
      e.Handled = true;
    }

    public void OnSliderDragStarted()
    {
      _draggingInProgress = true;
      _previous = _dataObject.ValueAsString;
      IsUndoMenuItemEnabled = true;
    }

    public void OnSliderDragCompleted()
    {
      _draggingInProgress = false;
    }

    /// <summary>
    /// For example, "[0-100]". A negative minimum shows as "[-5-10]".
    /// </summary>
    public string MinMax => "[" + MinValue + "-" + MaxValue + "]";

    public bool MinMaxIsVisible
    {
      get { return _minMaxIsVisible; }
      set
      {
        Set(ref _minMaxIsVisible, value);
        UnitIsVisible = true;
      }
    }

    public override bool GroupIsEnabled
    {
      get => base.GroupIsEnabled;
      set
      {
        base.GroupIsEnabled = value;
        // Re-raises the value and button properties so the bindings re-evaluate for the new
        // enabled state.
        DataEventSignalled();
      }
    }
  }
}
