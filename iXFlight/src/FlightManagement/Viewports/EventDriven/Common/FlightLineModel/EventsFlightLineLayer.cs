/*
 * Builds a layer of flight-line presentations and rebuilds it in the background whenever lines
 * change. The constructor and ApplyReplan both go through DrawFlightLines. It starts a task that
 * creates one presentation per line and records it in _presentations and in the layer, under a
 * lock on this. ApplyReplan first runs ClearPresentations, which removes and disposes the old
 * presentations under the same lock. The current draw, ClearPresentations and Dispose all share
 * the cancellation source field. Dispose shuts down the dispatcher thread, cancels creation and
 * empties the list before base disposal.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.FlightLineModel;
using SolviZa;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;
using P1Infrastructure.DataEvents;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel
{
    internal class EventsFlightLineLayer : BasicFlightLineLayer
    {
        /// <summary>
        /// Source of the draw in progress, or null when no draw is tracked; cancelling it stops
        /// further presentations from being created.
        /// </summary>
        private CancellationTokenSource _cancelLinePresentationsCreation;
        /// <summary>
        /// Replaced inside each draw's task, so it can change while the layer is in use.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Every presentation this layer added; read and changed only under lock(this).
        /// </summary>
        private List<EventsFlightLinePresentation> _presentations;
        protected readonly ViewportSpecificEventGroup _viewportSpecificEventGroup;
        
        public EventsFlightLineLayer(string name, 
            List<FlightLine> lines,
            ViewportSpecificEventGroup viewportSpecificEventGroup)
        {
            _viewportSpecificEventGroup = viewportSpecificEventGroup;
            _presentations = new List<EventsFlightLinePresentation>();
            
            DrawFlightLines(name, lines);
        }
        
        public void ApplyReplan(string name, List<FlightLine> lines)
        {
            // Clearing first cancels any running draw and removes the old presentations before the
            // new set is built.
            ClearPresentations();
            DrawFlightLines(name, lines);
        }
        
        /// <summary>
        /// A new draw cancels any draw still running, so a replan does not mix old and new lines.
        /// </summary>
        private void DrawFlightLines(string name, List<FlightLine> lines)
        {
            if (_cancelLinePresentationsCreation != null)
            {
                _cancelLinePresentationsCreation.Cancel();
                _cancelLinePresentationsCreation.Dispose();
                _cancelLinePresentationsCreation = null;
            }

            CancellationTokenSource creation = new CancellationTokenSource();
            _cancelLinePresentationsCreation = creation;

            // The token lets Parallel.ForEach stop starting new items once cancelled, which
            // surfaces as OperationCanceledException below.
            ParallelOptions options = new ParallelOptions
            {
                CancellationToken = _cancelLinePresentationsCreation.Token,
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };

            Task.Run(() =>
            {
                // Every presentation gets this dedicated dispatcher thread, so their width events
                // are handled off the UI thread. Each draw creates a new thread and shuts down the
                // previous one.
                Dispatcher previousDispatcher = _dispatcher;
                _dispatcher = ThreadFactory.CreateThread(name + "FlightLineLayer", ThreadPriority.Normal, true);
                if (previousDispatcher != null)
                {
                    previousDispatcher.InvokeShutdown();
                }
                try
                {
                    Parallel.ForEach(lines, options, line =>
                    {
                        // Creation and add are serialized by the lock, so the parallel loop mainly
                        // gives a place to cancel. Line order in the layer is not kept.
                        lock (this)
                        {
                            // Checked inside the lock because ClearPresentations cancels before it
                            // takes the lock, so any item that gets the lock after a clear adds
                            // nothing.
                            if (options.CancellationToken.IsCancellationRequested)
                            {
                                return;
                            }
                            EventsFlightLinePresentation linePresentation = 
                                new EventsFlightLinePresentation(_dispatcher, line, _viewportSpecificEventGroup);
                            _presentations.Add(linePresentation);
                            // Each presentation is stored in the list and in the layer inside one
                            // lock, so ClearPresentations finds every presentation that reached
                            // the layer.
                            add(linePresentation);
                        }
                    });
                }
                catch (OperationCanceledException)
                {
                    Logger.LogWarning(name + "FlightLineLayer: Lines presentations creations was canceled");
                }
                catch (Exception)
                {
                    // Any other failure ends this draw with only a log line; presentations already
                    // added stay in the layer.
                    Logger.LogWarning(name + "FlightLineLayer: Lines presentations creations failed");
                }
                
            }, creation.Token).ContinueWith(_ =>
            {
                // Resets the field only if it still holds this draw's source, so a newer draw
                // started in the meantime keeps its own source.
                Interlocked.CompareExchange(ref _cancelLinePresentationsCreation, null, creation);
                creation.Dispose();
            });
        }

        private void ClearPresentations()
        {
            if (_cancelLinePresentationsCreation != null)
            {
                _cancelLinePresentationsCreation.Cancel();
                _cancelLinePresentationsCreation.Dispose();
                _cancelLinePresentationsCreation = null;
            }
            
            // The same lock as the creation loop, so clearing cannot interleave with adding.
            lock (this)
            {
                foreach (var presentation in _presentations)
                {
                    Remove(presentation);
                    // Removed from the layer before being disposed.
                    presentation.Dispose();
                }
                _presentations.Clear();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Shutting down the dispatcher stops width-event delivery to the presentations.
            if (_dispatcher != null)
            {
                _dispatcher.InvokeShutdown();
                _dispatcher = null;
            }
            
            try
            {
                // Any exception from cancelling or disposing the source is swallowed, so the list
                // is still cleared and base disposal still runs.
                if (_cancelLinePresentationsCreation != null)
                {
                    _cancelLinePresentationsCreation.Cancel();
                    _cancelLinePresentationsCreation.Dispose();
                }
            }
            catch (Exception) { }
            
            lock(this)
            {
                // Only the list is emptied here; this method does not remove or dispose the
                // presentations themselves.
                _presentations.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
