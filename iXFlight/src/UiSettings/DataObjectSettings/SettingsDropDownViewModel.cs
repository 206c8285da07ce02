/*
 * Presents a list-valued setting as a drop-down, a slider and step buttons, reading and writing
 * the value as a string through an IListDataObject whose ValueAsStringList supplies the choices.
 * The slider position is the index of the current string in that list. Before each change made
 * outside a drag, the old string is saved in _previous for a single-level undo. When the data
 * event is a SettingsDataEvent<T>, its access-level event is subscribed to and copied into
 * AccessLevelSetting.
 */
using P1Infrastructure.DataEvents;
using System;
using System.Collections.Generic;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;

namespace iXFlight.UiSettings.DataObjectSettings
{
    class SettingsDropDownViewModel<T> : SettingsDataObjectBase<SettingsDropDownView>
    {
        private IListDataObject _dataObject;
        /// <summary>
        /// Single-level undo snapshot; null means there is nothing to undo, and OnUndo then returns
        /// early.
        /// </summary>
        private string _previous;
        /// <summary>
        /// True between OnSliderDragStarted and OnSliderDragCompleted, so intermediate slider
        /// values do not overwrite the snapshot taken when the drag began.
        /// </summary>
        private bool _draggingInProgress;
        private DataEvent<EventGroups.UiConfigurationEventGroup.SettingAccessLevels> _levelEvent;

        /// <summary>
        /// Fallback width breakpoint, replaced in IsSliderVisible when the application resource
        /// holds a double.
        /// </summary>
        private double _minWidth = 950d;


        public SettingsDropDownViewModel(IListDataObject dataObject) : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;

            Title = SettingsName;

            dynamic settings = null;
            // Access-level tracking is set up only when the data event is a SettingsDataEvent<T>;
            // otherwise _levelEvent is not assigned here.
            if (_dataObject.DataEventBase is SettingsDataEvent<T>)
            {
                settings = _dataObject.DataEventBase as SettingsDataEvent<T>;
            }

            if (settings != null)
            {
                _levelEvent = settings.AccessLevelEvent;
                _levelEvent.Subscribe(DataEventHandler);

                AccessLevelSetting = settings.Level;
            }
        }

        /// <summary>
        /// Refreshes every binding derived from the current value, then copies the level event's
        /// data into AccessLevelSetting only when it differs.
        /// </summary>
        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange("SettingsValue");
            NotifyOfPropertyChange("SliderValue");
            NotifyOfPropertyChange("IsDecreaseEnabled");
            NotifyOfPropertyChange("IsIncreaseEnabled");


