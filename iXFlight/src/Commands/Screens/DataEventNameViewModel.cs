/*
 * Represents one data event name in the recorder screen's list. Recorded forwards each change to
 * the shared recorder, adding or removing the name. IsVisible, set by the filter, drives the row's
 * Visibility and Height.
 */
using System.Windows;
using P1Infrastructure.DataEventRecorder;

using Caliburn.Micro;

namespace iXFlight.Commands.Screens
{
    internal class DataEventNameViewModel : PropertyChangedBase
    {
        public DataEventNameViewModel(DataEventRecorder recorder)
        {
            _recorder = recorder;
        }

        public string DataEventName { get; set; }

        public bool Recorded
        {
            get
            {
                return _recorded;
            }
            // Every assignment calls the recorder, even when the value is unchanged, and needs
            // DataEventName set first.
            set
            {
                _recorded = value;
                if (_recorded)
                {
                    _recorder?.AddDataEvent(DataEventName);
                }
                else
                {
                    _recorder?.RemoveDataEvent(DataEventName);
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            // A hidden row is both collapsed and given zero height, while a shown row gets height
            // 22. Only Visibility and Height are notified, not IsVisible itself.
            set
            {
                _isVisible = value;
                if (_isVisible)
                {
                    Visibility = Visibility.Visible;
                    Height = 22;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                    Height = 0;
                }
                NotifyOfPropertyChange("Visibility");
                NotifyOfPropertyChange("Height");
            }
        }

        public double Height { get; set; }

        public Visibility Visibility { get; set; }

        #region Data
        private bool _recorded = false;
        private DataEventRecorder _recorder;
        private bool _isVisible = true;
        #endregion
    }
}
