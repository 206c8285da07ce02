/*
 * Keeps one presentation per capture and shows only the active captures of the currently selected
 * flight line. The constructor creates a dedicated dispatcher and subscribes it to
 * CurrentFlightLine with client id 1. It also hooks the flight plan's capture-state event, then
 * runs the selection logic once. Presentations are built lazily, cached in _members and reused on
 * later selections, while _visibleMembers tracks what is currently on the layer. _membersLock
 * guards both collections across the selection handler, the state-change handler and Dispose. Each
 * OperatorCapturePresentation also follows UserDisplayMode to decide whether its number label and
 * marker are visible.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Threading;
using P1Infrastructure.DataEvents;
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.Diagnostics;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.EventDriven.Common.CaptureModel;


namespace iXFlight.FlightManagement.Viewports.EventDriven.Operator.CaptureModel
{
    internal sealed class OperatorCaptureLayer : BasicCaptureLayer, IDataEventHandler
	{
		private readonly FlightPlan _flightPlan;
		private Dispatcher _dispatcher;
		private readonly TerralensViewsEventGroup _terralensViewsGroup;
		private readonly FlightControlEventGroup _flightControlGroup;
		private readonly ViewportSpecificEventGroup _viewportSpecificEventGroup;
		private readonly DataEventDispatcher _dataEventDispatcher;
		/// <summary>
		/// Cache keyed by capture; entries stay after their line is deselected, so selecting a line
		/// again reuses them instead of building new presentations.
		/// </summary>
		private readonly Dictionary<Capture, OperatorCapturePresentation> _members = new Dictionary<Capture, OperatorCapturePresentation>();
		/// <summary>
		/// Subset of _members currently added to the layer; exactly these are removed on the next
		/// line selection.
		/// </summary>
		private readonly List<OperatorCapturePresentation> _visibleMembers = new List<OperatorCapturePresentation>();
		private readonly object _membersLock = new object();

		// ------------------------------------------------------------------------------------

		#region Ctor

		public OperatorCaptureLayer(FlightPlan flightPlan, TerralensViewsEventGroup terralensViewsGroup, FlightControlEventGroup flightControlGroup, ViewportSpecificEventGroup viewportSpecificEventGroup)
		{
			_flightPlan = flightPlan;
			_terralensViewsGroup = terralensViewsGroup;
			_flightControlGroup = flightControlGroup;
			_viewportSpecificEventGroup = viewportSpecificEventGroup;

			// Every presentation created in OnFlightLineSelected gets this same dispatcher.
			_dispatcher = ThreadFactory.CreateThread("OperatorCaptureLayer", ThreadPriority.Normal, true);
			_dataEventDispatcher = new DataEventDispatcher(this, _dispatcher, DispatcherPriority.Normal);
			// Client id 1 is the id HandleDataEvent checks, and Dispose passes the same id to
			// Unsubscribe.
			_flightControlGroup.CurrentFlightLine.Subscribe(_dataEventDispatcher, 1);
            _flightPlan.OnCaptureStateChanged += OnCaptureStateChanged;
			// Shows the current line's captures right away instead of waiting for the first change
			// event.
			HandleDataEvent(1, null);
		}

		/// <summary>
		/// The dataEvent argument is not read; the line is reread from CurrentFlightLine.Data,
		/// which is why the constructor can pass null.
		/// </summary>
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			if (clientId == 1)
			{
				OnFlightLineSelected(_flightControlGroup.CurrentFlightLine.Data);
			}
		}

		#endregion

		#region Event Handlers

		private void OnFlightLineSelected(FlightLine line)//Callback is on thread that creates flight plan
		{
			lock (_membersLock)
			{
				//Exec on viewed thread
				using (new IXViewPortLock())
				{
					// Clear-and-rebuild: every visible presentation is removed, even one whose
					// capture is also on the new line, and is re-added below if still active.
					foreach (var c in _visibleMembers)
					{
						Remove(c);
					}
				_visibleMembers.Clear();
				foreach (var cap in line.Captures)
				{
					// Inactive captures get no presentation and are not cached; a line with 10
					// captures, 3 of them inactive, shows 7.
					if (cap.IsActive)
					{
						if (_members.TryGetValue(cap, out var pres))
						{
							add(pres);
							_visibleMembers.Add(pres);
						}
						else
						{
							var presentation = new OperatorCapturePresentation(cap, _dispatcher, _terralensViewsGroup, _flightControlGroup, _viewportSpecificEventGroup);
							_members.Add(cap, presentation);
							add(presentation);
							_visibleMembers.Add(presentation);
						}
						}
					}
				}
			}
		}


		/// <summary>
		/// Only captures that already have a presentation are forwarded; a change for a capture
		/// never shown is ignored.
		/// </summary>
		private void OnCaptureStateChanged(Capture capture)//Callback is on thread that creates flight plan
		{
			lock (_membersLock)
			{
				if (_members.TryGetValue(capture, out var pres))
				{
					pres.OnCaptureStateChanged(capture);
				}
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			// The null check makes the unsubscribe and shutdown run only once if Dispose is called
			// again.
			if (_dispatcher != null)
			{
				_flightControlGroup.CurrentFlightLine.Unsubscribe(_dataEventDispatcher, 1);	// must unsubscribe from this thread only
				_dispatcher.InvokeShutdown();
				_dispatcher = null;
			}
            _flightPlan.OnCaptureStateChanged -= OnCaptureStateChanged;

			lock (_membersLock)
			{
				_members.Clear();
				_visibleMembers.Clear();
			}

			base.Dispose(disposing);
		}
	}

    /// <summary>
    /// Capture presentation that also subscribes to UserDisplayMode with client id 6.
    /// </summary>
    internal sealed class OperatorCapturePresentation : EventsCapturePresentation
	{
		private readonly int _kUserDisplayMode;

		public OperatorCapturePresentation(Capture capture, Dispatcher dispatcher, TerralensViewsEventGroup terralensViewsGroup, FlightControlEventGroup flightControlGroup, ViewportSpecificEventGroup viewportSpecificEventGroup)
			: base(capture, dispatcher, terralensViewsGroup, flightControlGroup, viewportSpecificEventGroup)
		{
			// The returned key is what Dispose needs to unsubscribe.
			_kUserDisplayMode = _viewportSpecificEventGroup.UserDisplayMode.Subscribe(_dataEventDispatcher, 6);
		}


		protected override void HandleDataEvent(int clientId)
		{
			if(clientId == 6)
			{
				SwitchBetweenDisplayModes();
			}
		}

		private void SwitchBetweenDisplayModes()
		{
			try
			{
				var mode = _viewportSpecificEventGroup.UserDisplayMode.Data;
				switch(mode)
				{
					case DisplayMode.Pilot:
						_capNumLabel.Visibility = _marker.Visibility = (_capture.FlightLineId == _flightControlGroup.CurrentFlightLine.Data.ID);
						break;

					// Project mode shows every capture's label and marker; other modes leave
					// visibility unchanged.
					case DisplayMode.Project:
						_capNumLabel.Visibility = true;
						_marker.Visibility = true;
						break;
				}
			}
			catch (Exception) { }
		}

		protected override void Dispose(bool disposing)
		{
			_viewportSpecificEventGroup.UserDisplayMode.Unsubscribe(_kUserDisplayMode);
			base.Dispose(disposing);
		}
	}
}
