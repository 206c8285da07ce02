/*
 * Groups an ordered list of captures into one line item and derives the line's selection status
 * from them as none, partial or full. The line watches each capture's IsSelected changes to
 * recompute that status. A click selects every capture unless all are already selected, in which
 * case it clears them. The status drives static background, border and foreground brushes that are
 * reloaded when the subscribed skin changes.
 */
using SolviZa;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.DataEvents;
using EngineUtils;

namespace iXFlight.Replan
{
    class ReplanLine : Caliburn.Micro.PropertyChangedBase, IDataEventHandler, System.IDisposable
    {
        private bool _isActive;
        private DataEvent<string> _skinEvent;

        public delegate void LineClicked(ReplanLine line);
        public event LineClicked ClickedEvent;
        #region properties
        public int LineId { get; }
        public string LineName
        {
            // For example, LineId 3 gives "L3".
            get => $"L{LineId}";
        }
        /// <summary>
        /// The list passed to the constructor, stored as given; only captures present at
        /// construction get the selection handler.
        /// </summary>
        public List<ReplanCapture> Captures { get; }
        SelectionStatus _selectionStatus;
        /// <summary>
        /// True while SetSelectionForEntireLine changes every capture, so the per-capture handler
        /// does not recount the line after each one.
        /// </summary>
        bool _ignoreCaptureNotification;
        #endregion
        #region brushes
        public static SolidColorBrush kRegularBackground { get; private set; }
        public static SolidColorBrush kSelectedBrush { get; private set; }
        public static SolidColorBrush kRegularForeground { get; private set; }
        public static SolidColorBrush kSelectedForeground { get; private set; }
        string _currentSkin;
        DataEventDispatcher _dataEventDispatcher;

        static ReplanLine()
        {
            LoadBrushes();
        }

        private static void LoadBrushes()
        {
            kRegularBackground = System.Windows.Application.Current.FindResource("SettingsPanelBackgroundBrush") as SolidColorBrush;
            kSelectedBrush = System.Windows.Application.Current.FindResource("SelectionReplanBrush") as SolidColorBrush;
            kRegularForeground = System.Windows.Application.Current.FindResource("ControlForegroundBrush") as SolidColorBrush;
            kSelectedForeground = System.Windows.Application.Current.FindResource("SelectionReplanForegroundBrush") as SolidColorBrush;
        }
        #endregion

