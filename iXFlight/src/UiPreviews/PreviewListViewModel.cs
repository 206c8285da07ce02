using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Caliburn.Micro;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.CaptureModel;
using iXFlight.Resources.CustomControls;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.UiPreviews
{
    /// <summary>
    /// Shows capture previews newest-first; while auto-scroll is off, new previews wait in a parked
    /// list and are moved to the top when it is switched back on.
    /// </summary>
    internal class PreviewListViewModel : PropertyChangedBase, IDataEventHandler
    {
	    private const int MaxListSize = 100; // Max 100 items in preview lists before deleting them

        private readonly DataEvent<int> _selectedCameraDataEvent;
        private readonly DataEvent<CaptureImageCollection> _selectedCollectionDataEvent;

        private bool _isDevelopmentGridVisible;
        private Action _disableAutoScroll;

        private int _selectedPreviewIndex;
        private ListBox _listbox;

        private TouchScrollViewer _thumbnailScroller;

        public BindableCollection<string> MessageList { get; } = new BindableCollection<string>();

        private enum EventId
        {
            kSelectedCameraEvent
        }

        public PreviewListViewModel(DataEvent<int> selectedCameraDataEventDataEvent,
            DataEvent<CaptureImageCollection> selectedCollectionDataEvent, Action disableAutoScroll)
        {
            _disableAutoScroll = disableAutoScroll;

            _selectedCameraDataEvent = selectedCameraDataEventDataEvent;
            _selectedCollectionDataEvent = selectedCollectionDataEvent;

            // Camera events are delivered through the dispatcher of the thread that builds this
            // object, so HandleDataEvent can touch the bound PreviewList.
            var eventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher,
                DispatcherPriority.Normal);

            _selectedCameraDataEvent.Subscribe(eventDispatcher, (int)EventId.kSelectedCameraEvent);
        }

        private bool _isAutoScrollEnabled = true;

        /// <summary>
        /// Preview list is the list of previews we are showing on screen
        /// </summary>
        public BindableCollection<PreviewListItemViewModel> PreviewList { get; set; } = new BindableCollection<PreviewListItemViewModel>();

        /// <summary>
        /// Holds previews that arrived while auto-scroll was off, oldest first, and is capped at
        /// MaxListSize.
        /// </summary>
        private readonly List<PreviewListItemViewModel> _previewParkedList = new List<PreviewListItemViewModel>();

        /// <summary>
        /// Check if this is visible when setting
        /// </summary>
        public bool IsDevelopmentGridVisible {
            get => _isDevelopmentGridVisible;
            set => Set(ref _isDevelopmentGridVisible, value);
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Only the camera-selection subscription is handled here; any other client id is
            // ignored.
            if (clientId != (int)EventId.kSelectedCameraEvent) return;

            var newCameraId = _selectedCameraDataEvent.Data;

            // Parked previews are not updated here and keep the camera they were created with.
            foreach (var preview in PreviewList)
            {
                preview.SetSelectedCamera(newCameraId);
            }
        }
        /// <summary>
        /// clear out the list over a sim reload
        /// </summary>
        public void Clear()
        {
            // Each removal disposes the item, so both lists are emptied one by one rather than
            // cleared.
            while (_previewParkedList.Count > 0)
            {
                RemoveOldestParked();
            }

            while (PreviewList.Count > 0)
            {
                RemoveOldestPreview();
            }
        }

        /// <summary>
        /// Clear the debug section (does not reset view)
        /// </summary>
        public void OnDebugClear()
        {
            MessageList.Clear();
        }

        /// <summary>
        /// Add an image collection to the list
        /// We also trim off the oldest image if the list is full
        /// </summary>
        /// <param name="imageCollection">Image model</param>
        public void AddImageCollection(CaptureImageCollection imageCollection)
        {
            var newImageId = imageCollection.Id;
            var index = 0;

            // A collection id already shown or parked is never added again; index counts its
            // position across both lists, PreviewList first.
            foreach (var viewModel in PreviewList)
            {
                if (viewModel.Id == newImageId)
                {
                    if (index != 0)
                    {
                        Logger.LogDebug("Why are we adding a collection twice, and it is not the first?");
                    }

                    return;
                }

                index++;
            }

            foreach (var viewModel in _previewParkedList)
            {
                if (viewModel.Id == newImageId)
                {
                    if (index != 0)
                    {
                        Logger.LogDebug("Why are we adding a collection twice, and it is not the first?");
                    }

                    return;
                }

                index++;
            }

            var newCollection = new PreviewListItemViewModel(imageCollection, 
                _selectedCameraDataEvent.Data,
                _selectedCollectionDataEvent,
                _disableAutoScroll)
            { IsSelected = IsAutoScrollEnabled };

            if (IsAutoScrollEnabled)
            {
                PreviewList.Insert(0, newCollection);
                ScrollToTop();
            }
            else
            {
                _previewParkedList.Add(newCollection);
	            while (_previewParkedList.Count > MaxListSize)
	            {
		            RemoveOldestParked();
	            }
            }

	        // This also runs after parking, but PreviewList only grows in the auto-scroll branch.
	        while (PreviewList.Count > MaxListSize)
	        {
                RemoveOldestPreview();
            }
        }

        /// <summary>
        /// Remove the oldest image from list - i.e. the last one because we add in LIFO order
        /// </summary>
        private void RemoveOldestPreview()
        {
            // Index 0 is always the newest, so the last entry is the oldest.
            var removed = PreviewList[PreviewList.Count - 1];

            PreviewList.RemoveAt(PreviewList.Count - 1);
            // Disposed after removal so the bound list never shows a disposed item.
            removed.Dispose();
        }

        /// <summary>
        /// Parked items are added at the end, so the first one is the oldest.
        /// </summary>
        private void RemoveOldestParked()
        {
            var removed = _previewParkedList[0];

            _previewParkedList.RemoveAt(0);
            removed.Dispose();
        }


        /// <summary>
        /// Autoscroll property (syncs for view setting, and sets this list in response to toggle button changes)
        /// </summary>
        public bool IsAutoScrollEnabled
        {
            set
            {
                // Only turning auto-scroll on does extra work; turning it off just stops new items
                // reaching PreviewList.
                Set(ref _isAutoScrollEnabled, value);

                if (value)
                {
                    // Parked items run oldest to newest, and each goes in at index 0, so the
                    // newest parked item ends up on top.
                    foreach (var previewParked in _previewParkedList)
                    {
                        PreviewList.Insert(0, previewParked);
                    }

                    _previewParkedList.Clear();

                    // Up to 100 visible plus 100 parked items can merge here, so trimming keeps
                    // only the newest 100.
                    while (PreviewList.Count > MaxListSize)
                    {
                        RemoveOldestPreview();
                    }

                    ScrollToTop();

                    if (PreviewList.Count > 0)
                    {
                        // Selects the newest item, matching what AddImageCollection does for a new
                        // preview while auto-scroll is on.
                        PreviewList[0].IsSelected = true;
                    }
                }
            }
            get => _isAutoScrollEnabled;
        }
        
        /// <summary>
        /// Selected image changed
        /// </summary>
        public int SelectedPreviewIndex
        {
            set
            {
                if (_selectedPreviewIndex != value)
                {
                    _selectedPreviewIndex = value;
                }
            }
            get => _selectedPreviewIndex;
        }
        /// <summary>
        /// Called on list view loaded event - for scroll services 
        /// </summary>
        /// <param name="sender"></param>
        public void OnListViewLoaded(object sender)
        {
            _listbox = (ListBox) sender;
        }

        public void OnThumbnailScrollLoaded(object sender)
        {
            _thumbnailScroller = (TouchScrollViewer)sender;
        }

        /// <summary>
        /// Just reset to top
        /// </summary>
        private void ScrollToTop()
        {
            // Does nothing until OnThumbnailScrollLoaded has stored the scroller.
            _thumbnailScroller?.ScrollToTop();
        }

        public void OnScrollChange(object sender, ScrollChangedEventArgs args)
        {
            // Any offset away from the top while auto-scroll is on turns it off, so the user can
            // look at older previews.
            if (args.VerticalOffset != 0.0 && _isAutoScrollEnabled)
            {
                // Deselect autoscroll
                _disableAutoScroll();
            }
        }
    }
}
