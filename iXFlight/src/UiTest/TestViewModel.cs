/*
 * Backs a test window with developer tools: a deliberate crash button, debug and clear buttons
 * that write to TestEventGroup, a drop-down that sets the GPS logging state directly, an editor
 * for the flight plan's expected camera count, and a list of auto-test cases loaded from JSON. It
 * subscribes to the project-loaded event through a DataEventDispatcher and mirrors it into
 * IsProjectSelected for the view.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.ProjectManagement;
using iXFlight.Tests;
using iXFlight.UiCommon;
using iXFlight.UiTitleBar;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1WindowsFoundation.KeyboardManager;
using System.Windows.Input;

namespace iXFlight.UiTest
{
    internal class TestViewModel : UiWindow, IKeyboardHandler, IDataEventHandler
    {
        private enum EventId
        {
            kIsProjectLoaded
        }

        private FlightViewEventGroup _flightViewEventGroup = null;
        private ProjectManager _projectManager;
        private DataEventDispatcher _dataEventDispatcher;
        private FlightPlanDataEventGroup _flightPlanDataEventGroup;
        private TestEventGroup _testEventGroup;

        private TestCases _testCases;

        public TestViewModel( IPreviewKeyboardHandler keyboardHandler, FlightViewEventGroup flightViewEventGroup, ProjectManager projectManager, TestEventGroup testEventGroup) :
                    base("TestWindow","iX Flight Pro TestWindow", keyboardHandler)
        {
            _flightViewEventGroup = flightViewEventGroup;
            _projectManager = projectManager;
            _testEventGroup = testEventGroup;
            // Events are delivered on the dispatcher of the thread that builds this view model, at
            // Render priority, and end up in HandleDataEvent.
            _dataEventDispatcher = new DataEventDispatcher((IDataEventHandler)this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Render);


            _flightViewEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher);



            _testCases = new TestCases();
            // Test cases are read once, at construction; AutoTestStateList returns their names.
            _testCases.LoadJson();

            Logger.LogDebug($"{_testCases}");
        }


        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view,context);
        }

        protected override void OnViewLoaded(object view)
        {
            // The title bar is created once the view has loaded, and its close callback closes
            // this window. The change is raised because TitleBar has no notifying setter.
            TitleBar = new TitleBarViewModel(this, () => TryCloseAsync());
            NotifyOfPropertyChange(() => TitleBar);
        }

        protected override void OnViewReady(object view)
        {
            base.OnViewReady(view);
        }

        public override Task TryCloseAsync(bool? dialogResult = null)
        {
            return base.TryCloseAsync(dialogResult);
        }

        public void OnKeyDown(KeyEventArgs args) { }
        public void OnKeyUp(KeyEventArgs args) { }

        public void OnCrashTest()
        {
            Logger.LogDebug("OnCrashTest(): pressed");
            // Throws on purpose so crash handling can be tried from the UI.
            throw new DeliberateCrashException("TestWindow crash test button pushed");
        }

        #region PROPERTIES

        public TitleBarViewModel TitleBar { get; private set; }

        public int ExpectedCameraCount { get; set; }

        /// <summary>
        /// Built from the enum names on every read, so each entry parses back in the setter of
        /// OnGpsLoggingStateDrop.
        /// </summary>
        public List<string> GpsLoggingStateList => Enum.GetValues(typeof(GpsLoggingState)).Cast<GpsLoggingState>().Select(v => v.ToString()).ToList();
        public string OnGpsLoggingStateDrop
        {
            get { return _flightViewEventGroup.GpsLoggingStatusDataEvent.Data.ToString(); }
            set
            {
                // Enum.Parse throws ArgumentException for a name that is not a GpsLoggingState
                // member; values from GpsLoggingStateList always parse.
                _flightViewEventGroup.GpsLoggingStatusDataEvent.Data = (GpsLoggingState)Enum.Parse(typeof(GpsLoggingState), value);

                NotifyOfPropertyChange(() => OnGpsLoggingStateDrop);
            }
        }
        public void OnGpsLoggingStatePreviewDrop()
        {
            NotifyOfPropertyChange(() => GpsLoggingStateList);
        }
        public bool IsProjectSelected { get; set; }

        public bool IsDebug { get; set; }

        #endregion PROPERTIES

        public void OnDebugButtonPressed()
        {
            Logger.LogDebug("[TestWindow] -> Debug button pressed");
            // Copies the current IsDebug value into the event group; the clear button always
            // writes true.
            _testEventGroup.IsDebugPressed.Data = IsDebug;
        }

        public void OnDebugClearButtonPressed()
        {
            Logger.LogDebug("[TestWindow] -> Debug clear button pressed");
            _testEventGroup.IsClearPressed.Data = true;
        }

        /// <summary>
        /// Takes the flight plan group from the current project when one is loaded and named; an
        /// empty name logs an error and stops. When no project is loaded, the group cached by an
        /// earlier call is used, and with none cached the method logs an error and returns.
        /// </summary>
        public void OnChangeExpectedCameraCount()
        {
            if (_flightViewEventGroup.IsProjectLoaded.Data)
            {
                if (_projectManager.CurrentProject != null)
                {
                    var projectName = _projectManager.CurrentProject.ProjectName;
                    Logger.LogDebug("Project: " + projectName);
                    if (projectName.Length > 0)
                    {
                        _flightPlanDataEventGroup = _projectManager.CurrentProject.FlightPLanEventGroup;
                    }
                    else
                    {
                        Logger.LogError("No project opened, cannot change expected camera number!");
                        return;
                    }
                }
            }

            if (_flightPlanDataEventGroup == null)
            {
                Logger.LogError("No project opened, cannot change expected camera number!");
                return;
            }

            Logger.LogDebug($"Changed flightplan to {ExpectedCameraCount} cameras");
            _flightPlanDataEventGroup.ExpectedCamerasCount.Data = ExpectedCameraCount;
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // clientId is read as an EventId; only kIsProjectLoaded (0) is handled, and other ids
            // are ignored.
            switch ((EventId)clientId)
            {
                case EventId.kIsProjectLoaded:
                    Logger.LogDebug($"Project loaded event {_flightViewEventGroup.IsProjectLoaded.Data}");
                    IsProjectSelected = _flightViewEventGroup.IsProjectLoaded.Data;
                    NotifyOfPropertyChange(() => IsProjectSelected);
                    break;
            }
        }
        public List<string> AutoTestStateList { get { return _testCases.Names; } }

        /// <summary>
        /// Stores the chosen name in TestCase; the getter reads it back.
        /// </summary>
        public string AutoTestStateDrop
        {
            get { return TestCase; }
            set
            {
                TestCase = value;
                NotifyOfPropertyChange(() => AutoTestStateList);
            }
        }
        public void OnAutoTestPreviewDrop()
        {
            NotifyOfPropertyChange(() => AutoTestStateList);
        }

        public string TestCase { get; set; }

    }
}