        public ReplanLine(int id, List<ReplanCapture> captures, DataEvent<string> skinEvent)
        {
            LineId = id;
            Captures = captures;
            _skinEvent = skinEvent;

            foreach(ReplanCapture capture in Captures)
            {
                // Registered through WeakEventHandler with this line as the listener. The handler
                // reacts only to IsSelected changes, not to IsAutoSelected.
                WeakEventHandler.PropertyChanged(capture, this, (cap, c, args) =>
                {
                    if(_ignoreCaptureNotification)
                    {
                        return;
                    }
                    if(args.PropertyName == nameof(ReplanCapture.IsSelected))
                    {
                        c.UpdateSelection();
                    }
                });
            }

            _currentSkin = skinEvent.Data;
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);
            _skinEvent.Subscribe(_dataEventDispatcher);
            // Computes the initial status from the captures' current flags, since no change of
            // theirs has been observed yet.
            UpdateSelection();
        }
        public void Dispose()
        {
            ClickedEvent = null;
            _skinEvent.Unsubscribe(_dataEventDispatcher, 0);
        }
        /// <summary>
        /// Only client id 0 together with a changed skin replaces the shared static brushes.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if(clientId == 0 && _currentSkin != _skinEvent.Data)
            {
                _currentSkin = _skinEvent.Data;
                LoadBrushes();
            }
        }
        /// <summary>
        /// A line with no captures or only some captures selected becomes fully selected, and a
        /// fully selected line is cleared. ClickedEvent fires after the change.
        /// </summary>
        public void OnClick()
        {            
            switch(_selectionStatus)
            {
                case SelectionStatus.kNoneSelected:                    
                    SetSelectionForEntireLine(true);
                    break;
                case SelectionStatus.kPartiallySelected:
                    SetSelectionForEntireLine(true);
                    break;
                case SelectionStatus.kFullySelected:
                    SetSelectionForEntireLine(false);
                    break;
                default:
                    break;
            }
            
            ClickedEvent?.Invoke(this);            
        }

        public void SetSelectionForEntireLine(bool selection)
        {
            // Handler calls raised by the captures while the flag is set return early; the status
            // is then set once from the requested value.
            _ignoreCaptureNotification = true;
            Captures.ForEach(c => c.IsSelected = selection);
            _ignoreCaptureNotification = false;
            if(selection)
            {
                SelectionStatus = SelectionStatus.kFullySelected;
            }
            else
            {
                SelectionStatus = SelectionStatus.kNoneSelected;
            }
        }

        void NotifyBrushes()
        {
            NotifyOfPropertyChange(nameof(BackgroundBrush));
            NotifyOfPropertyChange(nameof(ForegroundBrush));
            NotifyOfPropertyChange(nameof(BorderBrush));
        }

        /// <summary>
        /// The brushes are re-announced on every assignment, even when the status is unchanged.
        /// </summary>
        public SelectionStatus SelectionStatus { get => _selectionStatus; set { Set(ref _selectionStatus, value); NotifyBrushes(); } }

        private void UpdateSelection()
        {
            // Counts only the first run of captures that are selected or auto-selected. For
            // example, [selected, selected, none, selected] counts 2 of 4, and the result is
            // partial.
            int selectionCount = 0;
            foreach (ReplanCapture capture in Captures)
            {
                if (capture.IsSelected || capture.IsAutoSelected)
                {
                    selectionCount++;
                }
                else if (selectionCount > 0)
                {
                    break;
                }
            }

            // The line is full only when that run covers every capture. An empty list counts 0 of
            // 0 and is reported as fully selected.
            if (selectionCount == Captures.Count)
            {
                SelectionStatus = SelectionStatus.kFullySelected;
            }
            else if(selectionCount > 0)
            {
                SelectionStatus = SelectionStatus.kPartiallySelected;
            }
            else
            {
                SelectionStatus = SelectionStatus.kNoneSelected;
            }
        }

        public bool IsActive { get => _isActive; set => Set(ref _isActive, value); }
        /// <summary>
        /// Azimuth in degrees from the first capture's position to the last, ignoring the captures
        /// between them; First throws when Captures is empty.
        /// </summary>
        public double GroundTrack
        {
            get
            {
                Position firstPos = Captures.First().Position;
                Position lastPos = Captures.Last().Position;
                return new LatLongPoint(new DegreeAngle(firstPos.Latitude), new DegreeAngle(firstPos.Longitude)).getRangeAndBearing(
                    new LatLongPoint(new DegreeAngle(lastPos.Latitude), new DegreeAngle(lastPos.Longitude))).Azimuth.Degrees;
            }
        }
        #region brushes
        /// <summary>
        /// Only a fully selected line gets the selection background; a partial one keeps the
        /// regular background and is marked by BorderBrush.
        /// </summary>
        public SolidColorBrush BackgroundBrush
        {
            get
            {
                switch(_selectionStatus)
                {
                    case SelectionStatus.kNoneSelected:
                        return kRegularBackground;
                    case SelectionStatus.kPartiallySelected:
                        return kRegularBackground;
                    case SelectionStatus.kFullySelected:
                        return kSelectedBrush;
                    default:
                        return kRegularBackground;
                }
            }
        }
        /// <summary>
        /// With nothing selected the border uses the regular background brush, so it blends in.
        /// </summary>
        public SolidColorBrush BorderBrush
        {
            get
            {
                switch(_selectionStatus)
                {
                    case SelectionStatus.kNoneSelected:
                        return kRegularBackground;
                    case SelectionStatus.kPartiallySelected:
                        return kSelectedBrush;
                    case SelectionStatus.kFullySelected:
                        return kSelectedBrush;
                    default:
                        return kRegularBackground;
                }
            }
        }
        public SolidColorBrush ForegroundBrush
        {
            get
            {
                switch(_selectionStatus)
                {
                    case SelectionStatus.kNoneSelected:
                        return kRegularForeground;
                    case SelectionStatus.kPartiallySelected:
                        return kRegularForeground;
                    case SelectionStatus.kFullySelected:
                        return kSelectedForeground;
                    default:
                        return kRegularForeground;
                }
            }
        }

        #endregion
    }
}
