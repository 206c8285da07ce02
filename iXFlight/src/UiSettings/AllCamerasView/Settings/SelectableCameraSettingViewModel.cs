/*
 * Presents a camera property with a fixed list of values as a selectable list, exposing Values,
 * SelectedIndex and enabled flags. Property change events are posted to the UI thread and re-raise
 * the bound properties. When a settings element is given, a settings mirror records the selected
 * value and access level, and stored-value changes flow back through SetValueFromDataEvent. Undo
 * remembers the index before the last selection. Apply-to-all publishes the value on the shared
 * synced event, and ApplySyncedValue receives it, matching by presentation string.
 */
using CaptureEngine.Contract;
using Caliburn.Micro;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using EngineUtils;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Execute = Caliburn.Micro.Execute;
using DialogResult = P1WindowsFoundation.Views.UiUtils.PopupResult;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    internal class SelectableCameraSettingViewModel<T> : CameraSettingBase, ICameraPropertyFactoryDelegate<T>, ICameraPropertyNotFoundDelegate
    {
        /// <summary>
        /// Backing field for Property; replaced through the setter, including via Perform from the
        /// property factory.
        /// </summary>
        ISelectableCameraProperty<T> _property;
        private SettingsElement _settingsElement;
        /// <summary>
        /// -1 means there is nothing to undo; every SelectedIndex write stores the previous index
        /// here.
        /// </summary>
        private int _undoIndex = -1;

        /// <summary>
        /// property must be non-null because the base call reads its PropertyName.
        /// </summary>
        public SelectableCameraSettingViewModel(ISelectableCameraProperty<T> property, string propertyId, bool isInGroup, DataEvent<SyncedCameraProperty> syncedCameraProperty, SettingsElement settingsElement = null, P1Infrastructure.DataEventStorage.DataEventStorage dataEventStorage = null, P1Infrastructure.DataEventStorage.DataEventStorage accessLevelStorage = null, string cameraId = "", string settingsGroupName = "") : base(propertyId, property.PropertyName, isInGroup, syncedCameraProperty)
        {
            this.Property = property;
            this._settingsElement = settingsElement;

            // Without a settings element, SettingsSelectableCameraProperty stays null, and
            // access-level and value mirroring are skipped.
            if (this._settingsElement is not null)
            {
                SettingsSelectableCameraProperty = new(propertyId, property, this._settingsElement, dataEventStorage, accessLevelStorage, cameraId, settingsGroupName);
                AccessLevelSetting = SettingsSelectableCameraProperty.AccessLevelSetting;
                // Keeps the element's access level equal to the one the mirror resolved, so
                // OnChangeSettingLevel compares against the same value.
                this._settingsElement.AccessLevelSetting = AccessLevelSetting;

                // Values changed through the stored data event come back here and are applied as a
                // selection.
                this.SettingsSelectableCameraProperty.OnChangeValue += SetValueFromDataEvent;
            }

        }

        public ISelectableCameraProperty<T> Property
        {
            get
            {
                return _property;
            }
            private set
            {
                // Set returns false when the same value is assigned again, so no second
                // subscription or refresh happens.
                if (Set(ref _property, value))
                {
                    if (value is null)
                    {
                        P1Infrastructure.Logging.Logger.LogInformation("Property is null!!!");
                    }
                    else
                    {
                        // A CurrentIndex change raises SelectedIndex. Every change also posts
                        // OnCameraPropertyChanged, so these refreshes run later on the UI thread
                        // rather than inside the event.
                        WeakEventHandler.PropertyChanged(value, this, (prop, @this, args) =>
                        {
                            if (args.PropertyName == "CurrentIndex")
                            {
                                Execute.BeginOnUIThread(() =>
                                {
                                    @this.NotifyOfPropertyChange(nameof(@this.SelectedIndex));
                                });
                            }

                            Execute.BeginOnUIThread(@this.OnCameraPropertyChanged);
                        });
                        // Refreshes once immediately so bindings reflect the new property without
                        // waiting for an event.
                        OnCameraPropertyChanged();
                    }

                    NotifyOfPropertyChange("SelectedIndex");
                    // Runs after each actual replacement, after the change refresh above.
                    OnCameraPropertyReplaced();
                }
            }
        }

        protected override void OnCameraPropertyReplaced()
        {
            // PropertyId -1 marks a property the camera does not support. Only supported ones are
            // handed to the settings mirror.
            IsSupported = Property.PropertyId != -1;
            base.OnCameraPropertyReplaced();
            NotifyOfPropertyChange(nameof(IsUndoMenuItemEnabled));
            NotifyOfPropertyChange(nameof(IsApplyToAllMenuItemEnabled));
            if (IsSupported && this.SettingsSelectableCameraProperty is not null)
            {
                SettingsSelectableCameraProperty.SelectableCameraProperty = Property;
            }
        }

        protected override void OnCameraPropertyChanged()
        {
            base.OnCameraPropertyChanged();
            NotifyOfPropertyChange(nameof(IsUndoMenuItemEnabled));
            NotifyOfPropertyChange(nameof(IsApplyToAllMenuItemEnabled));
            NotifyOfPropertyChange(nameof(SelectedIndex));
            NotifyOfPropertyChange(nameof(Values));
            NotifyOfPropertyChange(nameof(IsEnabled));
            if (this.SettingsSelectableCameraProperty is not null)
            {
                // Pushes the raw value to the mirror on every change, keeping stored state equal
                // to the camera.
                SettingsSelectableCameraProperty.SelectedValue = Property.Value.Raw;
            }
        }

        /// <summary>
        /// Setting SelectedIndex also overwrites _undoIndex with the current index, so undo
        /// toggles. For example, from index 2, select 5 (undo=2); undo selects 2 (undo=5); undo
        /// again selects 5.
        /// </summary>
        public override void OnUndo()
        {
            this.SelectedIndex = _undoIndex;
        }

        public override void OnApplyToAll()
        {
            // Other settings sharing this event receive the value through ApplySyncedValue.
            _syncedCameraProperty.Data = new SyncedCameraProperty(this.PropertyId, Property.Value);
        }

        /// <summary>
        /// Ignored when read-only, when the id differs, or when the value is not a
        /// NamedValue&lt;T&gt;. The first entry with an equal presentation string is selected; if
        /// none matches, only a debug line is logged.
        /// </summary>
        public override void ApplySyncedValue(SyncedCameraProperty syncedCameraProperty)
        {
            if (!Property.IsReadOnly)
            {
                if (syncedCameraProperty.PropertyId == PropertyId)
                {
                    if (syncedCameraProperty.Value is NamedValue<T> syncedValue)
                    {
                        for (int i = 0; i < Property.Values.Count; i++)
                        {
                            if (Property.Values[i].PresentationString == syncedValue.PresentationString)
                            {
                                // Going through SelectedIndex records an undo index, so a synced
                                // change can be undone.
                                this.SelectedIndex = i;
                                return;
                            }
                        }
                        P1Infrastructure.Logging.Logger.LogDebug($"Selectable ApplySyncedValue: we didnt find the wanted value in the list {syncedValue.PresentationString}");
                    }
                }

            }
        }

        /// <summary>
        /// level is compared as an int against the element's level. When it differs, the mirror
        /// sets it, and the level the mirror ends up with is copied to both the element and this
        /// view model.
        /// </summary>
        public override void OnChangeSettingLevel(int level)
        {
            if (_settingsElement is not null)
            {
                if ((int)this._settingsElement.AccessLevelSetting != level)
                {
                    SettingsSelectableCameraProperty.SetAccessLevel(level);
                    _settingsElement.AccessLevelSetting = SettingsSelectableCameraProperty.AccessLevelSetting;
                    AccessLevelSetting = SettingsSelectableCameraProperty.AccessLevelSetting;
                }
            }
        }

        /// <summary>
        /// Selects the first value whose Raw equals the stored value. A value missing from the
        /// list, or a read-only property, leaves the selection unchanged without logging.
        /// </summary>
        void SetValueFromDataEvent(object sender, T value)
        {
            if (!Property.IsReadOnly)
            {
                for (int i = 0; i < Property.Values.Count; i++)
                {
                    if (Property.Values[i].Raw.Equals(value))
                    {
                        this.SelectedIndex = i;
                        return;
                    }
                }
            }

        }

        public void NotFound(int id)
        {
            P1Infrastructure.Logging.Logger.LogDebug($"Property not found {id}");
        }

        #region ICameraPropertyFactoryDelegate Implementation
        /// <summary>
        /// The factory calls one of the two Perform overloads by property kind; only the selectable
        /// kind is accepted here, and the value kind throws.
        /// </summary>
        public void Perform(ICameraProperty<T> property)
        {
            throw new NotImplementedException("Selectable Camera property is not a Camera Value property.");
        }

        public void Perform(ISelectableCameraProperty<T> property)
        {
            this.Property = property;
        }
        #endregion

        /// <summary>
        /// Tells the list control to display each NamedValue by its PresentationString.
        /// </summary>
        public string DisplayMemberPath
        {
            get
            {
                return nameof(NamedValue<T>.PresentationString);
            }
        }

        public bool IsUndoMenuItemEnabled
        {
            get
            {
                // Becomes true after the first selection made through SelectedIndex, while the
                // property is enabled and writable.
                return _undoIndex != -1 && Property.IsEnabled && !Property.IsReadOnly;
            }
        }

        public bool IsApplyToAllMenuItemEnabled
        {
            get
            {
                return Property.IsEnabled && !Property.IsReadOnly;
            }
        }

        public IReadOnlyList<NamedValue<T>> Values
        {
            get
            {
                return Property.Values;
            }
        }

        public int SelectedIndex
        {
            get
            {
                // -1 shows no item as selected while the property is disabled.
                if (!Property.IsEnabled)
                {
                    return -1;
                }

                return Property.CurrentIndex;
            }
            set
            {
                // Captured before Select so it holds the index being replaced.
                _undoIndex = Property.CurrentIndex;
                Property?.Select(value);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return Property.IsEnabled && !Property.IsReadOnly;
            }
        }

        public override void OnDebug()
        {
            base.OnDebug();
        }

        /// <summary>
        /// Null when no settings element was passed to the constructor.
        /// </summary>
        public SettingsSelectableCameraProperty<T> SettingsSelectableCameraProperty { get; }
    }
}
