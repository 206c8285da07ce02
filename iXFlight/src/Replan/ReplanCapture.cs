/*
 * Represents one capture point as a bindable item whose background and foreground brushes follow
 * its state and selection. A state given through SetState is kept as a fallback and shown only
 * while the capture is not selected. Selecting shows Selected or AutoSelected instead, and
 * deselecting restores the fallback. A short press and release with little mouse movement toggles
 * selection and raises ClickedEvent. The brushes are static and shared by every instance; they are
 * reloaded when the subscribed skin event reports a different skin.
 */
using SolviZa;
using System;
using System.Windows.Media;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using System.Windows.Input;
using System.Windows;
using P1Infrastructure.DataEvents;

namespace iXFlight.Replan
{
    class ReplanCapture : Caliburn.Micro.PropertyChangedBase, IDataEventHandler, IDisposable
    {
        public enum ReplanCaptureState
        {
            None,
            Missed,
            MarkedBad,
            Captured,
            Selected,
            AutoSelected
        }

        public delegate void CaptureClicked(ReplanCapture line);
        public event CaptureClicked ClickedEvent;
        ReplanCaptureState _state;
        bool _isSelected;

        P1Infrastructure.DataEvents.DataEvent<string> _skinEvent;
        bool _isAutoSelected;
        bool _isActive;
        /// <summary>
        /// Last skin value seen; HandleDataEvent compares against it so brushes are reloaded only
        /// on an actual skin change.
        /// </summary>
        string _currentSkin;
        /// <summary>
        /// Delivers skin event notifications to HandleDataEvent through the dispatcher of the
        /// thread that created this capture, at normal priority.
        /// </summary>
        DataEventDispatcher _dataEventDispatcher;

        #region properties
        public GeoPoint GeoPoint { get; }
        public Position Position { get;  }
        /// <summary>
        /// Valid only once there is a position and the owner has set both LineId and Index away
        /// from the -1 the constructor assigns.
        /// </summary>
        public bool IsValid { get => !(Position == null || LineId == -1 || Index == -1); }
        public int LineId { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// State last passed to SetState. It is restored into State whenever selection or
        /// auto-selection is cleared, and starts as None, the enum default.
        /// </summary>
        ReplanCaptureState _fallbackState;
        public ReplanCaptureState State
        {
            get => _state;
            set
            {
                if(Set(ref _state, value))
                {
                    NotifyOfPropertyChange(nameof(BackgroundBrush));
                    NotifyOfPropertyChange(nameof(ForegroundBrush));
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if(Set(ref _isSelected, value))
                {
                    NotifyOfPropertyChange(nameof(ForegroundBrush));
                    // Selecting a capture that is already auto-selected leaves State at
                    // AutoSelected; only a plain selection switches it to Selected.
                    if(_isSelected && !IsAutoSelected)
                    {
                        State = ReplanCaptureState.Selected;
                    }
                    else if(!_isSelected)
                    {
                        // Deselecting restores the fallback state and also clears auto-selection,
                        // whose setter restores the same fallback if it had been set.
                        State = _fallbackState;
                        IsAutoSelected = false;
                        _isSelected = false;
                    }
                }
            }
        }

        public bool IsAutoSelected
        {
            get => _isAutoSelected;
            set
            {
                if(Set(ref _isAutoSelected, value))
                {
                    NotifyOfPropertyChange(nameof(ForegroundBrush));
                    if(_isAutoSelected)
                    {
                        State = ReplanCaptureState.AutoSelected;
                    }
                    else
                    {
                        State = _fallbackState;
                    }
                }
            }
        }
        #endregion
        #region Brushes
        public static SolidColorBrush kRegularBackground { get; private set; }
        public static SolidColorBrush kMissedBackground { get; private set; }
        public static SolidColorBrush kMarkedBadBackground { get; private set; }
        public static SolidColorBrush kCapturedBackground { get; private set; }

        public static SolidColorBrush kRegularForeground { get; private set; }
        public static SolidColorBrush kSelectedForeground { get; private set; }
        public static SolidColorBrush kSelectedBrush { get; private set; }
        public static SolidColorBrush kAutoSelectedBrush { get; private set; }
        /// <summary>
        /// Runs once before first use, so Application.Current must already hold these resources.
        /// FindResource throws for a missing key, and a resource that is not a SolidColorBrush
        /// leaves its property null.
        /// </summary>
        static ReplanCapture()
        {
            LoadBrushes();
        }

        static void LoadBrushes()
        {
            kRegularBackground = System.Windows.Application.Current.FindResource("WindowBackgroundBrush") as SolidColorBrush;
            kMissedBackground = System.Windows.Application.Current.FindResource("ReplanMissedColor") as SolidColorBrush;
            kMarkedBadBackground = System.Windows.Application.Current.FindResource("MarkedBadReplanBrush") as SolidColorBrush;
            kCapturedBackground = System.Windows.Application.Current.FindResource("ReplanCapturedColor") as SolidColorBrush;
            kAutoSelectedBrush = System.Windows.Application.Current.FindResource("SelectionReplanPaddingBrush") as SolidColorBrush;

            kRegularForeground = System.Windows.Application.Current.FindResource("ControlForegroundBrush") as SolidColorBrush;
            kSelectedForeground = System.Windows.Application.Current.FindResource("SelectionReplanForegroundBrush") as SolidColorBrush;
            kSelectedBrush = System.Windows.Application.Current.FindResource("SelectionReplanBrush") as SolidColorBrush;
        }

        #endregion
        /// <summary>
        /// The skin value is read here, so the first notification is compared against the skin that
        /// was in use when the capture was created.
        /// </summary>
        public ReplanCapture(Position position, DataEvent<string> skinEvent)
        {
            Position = position;
            GeoPoint = position.PositionToGeoPoint();
            LineId = -1;
            Index = -1;

            State = ReplanCaptureState.None;
            IsSelected = false;

            _skinEvent = skinEvent;
            _currentSkin = skinEvent.Data;
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);
            skinEvent.Subscribe(_dataEventDispatcher);
        }

        /// <summary>
        /// Drops every click subscriber and detaches from the skin event with client id 0, the same
        /// id HandleDataEvent filters on.
        /// </summary>
        public void Dispose()
        {
            ClickedEvent = null;
            _skinEvent.Unsubscribe(_dataEventDispatcher, 0);
        }
        /// <summary>
        /// Reads the new skin from the stored event, not from dataEvent. The reload replaces the
        /// static brushes shared by all captures, but only this instance re-raises its brush
        /// properties here.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if(clientId == 0)
            {
                if(_currentSkin != _skinEvent.Data)
                {
                    _currentSkin = _skinEvent.Data;
                    LoadBrushes();
                    NotifyOfPropertyChange(nameof(BackgroundBrush));
                    NotifyOfPropertyChange(nameof(ForegroundBrush));
                }
            }
        }
        DateTime _mouseDownTime;
        Point _mouseDownPoint;

