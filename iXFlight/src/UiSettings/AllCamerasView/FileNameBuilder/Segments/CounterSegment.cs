/*
 * Numbering segment that starts at 1 and goes up by one each time the file name building service
 * reports a change of ProducedName, but only while the segment is marked in use. The value is kept
 * twice, as the int in _counter and as its formatted text in MutableContent. The Counter setter
 * writes both. Text edits are parsed back in OnSetMutableContent, where values below 1 are clamped
 * to 1 and text that does not parse is reverted to the current counter.
 */
using System.ComponentModel;
using EngineUtils;
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.FileNameBuilder.Segments;
using iXFlight.UiSettings.AllCamerasView.FileNameBuilder.FileNameBuildingService;
using System;
using P1Infrastructure.Logging;

namespace iXFlight.UiSettings.AllCamerasView.FileNameBuilder.Segments
{
    /// <summary>
    /// "Value" of the counter is a 6 digit string containing a counter value
    /// </summary>
    internal class CounterSegment : MutableSegmentBase<IFileNameParams>
    {
        private int _counter;

        public CounterSegment(string displayName, IFileNameBuildingService producer)
        {
            DisplayName = displayName;
            Counter = 1;
            WeakEventHandler.PropertyChanged(producer, this, (service, a, args) =>
            {
                if (args.PropertyName == nameof(FileNameBuildingService.FileNameBuildingService.ProducedName))
                {
                    UpdateCounter();
                }
            });
        }

        /// <summary>
        /// Turns edited text back into the counter. Example: "42" stores 42 in the field only,
        /// since the text already holds it. "0" or "-3" sets Counter to 1, which also rewrites the
        /// text. "abc" throws in int.Parse, and the text is rebuilt from the unchanged counter.
        /// </summary>
        protected override void OnSetMutableContent()
        {
            try
            {
                var newCounter = int.Parse(MutableContent);
                if (Counter == newCounter)
                {
                    return;// nothing to do
                }

                if (newCounter < 1)
                {
                    Counter = 1; // segment takes care to stay withing a specified range
                    Logger.LogError($"CounterSegment: counter value = {1}. Cannot set lower value than that");
                }
                else
                {
                    _counter = newCounter;
                    Logger.LogDebug($"CounterSegment: new counter value {MutableContent}");
                }
            }
            catch (Exception)
            {
                Logger.LogError($"CounterSegment: cannot set new counter value {MutableContent}");
                MutableContent = CounterToString(_counter);
            }
        }

        /// <summary>
        /// Counts only while the segment is marked in use, so a counter that is not in the building
        /// list keeps its value as names are produced.
        /// </summary>
        private void UpdateCounter()
        {
            if (IsInUse)
            {
                Counter++;
            }
        }

        private string CounterToString(int counter)
        {
            return counter.ToString(CounterConstants.CounterStringFormat);
        }

        #region properties

        /// <summary>
        /// Setting the counter also rewrites MutableContent with
        /// CounterConstants.CounterStringFormat, which keeps the text in step with the int.
        /// </summary>
        public int Counter
        {
            get => _counter;
            set
            {
                _counter = value;
                MutableContent = CounterToString(_counter);
            }
        }

        #endregion

    }
}
