/*
 * Turns viewport data events into camera-range recalculations and leaves the zoom arithmetic to
 * subclasses through four abstract hooks. The constructor subscribes to each event through one
 * DataEventDispatcher. HandleDataEvent then routes each delivery by the integer client id given at
 * subscription. Changes to display mode, image visibility, camera range, single-line zoom and
 * project range share one id and simply rerun HandleCameraRange. Zoom in, zoom out and reset first
 * call their hook and then rerun it. Subclasses publish the result through Range, which raises
 * OnRangeChanged.
 */
#region using

using System;
using System.Windows.Threading;
using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;
using SolviZa;

#endregion

namespace iXFlight.FlightManagement.Viewports.Common.BaseManagers;

internal abstract class BaseZoomManager : IDataEventHandler, IDisposable
{
    #region EventID

    /// <summary>
    /// Client ids passed to Subscribe and Unsubscribe; the same id must be used on both sides so
    /// routing and unsubscription line up.
    /// </summary>
    private enum EventID
    {
        kCameraRange = 1,
        kUserZoomedIn = 2,
        kUserZoomedOut = 3,
        kUserZoomReset = 4
    }

    #endregion EventID

    public event Action<Meter>? OnRangeChanged;
    protected DataEventDispatcher? _dataEventDispatcher;
    protected ViewportSpecificEventGroup _viewSpecificGroup;
    protected TerralensViewsEventGroup _terralensViewsGroup;
    protected UserDisplayEventGroup _userDisplayGroup;

    /// <summary>
    /// Assigned by subclasses through Range; null until the first assignment.
    /// </summary>
    protected Meter _range = null!;

    private bool _disposed;

    protected abstract void HandleCameraRange();

    protected abstract void OnUserZoomedIn(double factor);

    protected abstract void OnUserZoomedOut(double factor);

    protected abstract void OnUserZoomReset();


    public BaseZoomManager(ViewportSpecificEventGroup viewSpecificGroup, TerralensViewsEventGroup terralensViewsGroup, UserDisplayEventGroup userDisplayGroup)
    {
        _viewSpecificGroup = viewSpecificGroup;
        _terralensViewsGroup = terralensViewsGroup;
        _userDisplayGroup = userDisplayGroup;
        SubscribeToDataEvents();
    }

    #region Events

    private void SubscribeToDataEvents()
    {
        // The dispatcher handed over is the one belonging to the thread running this constructor.
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
        // Viewport specific
        _viewSpecificGroup.UserDisplayMode.Subscribe(_dataEventDispatcher, (int)EventID.kCameraRange);
        _viewSpecificGroup.ShowImagesOnMap.Subscribe(_dataEventDispatcher, (int)EventID.kCameraRange);

        _terralensViewsGroup.CameraRange.Subscribe(_dataEventDispatcher, (int)EventID.kCameraRange);

        _viewSpecificGroup.SingleLineZoom.Subscribe(_dataEventDispatcher, (int)EventID.kCameraRange);

        _viewSpecificGroup.ProjectCameraRange.Subscribe(_dataEventDispatcher, (int)EventID.kCameraRange);

        _viewSpecificGroup.UserZoomedIn.Subscribe(_dataEventDispatcher, (int)EventID.kUserZoomedIn);
        _viewSpecificGroup.UserZoomedOut.Subscribe(_dataEventDispatcher, (int)EventID.kUserZoomedOut);
        _viewSpecificGroup.UserZoomReset.Subscribe(_dataEventDispatcher, (int)EventID.kUserZoomReset);
    }

    /// <summary>
    /// Mirrors SubscribeToDataEvents event for event and id for id, so each subscription made there
    /// is released.
    /// </summary>
    private void UnsubscribeToDataEvents()
    {
        // Viewport specific
        _viewSpecificGroup.UserDisplayMode.Unsubscribe(_dataEventDispatcher, (int)EventID.kCameraRange);
        _viewSpecificGroup.ShowImagesOnMap.Unsubscribe(_dataEventDispatcher, (int)EventID.kCameraRange);

        _terralensViewsGroup.CameraRange.Unsubscribe(_dataEventDispatcher, (int)EventID.kCameraRange);

        _viewSpecificGroup.SingleLineZoom.Unsubscribe(_dataEventDispatcher, (int)EventID.kCameraRange);

        _viewSpecificGroup.ProjectCameraRange.Unsubscribe(_dataEventDispatcher, (int)EventID.kCameraRange);

        _viewSpecificGroup.UserZoomedIn.Unsubscribe(_dataEventDispatcher, (int)EventID.kUserZoomedIn);
        _viewSpecificGroup.UserZoomedOut.Unsubscribe(_dataEventDispatcher, (int)EventID.kUserZoomedOut);
        _viewSpecificGroup.UserZoomReset.Unsubscribe(_dataEventDispatcher, (int)EventID.kUserZoomReset);
    }

    /// <summary>
    ///     Override for client application subscription handling.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch (clientId)
        {
            case (int)EventID.kCameraRange:
                HandleCameraRange();
                break;
            case (int)EventID.kUserZoomedIn:
                // The zoom factor is read from the event group's current data, not from dataEvent;
                // the hook adjusts state, and HandleCameraRange then recomputes the range.
                OnUserZoomedIn(_viewSpecificGroup.UserZoomedIn.Data);
                HandleCameraRange();
                break;
            case (int)EventID.kUserZoomedOut:
                OnUserZoomedOut(_viewSpecificGroup.UserZoomedOut.Data);
                HandleCameraRange();
                break;
            case (int)EventID.kUserZoomReset:
                OnUserZoomReset();
                HandleCameraRange();
                break;
            // Ids not listed in EventID are ignored.
            default:
                return;
        }
    }

    #endregion

    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls do nothing.
        if (_disposed) return;

        // A call with disposing false only marks the object disposed and releases no
        // subscriptions.
        if (disposing)
        {
            // free managed resources
            UnsubscribeToDataEvents();
            _dataEventDispatcher = null;
        }

        _disposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public Meter Range
    {
        get => _range;
        // Every assignment raises OnRangeChanged, even when the new value equals the old one.
        set
        {
            _range = value;
            OnRangeChanged?.Invoke(value);
        }
    }
}
