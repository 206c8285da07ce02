/*
 * Ties a window-scale preset to width and height scale factors in both directions. Choosing a
 * preset that has a table row writes its factors and hides the two manual settings. A preset with
 * no row, such as Custom, leaves the factors as they are and shows those settings. A width or
 * height change that leaves the pair matching no row switches the preset to Custom.
 */
using iXFlight.EventGroups;
using iXFlight.UiSettings;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;
using static iXFlight.EventGroups.FlightViewWindowSpecificEventGroup;

namespace iXFlight.EventHandlers.Settings
{
    internal class WindowScaleEventHandler : IDataEventHandler
    {
        private struct WindowSetup
        {
            public WindowsScalePreset preset;
            public double width;
            public double height;
        }
        
        /// <summary>
        /// Client ids given at subscribe time; HandleDataEvent switches on them to tell which event
        /// fired.
        /// </summary>
        private const int kSetupEvent = 0;
        private const int kHeightEvent = 1;
        private const int kWidthEvent = 2;
        private DataEvent<WindowsScalePreset> _windowScaleSetup;
        private DataEvent<double> _windowScaleWidth;
        private DataEvent<double> _windowScaleHeight;
        private Settings2Item _scaleWidthSetting;
        private Settings2Item _scaleHeightSetting;
        private int _heightKey;
        private int _widthKey;
        private DataEventDispatcher _dataEventDispatcher;
        /// <summary>
        /// Pairs here are the only ones the change handler accepts as non-Custom, e.g. 0.70 by 1.0
        /// is kept, while 0.80 by 1.0 switches to Custom.
        /// </summary>
        private WindowSetup[] SetupList = new WindowSetup[]
        {
            new WindowSetup { preset = WindowsScalePreset.Standard, width = 1.0, height = 1.0},
            new WindowSetup { preset = WindowsScalePreset.Lilliput1024x1280Portrait, width = 1.0, height = 0.70},
            new WindowSetup { preset = WindowsScalePreset.Lilliput1024x1280Landscape, width = 0.70, height = 1.0},
            new WindowSetup { preset = WindowsScalePreset.Lilliput576x720Portrait, width = 0.90, height = 0.70},
            new WindowSetup { preset = WindowsScalePreset.Lilliput576x720Landscape, width = 0.70, height = 0.90},
            new WindowSetup { preset = WindowsScalePreset.Lilliput480x640Portrait, width = 0.70, height = 0.50}
        };

        public WindowScaleEventHandler(DataEvent<WindowsScalePreset> windowScaleSetup, DataEvent<double> windowScaleWidth, DataEvent<double> windowScaleHeight,Settings2Item scaleWidthSetting, Settings2Item scaleHeightSetting)
        {
            _windowScaleSetup = windowScaleSetup;
            _windowScaleWidth = windowScaleWidth;
            _windowScaleHeight = windowScaleHeight;
            _scaleWidthSetting = scaleWidthSetting;
            _scaleHeightSetting = scaleHeightSetting;
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _windowScaleSetup.Subscribe(_dataEventDispatcher, kSetupEvent);
            // HandlePresets uses these returned keys to switch the two links off and back on.
            _widthKey = _windowScaleWidth.Subscribe(_dataEventDispatcher, kWidthEvent);
            _heightKey = _windowScaleHeight.Subscribe(_dataEventDispatcher,kHeightEvent);
            HandlePresets();
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case kSetupEvent:
                    HandlePresets();
                    break;
                case kHeightEvent:
                case kWidthEvent:
                    bool found = false;
                    
                    // Matching uses exact double equality, so a factor must equal a table value
                    // exactly.
                    foreach (var item in SetupList)
                    {
                        if (item.width == _windowScaleWidth.Data && item.height == _windowScaleHeight.Data)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        // When this write comes back as kSetupEvent, HandlePresets finds no row
                        // for Custom and shows width and height unchanged.
                        _windowScaleSetup.Data = WindowsScalePreset.Custom;
                    }
                    break;
            }
        }

        private void HandlePresets()
        {
            // Links stay off while both factors are written. Between the two writes the pair can
            // be mixed, e.g. width 0.90 with the old height 1.0 when moving to
            // Lilliput576x720Portrait. That pair matches no row and would flip the preset to
            // Custom.
            _windowScaleHeight.SetEnableLink(_heightKey, false);
            _windowScaleWidth.SetEnableLink(_widthKey, false);
            bool visibility = false;
            var windowPreset = _windowScaleSetup.Data;
            bool found = false ;
            foreach (var item in SetupList)
            {
                if (windowPreset == item.preset)
                {
                    _windowScaleWidth.Data = item.width;
                    _windowScaleHeight.Data = item.height;
                    found = true;
                    break;
                }
            }
            if (found)
            {
                visibility = false;
            }
            else
            {
                visibility = true;
            }
            _windowScaleHeight.SetEnableLink(_heightKey, true);
            _windowScaleWidth.SetEnableLink(_widthKey, true);
            _scaleWidthSetting.IsVisible = visibility;
            _scaleHeightSetting.IsVisible = visibility;
        }
    }
}
