/*
 * Binds one typed camera property to the settings UI: it mirrors the property's value into
 * SettingsValue, range-checks edits before writing them, and records the prior value for undo.
 * Replacing Property hooks the property's change events, posts them to the UI thread to drive
 * OnCameraPropertyChanged, then rebuilds the range tooltip and support flags through
 * OnCameraPropertyReplaced. When a SettingsElement is given, a SettingsCameraProperty keeps stored
 * settings and access level in step: stored values flow in through SetValueFromDataEvent and live
 * values flow out through SelectedValue. Apply to all publishes the value on a shared synced event
 * that other instances pick up in ApplySyncedValue.
 */
using System;
using System.Windows.Input;
using CaptureEngine;
using CaptureEngine.Contract;
using Caliburn.Micro;
using EngineUtils;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using static iXFlight.EventGroups.UiConfigurationEventGroup;

namespace iXFlight.UiSettings.AllCamerasView.Settings;

/// <summary>
/// T must be comparable so SettingsValue can test edits against the property's minimum and maximum.
/// </summary>
class CameraSettingViewModel<T> : CameraSettingBase,
    ICameraPropertyFactoryDelegate<T>,
    ICameraPropertyNotFoundDelegate
    where T : IComparable<T>
{
    private SettingsElement _settingsElement;
    private ICameraProperty<T> _property;

    private T _undoValue;
    private bool _undoValueValid;
    private string _tooltip;

    /// <summary>
    /// property must not be null, because its PropertyName is read in the base call before the
    /// Property setter runs. Without a settingsElement no SettingsCameraProperty is created, so
    /// access-level changes and stored-value updates are ignored.
    /// </summary>
    public CameraSettingViewModel(ICameraProperty<T> property, string propertyId, bool isInGroup, 
        DataEvent<SyncedCameraProperty> syncedCameraProperty, SettingsElement settingsElement = null, 
        P1Infrastructure.DataEventStorage.DataEventStorage dataEventStorage = null,
        P1Infrastructure.DataEventStorage.DataEventStorage accessLevelStorage = null, string cameraId = "", string settingsGroupName = "") 
        : base(propertyId, property.PropertyName, isInGroup, syncedCameraProperty)
    {
        // Assigning through the setter runs the hook-up and replacement logic, including virtual
        // calls that reach subclass overrides before their constructors have finished.
        Property = property;
        _settingsElement = settingsElement;
        if (_settingsElement != null)
        {
            SettingsCameraProperty = new SettingsCameraProperty<T>(propertyId, property, _settingsElement, dataEventStorage, accessLevelStorage, cameraId, settingsGroupName);
            AccessLevelSetting = SettingsCameraProperty.AccessLevelSetting;
            _settingsElement.AccessLevelSetting = AccessLevelSetting;
            SettingsCameraProperty.OnChangeValue += SetValueFromDataEvent;
        }
    }

    public override void OnUndo()
    {
        // Only an undo value recorded through the Enter key path in TextBoxEnterUpdate makes undo
        // available, and it is consumed after one use.
        if (_undoValueValid)
        {
            _property.SetValue(_undoValue);
            _undoValueValid = false;
            NotifyOfPropertyChange(nameof(SettingsValue));
        }
    }

    public override void OnApplyToAll()
    {
        // Other instances sharing this event receive the value in ApplySyncedValue.
        _syncedCameraProperty.Data = new SyncedCameraProperty(PropertyId, Property.Value);
    }

    public override void ApplySyncedValue(SyncedCameraProperty syncedCameraProperty)
    {
        // Read-only properties and values for other property ids are ignored, and the value must
        // be a NamedValue of the same T to be applied.
        if (!Property.IsReadOnly && syncedCameraProperty.PropertyId == PropertyId)
        {
            if (syncedCameraProperty.Value is NamedValue<T> value)
            {
                // The previous value is saved here, but the valid flag is not set, so the undo
                // menu item stays as it was.
                _undoValue = Property.Value.Raw;
                Property.SetValue(value.Raw);
            }
        }
    }

    public override void OnChangeSettingLevel(int level)
    {
        if (_settingsElement != null)
        {
            SettingsCameraProperty.SetAccessLevel(level);
            _settingsElement.AccessLevelSetting = SettingsCameraProperty.AccessLevelSetting;
            AccessLevelSetting = SettingsCameraProperty.AccessLevelSetting;
        }
    }

    /// <summary>
    /// Stored values go through SettingsValue, so they get the same range check and undo capture as
    /// user edits.
    /// </summary>
    private void SetValueFromDataEvent(object sender, T value)
    {
        if (!Property.IsReadOnly)
            SettingsValue = value;
    }

    public ICameraProperty<T> Property
    {
        get => _property;
        private set
        {
            // Set returns false when the new value equals the current one, so reassigning the same
            // property adds no second hook.
            if (Set(ref _property, value, nameof(Property)))
            {
                if (value == null)
                {
                    Logger.LogInformation("Property is null!!!");
                }
                else
                {
                    // The handler receives the view model as @this instead of capturing it, and
                    // every notification is posted to the UI thread with BeginOnUIThread.
                    WeakEventHandler.PropertyChanged<ICameraProperty<T>, CameraSettingViewModel<T>>(value, this, (prop, @this, args) =>
                    {
                        if (args.PropertyName == nameof(value.Value))
                        {
                            Execute.BeginOnUIThread(() => @this.NotifyOfPropertyChange(nameof(SettingsValue)));
                        }

                        Execute.BeginOnUIThread(@this.OnCameraPropertyChanged);
                    });
                    // Runs once at once so dependent state reflects the new property before any
                    // change event arrives.
                    OnCameraPropertyChanged();
                }

                // For a range of 0 to 100 the tooltip reads "Valid range: [0;100]"; a disabled
                // property or an invalid range shows no tooltip.
                if (_property.IsEnabled && _property.Range.IsValid)
                    Tooltip = $"Valid range: [{_property.Range.MinValue};{_property.Range.MaxValue}]";
                else
                    Tooltip = null;
                OnCameraPropertyReplaced();
            }
        }
    }

    protected override void OnCameraPropertyReplaced()
    {
        // A property id of -1 marks the setting as unsupported.
        IsSupported = Property.PropertyId != -1;
        base.OnCameraPropertyReplaced();
        NotifyOfPropertyChange(nameof(IsUndoMenuItemEnabled));
        NotifyOfPropertyChange(nameof(IsApplyToAllMenuItemEnabled));
    }

    protected override void OnCameraPropertyChanged()
    {
        base.OnCameraPropertyChanged();
        NotifyOfPropertyChange(nameof(IsUndoMenuItemEnabled));
        NotifyOfPropertyChange(nameof(IsApplyToAllMenuItemEnabled));
        // Keeps the settings-side selected value equal to the camera's raw value.
        if (SettingsCameraProperty != null)
            SettingsCameraProperty.SelectedValue = Property.Value.Raw;
    }

    public void TextBoxEnterUpdate(ActionExecutionContext context)
    {
        // Only key events raised by a TextBox are handled; other sources or event types return at
        // once.
        if (!(context.EventArgs is System.Windows.Input.KeyEventArgs eventArgs)) return;
        if (!(context.Source is System.Windows.Controls.TextBox textBox)) return;
        switch (eventArgs.Key)
        {
            case System.Windows.Input.Key.Enter:
                {
                    var bindingExpression =
                        System.Windows.Data.BindingOperations.GetBindingExpression(textBox, System.Windows.Controls.TextBox.TextProperty);
                    if (bindingExpression != null)
                    {
                        // The undo value is recorded before the text is pushed, because the push
                        // may write a new property value through SettingsValue.
                        UndoValue = _property.Value.Raw;
                        bindingExpression.UpdateSource(); // simulates lost focus
                    }
                }
                break;
            case System.Windows.Input.Key.Escape:
                // Re-raising the change makes the binding read the current value again, replacing
                // the typed text.
                NotifyOfPropertyChange(nameof(SettingsValue));
                break;
        }
    }

    public virtual string Tooltip
    {
        get => _tooltip;
        set => Set(ref _tooltip, value, nameof(Tooltip));
    }

    public T SettingsValue
    {
        // A disabled property reads as default(T), such as 0 for numbers or null for strings.
        get => _property.IsEnabled ? _property.Value.Raw : default(T);
        set
        {
            // Bounds are inclusive: with range [0;100], 100 is written and 150 is not, and with an
            // invalid range nothing is written.
            if (_property.Range.IsValid && _property.Range.MinValue.CompareTo(value) <= 0 &&
                _property.Range.MaxValue.CompareTo(value) >= 0)
            {
                _undoValue = _property.Value.Raw;
                _property.SetValue(value);
            }
            // Raised even when the edit is rejected, so the view returns to the property's actual
            // value.
            NotifyOfPropertyChange(nameof(SettingsValue));
        }
    }

    public void NotFound(int id) => Logger.LogDebug($"Property not found {id}");

    /// <summary>
    /// Factory callback that swaps in a newly resolved property through the Property setter.
    /// </summary>
    public virtual void Perform(ICameraProperty<T> property)
    {
        Property = property;
    }

    public virtual void Perform(ISelectableCameraProperty<T> property)
    {
        // In this class a selectable property is rejected with NotImplementedException.
        throw new NotImplementedException("Camera property is not a Selectable Camera Value property.");
    }

    public bool IsUndoMenuItemEnabled
    {
        get
        {
            // Undo needs a recorded value, an enabled property and a writable property.
            bool isUndoMenuItemEnabled = _undoValueValid && _property.IsEnabled && Property.IsReadOnly ==
false;
            return isUndoMenuItemEnabled;
        }
    }

    public bool IsApplyToAllMenuItemEnabled=> _property.IsEnabled && !Property.IsReadOnly;

    public SettingsCameraProperty<T> SettingsCameraProperty { get; }

    /// <summary>
    /// Assigning here is the only place where the undo flag becomes set.
    /// </summary>
    private T UndoValue
    {
        get => _undoValue;
        set
        {
            _undoValue = value;
            _undoValueValid = true;
        }
    }
}