            if (AccessLevelSetting != _levelEvent.Data)
            {
                AccessLevelSetting = _levelEvent.Data;
            }
        }

        public override void OnSetToDefault()
        {
            // Snapshot taken before the reset, so undo restores the value in place before the
            // default.
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;

            _dataObject.DataEventBase.SetToDefault();
            HasValueChanged();
        }

        public override void OnUndo()
        {
            if (_previous == null) { return; }
            _dataObject.ValueAsString = _previous;
            _previous = null;

            IsUndoMenuItemEnabled = false;

            NotifyOfPropertyChange("SettingsValue");
        }

        /// <summary>
        /// The int is cast to the access-level enum and the stored level is read back, so
        /// AccessLevelSetting reflects what the event holds.
        /// </summary>
        public override void OnChangeSettingLevel(int level)
        {
            dynamic settings = null;
            if (_dataObject.DataEventBase is SettingsDataEvent<T>)
            {
                settings = _dataObject.DataEventBase as SettingsDataEvent<T>;
            }

            if (settings != null)
            {
                // ReSharper disable once InconsistentNaming
                settings.Level = (EventGroups.UiConfigurationEventGroup.SettingAccessLevels)level;

                AccessLevelSetting = settings.Level;
            }            
        }

        public void OnPreviewDrop()
        {
            // Makes the bound list be read again after a drop.
            NotifyOfPropertyChange("SettingsList");
        }

        public void OnSizeChanged(EventArgs e)
        {
            // Only size changes re-evaluate IsSliderVisible, because it depends on Width.
            if(e is System.Windows.SizeChangedEventArgs)
            {
                
                {
                    NotifyOfPropertyChange(() => IsSliderVisible);
                }
            }
        }
        public void OnLoaded()
        {
            NotifyOfPropertyChange(() => IsSliderVisible);

        }
        public bool IsIncreaseEnabled
        {
            // With [Low, Mid, High] and value High, the index 2 equals Count - 1, so this is
            // disabled. A value missing from the list gives -1, which leaves it enabled, and
            // Increase then selects list[0].
            get { return SettingsList.IndexOf(_dataObject.ValueAsString) != (SettingsList.Count - 1); }
        }
        public void Increase()
        {
            if (SettingsList.IndexOf(_dataObject.ValueAsString) < (SettingsList.Count - 1))
            {
                SettingsValue = SettingsList[SettingsList.IndexOf(_dataObject.ValueAsString) + 1];
            }
        }
        public bool IsDecreaseEnabled
        {
            // IndexOf returns -1 for a value missing from the list, so stepping down is disabled
            // in that case.
            get { return SettingsList.IndexOf(_dataObject.ValueAsString) > 0; }
        }
        public void Decrease()
        {
            if (SettingsList.IndexOf(_dataObject.ValueAsString) > 0)
            {
               SettingsValue = SettingsList[SettingsList.IndexOf(_dataObject.ValueAsString) - 1];
            }
        }
        public void HasValueChanged()
        {
            // Sets HasChanged only when the value differs from the snapshot; nothing here sets it
            // back to false.
            if (_previous != _dataObject.ValueAsString)
            {
                HasChanged = true;
            }
        }
        public string SettingsName
        {
            get { return _dataObject.Name; }
        }
        public List<string> SettingsList
        {
            get { return _dataObject.ValueAsStringList; }
        }

        public string SettingsValue
        {
            get { return _dataObject.ValueAsString; }
            set
            {
                if(!_draggingInProgress)
                {
                    _previous = _dataObject.ValueAsString;
                    IsUndoMenuItemEnabled = true;
                }
                _dataObject.ValueAsString = value;

                NotifyOfPropertyChange("SettingsValue");
                HasValueChanged();
            }
        }

        public int MaxValue
        {
            // A three-item list gives a slider range of 0 to 2.
            get { return SettingsList.Count - 1; }
        }

        public int MinValue
        {
            get { return 0; }
        }

        public override bool HideSliderSettings
        {
            get => base.HideSliderSettings;
            set => base.HideSliderSettings = value;
        }

        public override bool IsSliderVisible
        {
            get
            {
                // The resource is looked up on every get. A double replaces _minWidth and is kept
                // for later calls; any other type logs a warning and keeps the previous
                // breakpoint.
                dynamic result = System.Windows.Application.Current.TryFindResource("SettingShowSliderBreakPointWidth");

                if (result != null)
                {
                    if (result is double minWidth)
                    {
                        _minWidth = minWidth;
                    }
                    else
                    {
                        Logger.LogWarning("Cannot calculate slider width breakpoint");
                    }
                }

                // Example: with Width 900 and a breakpoint of 950, the slider is hidden even if
                // the base allows it.
                return (!HideSliderSettings && base.IsSliderVisible && Width >= _minWidth);
            }
            set => base.IsSliderVisible = value;
        }

        public int SliderValue
        {
            get { return SettingsList.IndexOf(_dataObject.ValueAsString); }
            set
            {
                if (!_draggingInProgress)
                {
                    _previous = _dataObject.ValueAsString;
                    IsUndoMenuItemEnabled = true;
                }

                // value indexes SettingsList directly, so it must lie within MinValue..MaxValue,
                // or the List indexer throws ArgumentOutOfRangeException.
                _dataObject.ValueAsString = SettingsList[value];
                HasValueChanged();
            }
        }

        public void OnTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Marking the touch as handled stops the routed event from travelling further.
            e.Handled = true;
        }

        public void OnSliderDragStarted()
        {
            _draggingInProgress = true;

            // The snapshot is taken once, so undo after a drag returns to the value from before
            // the drag.
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;
        }

        public void OnSliderDragCompleted()
        {
            _draggingInProgress = false;
        }

        public override bool GroupIsEnabled
        {
            get => base.GroupIsEnabled;
            set
            {
                base.GroupIsEnabled = value;
                // Re-raises the value and access-level refresh after the group's enabled state
                // changes.
                DataEventSignalled();
            }
        }
    }

}
