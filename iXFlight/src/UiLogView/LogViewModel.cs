/*
 * Exposes a log sink's line collection for display and keeps the view pinned to the newest lines.
 * ScrollChanged receives the view's scroll events and decides from each one whether the user moved
 * the scroll position or new content made the extent grow. While auto-scroll is on, growth pushes
 * a new VerticalOffset, and change notification tells the view to move there.
 */
using Caliburn.Micro;
using P1Infrastructure.Logging;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiLogView
{
    //=============================================================================================================================
    internal class LogViewModel : PropertyChangedBase
    {
        //-------------------------------------------------------------------------------------------------------------------------
        public LogViewModel(BufferSink sink)
        {
            // Keeps the sink's own collection instance rather than a copy, so changes made to it
            // through the sink are visible through Buffer.
            Buffer = sink.Buffer;
        }

        //---------------------------------------------------------------------------------------------------------------------
        public void ScrollChanged(object sender, RoutedEventArgs args)
        {
            // Events that do not come from a ScrollViewer, or are not scroll-changed events, are
            // ignored.
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null)
                return;
            var scollChangedArgs = args as ScrollChangedEventArgs;
            if (scollChangedArgs == null)
                return;

            // User driven scroll
            if (scollChangedArgs.ExtentHeightChange == 0)
            {
                // An unchanged extent means only the offset moved, so this is treated as the user
                // scrolling: being exactly at ScrollableHeight turns following on, and any other
                // position turns it off.
                if (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight)
                {
                    // Scrolled to bottom. Turn ON auto-scroll
                    _autoScroll = true;
                }
                else
                {
                    // Not at bottom - Turn OFF auto-scroll
                    _autoScroll = false;
                }
            }

            // Auto-scroll
            if (_autoScroll && scollChangedArgs.ExtentHeightChange != 0)
            {
                // Content grew while following, so the offset is set to the full extent height,
                // which is at or past the last scrollable position and keeps the newest lines in
                // view.
                VerticalOffset = scrollViewer.ExtentHeight;
            }
        }

        //---------------------------------------------------------------------------------------------------------------------
        public void SizeChanged(object sender)
        {
        }

        //---------------------------------------------------------------------------------------------------------------------
        public ObservableCollection<string> Buffer { get; }

        //---------------------------------------------------------------------------------------------------------------------
        public double VerticalOffset
        {
            get { return _verticalOffset; }
            set
            {
                // When the buffer is full, the offset must be changed
                // to remain pointing at the last lines. This is done
                // by inserting a small amount to avoid the ScrollChanged
                // even not to be called which will set _autoScroll to false.
                if (_verticalOffset == value)
                {
                    // Example: the offset is 500 and 500 is set again. Storing 500.01 hands the
                    // view a value different from the one it already holds. A later 500 then
                    // differs from 500.01 and is stored unchanged.
                    _verticalOffset = value + 0.01;
                }
                else
                {
                    _verticalOffset = value;
                }

                // Raised on every set, including when the value was nudged.
                NotifyOfPropertyChange(nameof(VerticalOffset));
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------
        private double _verticalOffset;

        //-------------------------------------------------------------------------------------------------------------------------
        private bool _autoScroll = true;
    }
}
