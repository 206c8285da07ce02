/*
 * Keeps one drawable presentation per finished flight line in a 2D layer, indexed by the line's ID
 * so that each line appears at most once. AddLine builds the presentation, puts it in the layer
 * and records it in the dictionary. RemoveLineIfExist takes it out of both. RemoveIfNotInList
 * compares the dictionary with a list of IDs to keep and removes the rest. The dictionary doubles
 * as the lock object for adding and removing, and Dispose clears it before handing over to the
 * base layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using P1Infrastructure.DataEvents;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel
{
    sealed class FinishedLineLayer : IXPresentationLayer2D
    {
        private ViewportSpecificEventGroup _viewportSpecificEventGroup;
        /// <summary>
        /// ID-to-presentation map that mirrors the layer's children; its entries and the layer
        /// change together under a lock on this map.
        /// </summary>
        private Dictionary<FlightLineId, FinishedLinePresentation> _finishedLines;

        public FinishedLineLayer(ViewportSpecificEventGroup viewportSpecificEventGroup)
        {
            _viewportSpecificEventGroup = viewportSpecificEventGroup;
            _finishedLines = new Dictionary<FlightLineId, FinishedLinePresentation>();
        }

        public void AddLine(FlightLine line)
        {
            lock (_finishedLines)
            {
                // A duplicate ID is ignored, so the first presentation stays. Later capture
                // changes on that line appear only after it is removed and added again.
                if (!_finishedLines.ContainsKey(line.ID))
                {
                    FinishedLinePresentation finishedLinePresentation = new FinishedLinePresentation(line, _viewportSpecificEventGroup);

                    add(finishedLinePresentation);
                    _finishedLines.Add(line.ID, finishedLinePresentation);
                }
            }
        }
        public void RemoveLineIfExist(FlightLineId lineID)
        {
            lock (_finishedLines)
            {
                if (_finishedLines.ContainsKey(lineID))
                {
                    FinishedLinePresentation finishedLinePresentation;
                    _finishedLines.TryGetValue(lineID, out finishedLinePresentation);
                    // If the stored value is null, the layer is left alone, but the key is still
                    // removed below.
                    if(finishedLinePresentation != null)
                    {
                        Remove(finishedLinePresentation);
                    }
                    _finishedLines.Remove(lineID);
                }
            }
        }

        public void RemoveIfNotInList(List<FlightLineId> Ids)
        {
            // IDs are gathered first because removing entries while enumerating Keys would throw
            // InvalidOperationException. Example: with lines {A,B,C} held and Ids = {B}, A and C
            // are collected and then removed.
            List<FlightLineId> removingIds = new List<FlightLineId>();
            foreach (FlightLineId finishedLineId in _finishedLines.Keys)
            {
                if (!Ids.Contains(finishedLineId))
                {
                    removingIds.Add(finishedLineId);
                }
            }

            foreach (var removingId in removingIds)
            {
                RemoveLineIfExist(removingId);
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (_finishedLines)
            {
                // Only the map's entries are dropped here; the layer's own teardown follows in
                // base.Dispose.
                _finishedLines.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
