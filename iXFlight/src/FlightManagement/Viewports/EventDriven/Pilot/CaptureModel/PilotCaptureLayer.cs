using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.EventDriven.Operator.CaptureModel;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Pilot.CaptureModel;

/// <summary>
/// Presentation layer that displays the captures of the currently selected flight line in the PILOT view.
/// It keeps one presentation per capture, shows only the presentations of the current line, and forwards
/// capture state changes to them so that their colors follow the capture state.
/// </summary>
internal class PilotCaptureLayer : BasicCaptureLayer, IDataEventHandler
{
    /// <summary>
    /// The plan is the source of capture state events; the handler is detached again in Dispose so
    /// the layer is not kept alive by the plan.
    /// </summary>
    private readonly FlightPlan _flightPlan;
    private Dispatcher _dispatcher;

    // Stores the map displaying each capture to its presentation
    private readonly Dictionary<Capture, OperatorCapturePresentation> _members = new();
    // Stores the PILOT presentations (of the currently selected line). These are also members
    // of the _members map. Since numerous captures are 'overlapped', only display PILOT representations for the current selected line
    private readonly List<OperatorCapturePresentation> _visibleMembers = new();
    /// <summary>
    /// Guards both _members and _visibleMembers, because line selection runs on the worker
    /// dispatcher while capture state changes arrive on whatever thread raises the plan event.
    /// </summary>
    private readonly object _membersLock = new();
    private readonly TerralensViewsEventGroup _terralensViewsGroup;
    private readonly FlightControlEventGroup _flightControlGroup;
    private readonly ViewportSpecificEventGroup _viewportSpecificEventGroup;
    private readonly DataEventDispatcher _dataEventDispatcher;
    public PilotCaptureLayer(FlightPlan flightPlan, TerralensViewsEventGroup terralensViewsGroup, FlightControlEventGroup flightControlGroup,
        ViewportSpecificEventGroup viewportSpecificEventGroup)
    {
        _flightPlan = flightPlan;
        _terralensViewsGroup = terralensViewsGroup;
        _flightControlGroup = flightControlGroup;
        _viewportSpecificEventGroup = viewportSpecificEventGroup;
        // We need a worker thread to assign signal handlers and to recieve signals from data managers
        _dispatcher = ThreadFactory.CreateThread(nameof(PilotCaptureLayer), ThreadPriority.Normal, true);

        // Data events for this layer are handled on the layer's own worker thread at background
        // priority, not on the UI thread.
        _dataEventDispatcher = new(this, _dispatcher, DispatcherPriority.Background);

        // Subscribe to flight line selection changes.
        _flightControlGroup.CurrentFlightLine.Subscribe(_dataEventDispatcher, 1);

        // State changes are forwarded even for captures not on the current line, as long as a
        // presentation was created for them earlier.
        _flightPlan.OnCaptureStateChanged += OnCaptureStateChanged;

        // Load presentation layer with the current flightline
        HandleDataEvent(1, null);
    }

    /// <summary>
    /// Client id 1 is the only id this layer subscribes with; any other id is ignored.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        // This managers handles all data events related to capture (not just timing) which means that the state can be set before a flightline is selected 
        // The flightLine property is used to check for the current flight line and not the flightline event data
        if (clientId == 1)
        {
            // Reads the current value from the event group instead of the event payload, so the
            // call from the constructor with a null event works the same way.
            OnFlightLineSelected(_flightControlGroup.CurrentFlightLine.Data);
        }
    }

    /// <summary>
    /// Throws if line is null, since line.Captures is read without a check.
    /// </summary>
    private void OnFlightLineSelected(FlightLine line)
    {
        lock (_membersLock)
        {
            // Since we are changing the visibility of all captures, we want to lock
            // the viewport to avoid a bunch of repeated updates to viewport
            using (new IXViewPortLock())
            {
                // Hide all of the captures from the previous line.
                foreach (var member in _visibleMembers)
                {
                    // Removing from the viewport keeps the presentation in _members, so its state
                    // is kept and it is reused when the line is selected again.
                    Remove(member);
                }
                _visibleMembers.Clear();

                // Add all of the captures from the 'newly' selected line.
                foreach (var capture in line.Captures)
                {
                    // Since we are showing all captures for a flightline at once,
                    // we can stop at the first inactive capture we find.
                    // If we find an inactive (cleared) capture, then we know that there
                    // won't be any more active captures in this flightline,
                    // so we can stop.
                    if (!capture.IsActive)
                    {
                        // Returning inside the using block still disposes the viewport lock, so
                        // the partial list is shown in a single update.
                        return;
                    }
                    // A capture object is the key, so the same capture on a reselected line reuses
                    // its presentation rather than creating a duplicate.
                    if (_members.TryGetValue(capture, out OperatorCapturePresentation presentation))
                    {
                        add(presentation);
                        _visibleMembers.Add(presentation);
                    }
                    else
                    {
                        OperatorCapturePresentation newPresentation = new OperatorCapturePresentation(capture, _dispatcher, _terralensViewsGroup, 
                            _flightControlGroup, _viewportSpecificEventGroup);
                        _members.Add(capture, newPresentation);
                        add(newPresentation);
                        _visibleMembers.Add(newPresentation);
                    }
                }
            }
        }
    }

    private void OnCaptureStateChanged(Capture capture)
    {
        lock (_membersLock)
        {
            if (_members.TryGetValue(capture, out OperatorCapturePresentation presentation))
            {
                presentation.OnCaptureStateChanged(capture);
            }
        }
    }

    #region IDisposable
    /// <summary>
    /// Standard dispose method.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        // This check exists to ensure that the dispatcher is only shut off once
        if (_dispatcher != null)
        {
            // Unsubscribing before the shutdown stops new flight line events from being queued to
            // a dispatcher that no longer runs.
            _flightControlGroup.CurrentFlightLine.Unsubscribe(_dataEventDispatcher, 1);
            // After this the dispatcher is null, so a second Dispose call skips this block.
            _dispatcher.InvokeShutdown();
            _dispatcher = null;
        }

        _flightPlan.OnCaptureStateChanged -= OnCaptureStateChanged;
        // Clear the map
        lock (_membersLock)
        {
            // Only the map is cleared here; the presentations still on the viewport are removed by
            // the base class.
            _members.Clear();
        }

        // Remove the capture presentations from the viewport
        base.Dispose(disposing);
    }
    #endregion
}