        #region commands
        public void OnCaptureMouseDown(object source)
        {
            _mouseDownTime = DateTime.Now;
            _mouseDownPoint = Mouse.GetPosition(null);
        }

        public void OnCaptureMouseUp(object source)
        {
            Point finalMousePosition = Mouse.GetPosition(null);
            // A click needs a movement of less than 10 units and a release within 230 ms. For
            // example, (100,100) to (106,108) is a distance of exactly 10 and is ignored, while
            // (104,103) gives 5 and toggles the selection.
            if((finalMousePosition - _mouseDownPoint).Length < 10 )
            {
                if((DateTime.Now - _mouseDownTime).TotalMilliseconds < 230)
                {
                    IsSelected = !IsSelected;
                    ClickedEvent?.Invoke(this);
                }
            }
        }
        #endregion

        public SolidColorBrush BackgroundBrush
        {
            get
            {
                switch(State)
                {

                    case ReplanCaptureState.None:
                        return kRegularBackground;
                    case ReplanCaptureState.Missed:
                        return kMissedBackground;
                    case ReplanCaptureState.MarkedBad:
                        return kMarkedBadBackground;
                    case ReplanCaptureState.Captured:
                        return kCapturedBackground;
                    case ReplanCaptureState.Selected:
                        return kSelectedBrush;
                    case ReplanCaptureState.AutoSelected:
                        return kAutoSelectedBrush;
                    default:
                        return kRegularBackground;
                }
            }            
        }

        public SolidColorBrush ForegroundBrush
        {
            get
            {
                // Depends only on the two selection flags, not on State, so a selected capture
                // keeps the selected foreground whatever its fallback state.
                if(IsSelected || IsAutoSelected)
                {
                    return kSelectedForeground;
                }
                else
                {
                    return kRegularForeground;
                }
            }
        }

        public bool IsActive { get => _isActive; set => Set(ref _isActive, value); }

        /// <summary>
        /// While the capture is selected, State is left alone and the value only appears after
        /// deselection. For example, a selected capture given Captured keeps the Selected brush and
        /// turns Captured when it is deselected.
        /// </summary>
        public void SetState(ReplanCaptureState state)
        {
            // Setting None on an auto-selected capture also marks it selected. Because
            // auto-selection is on, State stays AutoSelected and the next check skips the
            // assignment.
            if(state == ReplanCaptureState.None && IsAutoSelected)
            {
                IsSelected = true;
            }
            if(!IsSelected)
            {
                State = state;
            }
            
            _fallbackState = state;
        }
    }
}
