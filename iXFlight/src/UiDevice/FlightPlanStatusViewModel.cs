/*
 * Shows the current project's flight plan as a checklist entry. The entry has labelled text rows
 * for plan validity, AOI, camera counts, DTM, flight lines and capture counters, plus pre-flight
 * tests whose outcome sets Status, StatusText and the shared FlightPlanState event.
 * SetupDataEvents must run once a project is current: it drops earlier subscriptions, subscribes
 * the project's FlightPlanDataEventGroup events to the dispatcher under EventId client ids, and
 * rebuilds and fills the rows. DataEventHandler then maps each client id back to one row and
 * rewrites its text and colour from the event group. RunTests runs the selected tests one after
 * another on a background task; the load and camera tests write their verdicts back into the event
 * group, and camera-count changes or a chosen AOI start a new run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Logics;
using iXFlight.FlightManagement.Plan.PopupROI;
using iXFlight.ProjectManagement;
using iXFlight.UiDevice.DeviceStatusItems;
using iXFlight.UiPreFlight.ChecklistItems;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using ICheckListItem = iXFlight.UiPreFlight.ChecklistItems.ICheckListItem;
using static iXFlight.UiPreFlight.ChecklistItems.IPreFlightTest;

namespace iXFlight.UiDevice
{
    /// <summary>
    /// Tests, StatusItems, ButtonItems, Status, StatusText and _dataEventDispatcher are inherited
    /// from DeviceStatusViewModel; this class fills and drives them.
    /// </summary>
    class FlightPlanStatusViewModel : DeviceStatusViewModel
    {
        #region private members

        /// <summary>
        /// Created on the first read of the SelectROIDialogViewModel property and kept afterwards.
        /// </summary>
        private SelectROIDialogViewModel _selectROIDialogViewModel;

        /// <summary>
        /// InitializeText creates these row objects anew on each SetupDataEvents call, and
        /// DataEventHandler writes into whichever instances are current. The handler therefore
        /// needs InitializeText to have run first.
        /// </summary>
        private DeviceStatusItemText _stateItem;
        private DeviceStatusItemText _roiTitleItem;
        private DeviceStatusItemText _elevationItem;
        private DeviceStatusItemText _flightLinesItem;
        private DeviceStatusItemText _capturePointsItem;
        private DeviceStatusItemText _capturesWaiting;
        private DeviceStatusItemText _capturesTaken;
        private DeviceStatusItemText _capturesMissed;
        private DeviceStatusItemText _capturesDeleted;
        private DeviceStatusItemText _capturesSaved;
        private DeviceStatusItemText _imagesNotSaved;
        private DeviceStatusItemText _expectedCamerasItem;

        /// <summary>
        /// Both tests are created once in the constructor and stay in Tests for the object's life;
        /// PlanFolder forwards its value into _loadProjectTest.
        /// </summary>
        private TryLoadProjectTest _loadProjectTest;
        private ExpectedCamerasTest _expectedCamerasTest;

        /// <summary>
        /// Event group of the project that was current at the last SetupDataEvents call. It is null
        /// until then, which OnTerminate uses to tell that nothing is subscribed.
        /// </summary>
        private FlightPlanDataEventGroup _eventGroup;
        private readonly ProjectManager _projectManager;

        /// <summary>
        /// Outgoing plan verdict, written both by the kStatusId branch of DataEventHandler and at
        /// the end of each RunTests, so whichever runs last decides its value.
        /// </summary>
        private DataEvent<FlightPlanState> _flightPlanStateDataEvent;

        /// <summary>
        /// Client ids passed with every Subscribe call and cast back in DataEventHandler to pick a
        /// row. SetupDataEvents also replays ids 0 to 10 as literal integers, so these numbers must
        /// keep their values. kExpectedCameras is shared by two events, the planned and the
        /// connected camera count.
        /// </summary>
        private enum EventId
        {
            kStatusId = 0,
            kROIFileTitle = 1,
            kHasElevationData = 2,
            kNumberOfFlightLinesStatusId = 3,
            kNumberOfCapturePointsStatusId = 4,
            kNumberOfCapturesWaitingStatusId = 5,
            kNumberOfCapturesTakenStatusId = 6,
            kNumberOfCapturesMissedStatusId = 7,
            kNumberOfCapturesDeletedStatusId = 8,
            kNumberOfCapturesSavedStatusId = 9,
            kNumberOfImagesNotSavedStatusId = 10,
            kExpectedCameras = 11
        }

        /// <summary>
        /// Passed to every DeviceStatusItemText that InitializeText creates.
        /// </summary>
        private readonly DataEvent<string> _skinEvent;
        private readonly FlightManager _flightManager;
        /// <summary>
        /// Folder of the loaded plan; while it is null the AOI button does nothing.
        /// </summary>
        private string _planFolder;

        #endregion

        /// <summary>
        /// Wires up only the parts that do not depend on a project: the two tests, the default No
        /// Plan Loaded state and the AOI button. Event subscriptions and rows wait for
        /// SetupDataEvents.
        /// </summary>
        public FlightPlanStatusViewModel(ProjectManager projectManager, FlightManager flightManager, DataEvent<FlightPlanState> flightPlanStateDataEvent, DataEvent<string> skinDataEvent)
            : base("Flight Plan")
        {
            _projectManager = projectManager;
            _flightManager = flightManager;
            _flightPlanStateDataEvent = flightPlanStateDataEvent;
            _skinEvent = skinDataEvent;

            // Severity 1 makes a failure of this test end a run as FlightPlanState.Bad rather than
            // Warning; IsSelected true keeps it in every RunTests pass.
            _loadProjectTest = new TryLoadProjectTest(flightManager, _projectManager, this)
            {
                Severity = 1,
                IsSelected = true
            };

            // Receives the live connected-camera event rather than a count, so each run compares
            // the value current at that time.
            _expectedCamerasTest = new ExpectedCamerasTest(flightManager.CameraSystemSettingsGroup.ActiveCamerasCount, _projectManager, this)
            {
                Severity = 1,
                IsSelected = true
            };

            // RunTests walks Tests in this order, so the load test runs before the camera test.
            Tests.Add(_loadProjectTest);
            Tests.Add(_expectedCamerasTest);

            Status = ICheckListItem.CheckListItemStatus.Unknown;
            StatusText = "No Plan Loaded";


            // Pressing the button calls RegionOfInterestSelection.
            CheckListItemButton selectRoiButton = new CheckListItemButton("Area Of Interest..", RegionOfInterestSelection);

            ButtonItems.Add(selectRoiButton);
        }

        /// <summary>
        /// Binds this view model to the project that is current now and should be called after each
        /// project change. CurrentProject must be set before the call. Calling it again is allowed:
        /// an existing group is unsubscribed first, so events of the old project no longer reach
        /// this object.
        /// </summary>
        public void SetupDataEvents()
        {
            if (_eventGroup != null)
            {
                OnTerminate();
            }

            FlightPlanDataEventGroup eventGroup = _projectManager.CurrentProject.FlightPLanEventGroup;
            _eventGroup = eventGroup;

            // Each event is registered with its own EventId so DataEventHandler can tell them
            // apart. The IsROIValid event drives the AOI row, which shows both the title and the
            // validity colour.
            _eventGroup.IsFlightPlanValid.Subscribe(_dataEventDispatcher, (int)EventId.kStatusId);
            _eventGroup.IsROIValid.Subscribe(_dataEventDispatcher, (int)EventId.kROIFileTitle);
            _eventGroup.HasElevationData.Subscribe(_dataEventDispatcher, (int)EventId.kHasElevationData);
            _eventGroup.NumberOfFlightLines.Subscribe(_dataEventDispatcher, (int)EventId.kNumberOfFlightLinesStatusId);
            _eventGroup.NumberOfCapturePoints.Subscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturePointsStatusId);
            _eventGroup.NumberOfCapturesWaiting.Subscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturesWaitingStatusId);
            _eventGroup.NumberOfCapturesTaken.Subscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturesTakenStatusId);
            _eventGroup.NumberOfCapturesMissed.Subscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturesMissedStatusId);
            _eventGroup.NumberOfCapturesDeleted.Subscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturesDeletedStatusId);
            _eventGroup.NumberOfCapturesSaved.Subscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturesSavedStatusId);
            _eventGroup.NumberOfImagesNotSaved.Subscribe(_dataEventDispatcher, (int)EventId.kNumberOfImagesNotSavedStatusId);

            // Both camera counts map to kExpectedCameras, so a change on either side redraws the
            // same row and starts RunTests.
            _eventGroup.ExpectedCamerasCount.Subscribe(_dataEventDispatcher, (int)EventId.kExpectedCameras); ;
            _flightManager.CameraSystemSettingsGroup.ActiveCamerasCount.Subscribe(_dataEventDispatcher, (int)EventId.kExpectedCameras);

            // A selection in the AOI dialog reruns every selected test; OnTerminate removes this
            // handler again.
            SelectROIDialogViewModel.OnROISelected += RerunROITest;

            // Order matters here. Rows must exist before HandleDataEvent writes to them, and
            // ClearOldData resets Status to Unknown and the tests' data before the first refresh.
            InitializeText(_skinEvent);
            ClearOldData();
            HandleDataEvent(0, _eventGroup.IsFlightPlanValid);

            // Ids 1 to 10 are replayed with a null event. Every matching case of DataEventHandler
            // reads its value from _eventGroup and ignores the argument, which only the default
            // branch would use. kExpectedCameras is not replayed, so no test run starts from here.
            HandleDataEvent(1, null);
            HandleDataEvent(2, null);
            HandleDataEvent(3, null);
            HandleDataEvent(4, null);
            HandleDataEvent(5, null);
            HandleDataEvent(6, null);
            HandleDataEvent(7, null);
            HandleDataEvent(8, null);
            HandleDataEvent(9, null);
            HandleDataEvent(10, null);
        }

        /// <summary>
        /// Maps a subscription id to its row and redraws that row from current values. Only two
        /// cases act beyond their row: kStatusId publishes FlightPlanState, and kExpectedCameras
        /// writes IsExpectedCamerasValid and starts RunTests.
        /// </summary>
        protected override void DataEventHandler(int clientId, DataEventBase dataEvent)
        {
            EventId eventId = (EventId)clientId;
            switch (eventId)
            {
                case EventId.kStatusId:
                    {
                        bool isFlightPlanValid = _eventGroup.IsFlightPlanValid.Data;
                        // Convert.ToString on a bool gives True or False, which is shown as is.
                        _stateItem.Text = Convert.ToString(isFlightPlanValid);

                        if (isFlightPlanValid)
                        {
                            _stateItem.ForegroundName = DeviceStatusViewModel.GoodColor;
                            // Publishes a verdict straight from the validity flag, alongside the
                            // one RunTests publishes. For example, TryLoadProjectTest setting the
                            // flag to false leads here to Bad.
                            _flightPlanStateDataEvent.Data = FlightPlanState.Good;
                        }
                        else
                        {
                            _stateItem.ForegroundName = DeviceStatusViewModel.BadColor;
                            _flightPlanStateDataEvent.Data = FlightPlanState.Bad;
                        }
                    }
                    break;

                case EventId.kROIFileTitle:
                    // This case is subscribed through IsROIValid yet also shows ROIShapeFileTitle,
                    // so the title is refreshed whenever validity changes. An empty title is shown
                    // as -Missing-.
                    _roiTitleItem.Text = _eventGroup.ROIShapeFileTitle.Data;
                    if(_roiTitleItem.Text == "")
                    {
                        _roiTitleItem.Text = "-Missing-";
                    }
                    if(_eventGroup.IsROIValid.Data)
                    {
                        _roiTitleItem.ForegroundName = DeviceStatusViewModel.GoodColor;
                    }
                    else
                    {
                        _roiTitleItem.ForegroundName = DeviceStatusViewModel.BadColor;
                    }
                     break;

                case EventId.kHasElevationData:
                    // Shown as Found or -Missing-, while InitializeText writes Yes or No for the
                    // same flag until this case first runs.
                    _elevationItem.Text = _eventGroup.HasElevationData.Data ? "Found" : "-Missing-";
                    break;

                case EventId.kNumberOfFlightLinesStatusId:
                    {
                        int numberOfFlightLines = _eventGroup.NumberOfFlightLines.Data;
                        _flightLinesItem.Text = Convert.ToString(numberOfFlightLines);
                    }
                    break;

                case EventId.kNumberOfCapturePointsStatusId:
                    {
                        int numberOfCapturePoints = _eventGroup.NumberOfCapturePoints.Data;
                        _capturePointsItem.Text = Convert.ToString(numberOfCapturePoints);
                    }
                    break;

                case EventId.kNumberOfCapturesWaitingStatusId:
                    {
                        int numberOfCapturesWaiting = _eventGroup.NumberOfCapturesWaiting.Data;
                        _capturesWaiting.Text = Convert.ToString(numberOfCapturesWaiting);
                    }
                    break;

                case EventId.kNumberOfCapturesTakenStatusId:
                    {
                        int numberOfCapturesTaken = _eventGroup.NumberOfCapturesTaken.Data;
                        _capturesTaken.Text = Convert.ToString(numberOfCapturesTaken);
                    }
                    break;

                case EventId.kNumberOfCapturesMissedStatusId:
                    {
                        int numberOfCapturesMissed = _eventGroup.NumberOfCapturesMissed.Data;
                        _capturesMissed.Text = Convert.ToString(numberOfCapturesMissed);
                    }
                    break;

                case EventId.kNumberOfCapturesDeletedStatusId:
                    {
                        int numberOfCapturesDeleted = _eventGroup.NumberOfCapturesDeleted.Data;
                        _capturesDeleted.Text = Convert.ToString(numberOfCapturesDeleted);
                    }
                    break;

                case EventId.kNumberOfCapturesSavedStatusId:
                    {
                        int numberOfCapturesSaved = _eventGroup.NumberOfCapturesSaved.Data;
                        _capturesSaved.Text = Convert.ToString(numberOfCapturesSaved);
                    }
                    break;

                case EventId.kNumberOfImagesNotSavedStatusId:
                    {
                        int numberOfImagesNotSaved = _eventGroup.NumberOfImagesNotSaved.Data;
                        _imagesNotSaved.Text = Convert.ToString(numberOfImagesNotSaved);
                    }
                    break;

                case EventId.kExpectedCameras:
                    {
                        // Example: 4 planned and 4 connected gives "Expected 4 cameras, 4
                        // connected" in the good colour. 4 planned and 5 connected shows the bad
                        // colour, because this check compares for equality.
                        string texts = $"Expected {_eventGroup.ExpectedCamerasCount.Data} cameras, {_flightManager.CameraSystemSettingsGroup.ActiveCamerasCount.Data} connected";
                        _expectedCamerasItem.Text = texts;
                        if (_eventGroup.ExpectedCamerasCount.Data == _flightManager.CameraSystemSettingsGroup.ActiveCamerasCount.Data)
                        {
                            _expectedCamerasItem.ForegroundName = DeviceStatusViewModel.GoodColor;
                            // Here the flag comes from an equality check. The RunTests started
                            // below runs ExpectedCamerasTest, which writes the flag again later
                            // with its own at-least rule; 5 connected for 4 planned passes there.
                            _eventGroup.IsExpectedCamerasValid.Data = true;
                        }
                        else
                        {
                            _expectedCamerasItem.ForegroundName = DeviceStatusViewModel.BadColor;
                            _eventGroup.IsExpectedCamerasValid.Data = false;
                        }
                        // The returned task is not awaited, so the handler returns while the tests
                        // still run in the background.
                        RunTests();
                    } 
                    break;

                default:
                    // Reached only for an id outside the enum, and dataEvent must then be non-null
                    // because its Name is read.
                    Logger.LogWarning("Unexpected event received: " + dataEvent.Name);
                    break;
            }
        }

        /// <summary>
        /// Reverses SetupDataEvents with the same event and id pairs and does nothing before the
        /// first setup. _eventGroup keeps its value afterwards.
        /// </summary>
        protected override void OnTerminate()
        {
            if (_eventGroup == null)
            {
                return;
            }

            SelectROIDialogViewModel.OnROISelected -= RerunROITest;

            _eventGroup.IsFlightPlanValid.Unsubscribe(_dataEventDispatcher, (int)EventId.kStatusId);
            _eventGroup.IsROIValid.Unsubscribe(_dataEventDispatcher, (int)EventId.kROIFileTitle);
            _eventGroup.HasElevationData.Unsubscribe(_dataEventDispatcher, (int)EventId.kHasElevationData);
            _eventGroup.NumberOfFlightLines.Unsubscribe(_dataEventDispatcher, (int)EventId.kNumberOfFlightLinesStatusId);
            _eventGroup.NumberOfCapturePoints.Unsubscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturePointsStatusId);
            _eventGroup.NumberOfCapturesWaiting.Unsubscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturesWaitingStatusId);
            _eventGroup.NumberOfCapturesTaken.Unsubscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturesTakenStatusId);
            _eventGroup.NumberOfCapturesMissed.Unsubscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturesMissedStatusId);
            _eventGroup.NumberOfCapturesDeleted.Unsubscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturesDeletedStatusId);
            _eventGroup.NumberOfCapturesSaved.Unsubscribe(_dataEventDispatcher, (int)EventId.kNumberOfCapturesSavedStatusId);
            _eventGroup.NumberOfImagesNotSaved.Unsubscribe(_dataEventDispatcher, (int)EventId.kNumberOfImagesNotSavedStatusId);

            _eventGroup.ExpectedCamerasCount.Unsubscribe(_dataEventDispatcher, (int)EventId.kExpectedCameras);
            _flightManager.CameraSystemSettingsGroup.ActiveCamerasCount.Unsubscribe(_dataEventDispatcher, (int)EventId.kExpectedCameras);
        }

        /// <summary>
        /// Rebuilds every row from the event group's current values in display order and colours
        /// the validity, AOI and camera rows. Clearing StatusItems first keeps repeated
        /// SetupDataEvents calls from stacking duplicate rows.
        /// </summary>
        private void InitializeText(DataEvent<string> skinDataEvent)
        {
            // Update the StatusItems with FlightPlaning-specific items.
            StatusItems.Clear();

            string isFlightPlanValidString = Convert.ToString(_eventGroup.IsFlightPlanValid.Data);
            _stateItem = new DeviceStatusItemText("Plan is valid", isFlightPlanValidString, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_stateItem);

            if (_eventGroup.IsFlightPlanValid.Data)
            {
                _stateItem.ForegroundName = DeviceStatusViewModel.GoodColor;
            }
            else 
            { 
                _stateItem.ForegroundName = DeviceStatusViewModel.BadColor; 
            }

            string roiFileTitle = _eventGroup.ROIShapeFileTitle.Data;
            // Unlike DataEventHandler, an empty title is shown here as is, not as -Missing-.
            _roiTitleItem = new DeviceStatusItemText("Area Of Interest (AOI)", roiFileTitle, DeviceStatusViewModel.NormalColor, skinDataEvent);
            if(_eventGroup.IsROIValid.Data)
            {
                _roiTitleItem.ForegroundName = DeviceStatusViewModel.GoodColor;
            }
            else
            {
                _roiTitleItem.ForegroundName = DeviceStatusViewModel.BadColor;
            }
            StatusItems.Add(_roiTitleItem);

            // Same rule as the kExpectedCameras case: the colour is good only when planned equals
            // connected.
            string expectedString = $"Expected {_eventGroup.ExpectedCamerasCount.Data}  cameras, {_flightManager.CameraSystemSettingsGroup.ActiveCamerasCount.Data} connected";
            _expectedCamerasItem = new DeviceStatusItemText("Expected cameras", expectedString, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_expectedCamerasItem);
            if(_eventGroup.ExpectedCamerasCount.Data == _flightManager.CameraSystemSettingsGroup.ActiveCamerasCount.Data)
            {
                _expectedCamerasItem.ForegroundName = DeviceStatusViewModel.GoodColor;
            }
            else
            {
                _expectedCamerasItem.ForegroundName = DeviceStatusViewModel.BadColor;
            }

            string hasElevation = _eventGroup.HasElevationData.Data ? "Yes" : "No";
            _elevationItem = new DeviceStatusItemText("Digital Terrain Model (DTM)", hasElevation, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_elevationItem);

            string numberOfFlightLinesString = Convert.ToString(_eventGroup.NumberOfFlightLines.Data);
            _flightLinesItem = new DeviceStatusItemText("Flight Lines", numberOfFlightLinesString, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_flightLinesItem);

            string numberOfCapturePointsString = Convert.ToString(_eventGroup.NumberOfCapturePoints.Data);
            _capturePointsItem = new DeviceStatusItemText("Capture Points", numberOfCapturePointsString, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_capturePointsItem);

            string numberOfCapturesWaitingString = Convert.ToString(_eventGroup.NumberOfCapturesWaiting.Data);
            _capturesWaiting = new DeviceStatusItemText("Captures Waiting", numberOfCapturesWaitingString, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_capturesWaiting);

            string numberOfCapturesTakenString = Convert.ToString(_eventGroup.NumberOfCapturesTaken.Data);
            _capturesTaken = new DeviceStatusItemText("Captures Taken", numberOfCapturesTakenString, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_capturesTaken);

            string numberOfCapturesMissedString = Convert.ToString(_eventGroup.NumberOfCapturesMissed.Data);
            _capturesMissed = new DeviceStatusItemText("Captures Missed", numberOfCapturesMissedString, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_capturesMissed);

            string numberOfCapturesDeletedString = Convert.ToString(_eventGroup.NumberOfCapturesDeleted.Data);
            _capturesDeleted = new DeviceStatusItemText("Captures Deleted", numberOfCapturesDeletedString, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_capturesDeleted);

            string numberOfCapturesSavedString = Convert.ToString(_eventGroup.NumberOfCapturesSaved.Data);
            _capturesSaved = new DeviceStatusItemText("Captures Saved", numberOfCapturesSavedString, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_capturesSaved);

            string numberOfImagesNotSavedString = Convert.ToString(_eventGroup.NumberOfImagesNotSaved.Data);
            _imagesNotSaved = new DeviceStatusItemText("Unsaved Images", numberOfImagesNotSavedString, DeviceStatusViewModel.NormalColor, skinDataEvent);
            StatusItems.Add(_imagesNotSaved);

        }

        /// <summary>
        /// The selected ROI string is not used; any selection simply reruns every selected test.
        /// </summary>
        private void RerunROITest(string roi)
        {
            RunTests();
        }

        /// <summary>
        /// Prepares the shared dialog and shows it. If PlanFolder holds a file named exactly
        /// ROI.txt, its whole text is passed to SetSelectedValue to preselect that choice;
        /// otherwise only the folder is set. The match is case-sensitive, so roi.txt is not found.
        /// </summary>
        private void RegionOfInterestSelection()
        {
            if (PlanFolder == null)
            {
                return;
            }
            if (Directory.GetFiles(PlanFolder).FirstOrDefault(file => Path.GetFileName(file) == "ROI.txt") == null)
            {
                SelectROIDialogViewModel.Folder = PlanFolder;
            }
            else
            {
                // Any exception from reading the file or preselecting is caught with no action,
                // and the dialog still opens with whatever state it has.
                try
                {
                    var roi = File.ReadAllText(Path.Combine(PlanFolder, "ROI.txt"));
                    SelectROIDialogViewModel.Folder = PlanFolder;
                    SelectROIDialogViewModel.SetSelectedValue(roi);
                }

                catch (Exception)
                {
                }
            }

            // The same dialog instance is shown each time, so earlier selections remain unless
            // replaced above.
            PopupMessage.ShowOkWithContent("Please Select Area Of Interest Shapefile", SelectROIDialogViewModel);
        }



        /// <summary>
        /// Created lazily on first access and reused afterwards, so RegionOfInterestSelection and
        /// any other reader of this property share one dialog.
        /// </summary>
        public SelectROIDialogViewModel SelectROIDialogViewModel
        {
            get
            {
                return _selectROIDialogViewModel ?? (_selectROIDialogViewModel = new SelectROIDialogViewModel());
            }
        }

        /// <summary>
        /// Resets the entry to Unknown and No Plan Loaded, and calls ClearData on every test,
        /// selected or not.
        /// </summary>
        public override void ClearOldData()
        {
            Status = ICheckListItem.CheckListItemStatus.Unknown;
            StatusText = "No Plan Loaded";

            foreach (IPreFlightTest test in Tests)
            {
                test.ClearData();
            }
        }

        /// <summary>
        /// Runs the selected tests in order on a thread-pool task and turns their results into
        /// Status, StatusText and FlightPlanState. The reset and the Running Tests.. text happen on
        /// the calling thread before the task starts. The returned task completes only after the
        /// state is published.
        /// </summary>
        public override Task RunTests()
        {
            ClearOldData();
            Status = ICheckListItem.CheckListItemStatus.Unknown;
            StatusText = "Running Tests..";

            // Highest severity among failed tests; the continuations below update it, and it is
            // read after the loop.
            uint maxSeverity = 0;
            return Task.Run(async () =>
            {

                // Starts optimistic at Good. Any failing test turns it to Bad, and nothing in the
                // loop sets it back.
                Status = ICheckListItem.CheckListItemStatus.Good;
                StatusText = "Plan is Good";

                foreach (var test in Tests)
                {
                    if (test.IsSelected)
                    {
                        // Awaiting the ContinueWith task also waits for the result check. Tests
                        // therefore run one at a time, and the next starts only after the previous
                        // result is recorded.
                        await test.StartTest().ContinueWith(_ =>
                        {
                            switch (test.Result)
                            {
                                case IPreFlightTest.TestResult.Unknown:
                                // Unknown counts as a failure, so a test that ends without setting
                                // Pass or Fail fails the plan. With several failures, StatusText
                                // names the last one.
                                case IPreFlightTest.TestResult.Fail:
                                    Status = ICheckListItem.CheckListItemStatus.Bad;
                                    StatusText = test.Name + " Test Failed";
                                    if (test.Severity > maxSeverity)
                                    {
                                        maxSeverity = test.Severity;
                                    }
                                    break;
                            }
                        });
                    }
                }

                switch (Status)
                {
                    case ICheckListItem.CheckListItemStatus.Good:
                        _flightPlanStateDataEvent.Data = FlightPlanState.Good;
                        break;
                    // Example: a failing test with Severity 1 sets maxSeverity to 1 and the plan
                    // becomes Bad. If only Severity 0 tests fail, maxSeverity stays 0 and the plan
                    // becomes Warning. Both tests in this class use Severity 1.
                    case ICheckListItem.CheckListItemStatus.Bad:
                        if (maxSeverity > 0)
                            _flightPlanStateDataEvent.Data = FlightPlanState.Bad;
                        else
                            _flightPlanStateDataEvent.Data = FlightPlanState.Warning;
                        break;
                    // Unknown is mapped to Warning.
                    case ICheckListItem.CheckListItemStatus.Unknown:
                        _flightPlanStateDataEvent.Data = FlightPlanState.Warning;
                        break;
                }

                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Setting the folder also hands it to _loadProjectTest, so the next run loads from the
        /// same folder the AOI button uses.
        /// </summary>
        public string PlanFolder
        {
            get { return _planFolder; }
            set
            {
                _planFolder = value;
                _loadProjectTest.PlanFolder = value;
            }
        }



        /// <summary>
        /// Checks through FlightManager.CheckIfPlanIsValid that the plan in PlanFolder can be fully
        /// loaded, and stores the outcome in the project's IsFlightPlanValid flag.
        /// </summary>
        private class TryLoadProjectTest : PreFlightTestBase
        {
            private readonly ProjectManager _projectManager;
            private readonly FlightManager _flightManager;

            public TryLoadProjectTest(FlightManager flightManager, ProjectManager projectManager, ICheckListItem parent)
                : base("Try Load Project", "Try to fully load the flight plan withing the selected folder", parent,  1)
            {
                _flightManager = flightManager;
                _projectManager = projectManager;
            }

            public override Task StartTest()
            {
                // Runs on a thread-pool task. IsRunning is true for the duration, and ResultText
                // gets FlightManager's message only at the end.
                return Task.Factory.StartNew(() =>
                {
                    IsRunning = true;
                    Result = TestResult.Unknown;
                    ResultText = "";

                    bool valid = _flightManager.CheckIfPlanIsValid(PlanFolder, out string text);
                    // The event group is looked up on each run, so it belongs to the project
                    // current at that moment. Writing IsFlightPlanValid feeds the outer view
                    // model's kStatusId subscription.
                    FlightPlanDataEventGroup eventGroup = _projectManager.CurrentProject.FlightPLanEventGroup;
                    if (valid)
                    {
                        Result = TestResult.Pass;
                        eventGroup.IsFlightPlanValid.Data = true;
                    }
                    else
                    {
                        Result = TestResult.Fail;
                        eventGroup.IsFlightPlanValid.Data = false;
                    }

                    IsRunning = false;
                    ResultText = text;
                });
            }

            /// <summary>
            /// Set through the outer PlanFolder property; it is null until then and is passed as is
            /// to CheckIfPlanIsValid.
            /// </summary>
            public string PlanFolder { get; set; }
        }

        /// <summary>
        /// Checks the AOI in PlanFolder through FlightManager.CheckIfROIIsValid and stores the
        /// outcome in the project's IsROIValid flag, the event behind the AOI row.
        /// </summary>
        private class CheckROITest : PreFlightTestBase
        {
            private readonly FlightManager _flightManager;
            private readonly ProjectManager _projectManager;
            private readonly DataEvent<bool> _requireDtmAndRoi;

            public CheckROITest(FlightManager flightManager, ProjectManager projectManager, DataEvent<bool> requireDtmAndRoi, ICheckListItem parent)
                : base("Find AOI", "Find AOI and check if it is valid", parent, 1)
            {
                _flightManager = flightManager;
                _projectManager = projectManager;
                _requireDtmAndRoi = requireDtmAndRoi;
            }

            public override Task StartTest()
            {
                // Same pattern as TryLoadProjectTest: runs on a thread-pool task, and ResultText
                // gets FlightManager's message after IsRunning is cleared.
                return Task.Factory.StartNew(() =>
                {
                    IsRunning = true;
                    Result = TestResult.Unknown;
                    ResultText = "";

                    bool valid = _flightManager.CheckIfROIIsValid(PlanFolder, out string text);
                    FlightPlanDataEventGroup eventGroup = _projectManager.CurrentProject.FlightPLanEventGroup;
                    if (valid)
                    {
                        Result = TestResult.Pass;
                        eventGroup.IsROIValid.Data = true;
                    }
                    else
                    {
                        Result = TestResult.Fail;
                        eventGroup.IsROIValid.Data = false;
                    }
                    IsRunning = false;
                    ResultText = text;

                });
            }


            public string PlanFolder { get; set; }


            /// <summary>
            /// Reports selected only while the requireDtmAndRoi event holds true and the base flag
            /// is set. For example, with that event false, RunTests skips this test even after
            /// IsSelected was set to true. The setter changes only the base flag.
            /// </summary>
            public override bool IsSelected
            {
                get => _requireDtmAndRoi.Data && base.IsSelected;
                set => base.IsSelected = value;
            }
        }

        /// <summary>
        /// Passes when at least as many cameras are connected as the plan expects, and records the
        /// outcome in IsExpectedCamerasValid.
        /// </summary>
        private class ExpectedCamerasTest : PreFlightTestBase
        {
            private ProjectManager _projectManager;
            private readonly DataEvent<int> _activeCameras;

            public ExpectedCamerasTest(DataEvent<int> activeCameras, ProjectManager projectManager, ICheckListItem parent)
                : base("Expected Cameras", "Check if the number of connected cameras is at least as what planned", parent, 1)
            {
                _projectManager = projectManager;
                _activeCameras = activeCameras;
            }
            /// <summary>
            /// Runs synchronously and returns an already completed task, so RunTests sees the
            /// result at once. Example: 3 expected and 3 connected passes; 3 expected and 2
            /// connected fails.
            /// </summary>
            public override Task StartTest()
            {
                ClearData();
                // Looked up on each run, so the expected count comes from the project current at
                // that time.
                FlightPlanDataEventGroup eventGroup = _projectManager.CurrentProject.FlightPLanEventGroup;
                if(_activeCameras.Data >= eventGroup.ExpectedCamerasCount.Data)
                {
                    Result = TestResult.Pass;
                    ResultText = $"{_activeCameras.Data} connected. Expected in plan: {eventGroup.ExpectedCamerasCount.Data}";
                    eventGroup.IsExpectedCamerasValid.Data = true;
                }
                else
                {
                    Result = TestResult.Fail;
                    ResultText = $"{_activeCameras.Data} connected cameras number is less than {eventGroup.ExpectedCamerasCount.Data} expected in the flight plan";
                    eventGroup.IsExpectedCamerasValid.Data = false;
                }
                return Task.CompletedTask;
            }
        }

    }
}
