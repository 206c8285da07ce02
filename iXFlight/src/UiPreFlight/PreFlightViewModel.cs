/*
 * Runs pre-flight checks over six checklist items, kept in the fixed order cameras, flight plan,
 * GPS, hardware control, mount and host computer. OnTestSelected runs the tests of every selected
 * item on a pool thread while each image handler is in pre-flight check mode; RunPlanTests runs
 * only the plan item. IsTestingEnabled is cleared for the length of a run and set again when it
 * ends. Assigning a Project with a new plan folder points the plan item at that folder and clears
 * the old results of every item. Setup hooks the data events of the plan and camera items.
 */
using Caliburn.Micro;
using P1WindowsFoundation.Window;
using iXFlight.UiDevice;
using iXFlight.ProjectManagement;
using iXFlight.UiDevice.DeviceStatusItems;
using System;
using P1Infrastructure.Utils;
using iXFlight.FlightManagement.ImageManagement;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using iXFlight.UiPreFlight.ChecklistItems;

namespace iXFlight.UiPreFlight
{
	internal class PreFlightViewModel : ClosableViewModel
    {
		public PreFlightViewModel(ImageHandlerFactory imageHandlerFactory,
                                  CamerasStatusViewModel camerasStatus,
                                  FlightPlanStatusViewModel planStatus,
                                  GpsDeviceStatusViewModel gpsStatus,
                                  HwControlStatusViewModel ioStatus,
                                  MountDeviceStatusViewModel mountStatus,
                                  HostComputerStatusViewModel hostComputerStatus,
                                  TemperatureDeviceViewModel temperatureStatus) : base("Close")
        {
            _moreInfoViewModel = new UiPreFlight.ChecklistItems.MoreInfoViewModel();
            
            _imageHandlerFactory = imageHandlerFactory;
            // Cameras, plan and host computer start selected, so OnTestSelected runs them unless
            // they are deselected.
            camerasStatus.IsSelected = true;
            hostComputerStatus.IsSelected = true;
            _planStatus = planStatus;
            _planStatus.IsSelected = true;
            _cameraStatus = camerasStatus;

            CheckListItems = new BindableCollection<ICheckListItem>();

            // This order fixes the Index values: 0 cameras, 1 plan, 2 GPS, 3 hardware control, 4
            // mount, 5 host computer.
            CheckListItems.Add(camerasStatus);
            CheckListItems.Add(planStatus);
            CheckListItems.Add(gpsStatus);
            CheckListItems.Add(ioStatus);
            CheckListItems.Add(mountStatus);
            CheckListItems.Add(hostComputerStatus);

            IsTestingEnabled = true;
            
        }

        public async void RunPlanTests()
        {
            using var _ = new BusyCursor();
            // BusyCursor stays alive until the awaited work ends, and the finally re-enables
            // testing even when the plan tests throw.
            await Task.Run(async () =>
            {
                IsTestingEnabled = false;
                try
                {
                    await _planStatus.RunTests();
                }
                finally
                {
                    IsTestingEnabled = true;
                }
            });
        }

        public async void OnTestSelected()
        {
            using var _ = new BusyCursor();
            await Task.Run(() =>
            {
                // The handler list is read once, so the same handlers that started pre-flight
                // checks are the ones stopped in the finally.
                var imageHandlers = _imageHandlerFactory.ImageHandlers;
                foreach (var imageHandler in imageHandlers)
                {
                    imageHandler.StartPreflightCheck();
                }
                IsTestingEnabled = false;
                var tasks = new List<Task>();
                // RunTests is started for every selected item before any of them is waited on, so
                // the items run side by side.
                foreach (var checkListItem in CheckListItems.Where(t => t.IsSelected))
                {
                    tasks.Add(checkListItem.RunTests());
                }
                // Blocks the pool thread until all selected items end; a failing test makes
                // WaitAll throw, but testing is still re-enabled and pre-flight mode still ends.
                try
                {
                    Task.WaitAll(tasks.ToArray());
                }
                catch (AggregateException)
                {
                }
                finally
                {
                    IsTestingEnabled = true;
                    foreach (var imageHandler in imageHandlers)
                    {
                        imageHandler.StopPreflightCheck();
                    }
                }
            });
        }

        public void OnMoreInfo()
        {
            // An Index outside 0 to Count minus 1, such as -1, does nothing; Index 1 opens the
            // details for the plan item.
            if (Index >= 0 && Index < CheckListItems.Count)
            {
                _moreInfoViewModel.CheckListItem = CheckListItems[Index];
                GoToView(_moreInfoViewModel);
            }
        }

        public void Setup()
        {
            _planStatus.SetupDataEvents();
            _cameraStatus.SetUpDataEvents();
        }

        public BindableCollection<ICheckListItem> CheckListItems { get; set; }

        public int Index
        {
            get => _index;
            set => Set(ref _index, value, nameof(Index));
        }

        public bool IsTestingEnabled    // testing buttons can be enable or disable
        {
            get => _isTestingEnabled;
            set => Set(ref _isTestingEnabled, value, nameof(IsTestingEnabled));
        }

        public Project Project
        {
            get => _project;
            set
            {
                // The first assignment always applies because _project starts null; later ones
                // apply only when the folder differs, so assigning the same folder keeps the old
                // results.
                if (_project == null || _project.FlightPlanFolder != value.FlightPlanFolder)
                {
                    _project = value;
                    _planStatus.PlanFolder = value.FlightPlanFolder;
                    foreach (var item in CheckListItems)
                    {
                        // Statuses from the earlier folder are reset so that none of them show for
                        // the new plan.
                        item.ClearOldData();
                    }
                }
            }
        }

		private int _index;
        private bool _isTestingEnabled;
        private Project _project;
        private readonly ImageHandlerFactory _imageHandlerFactory;
        private readonly MoreInfoViewModel _moreInfoViewModel;
        private readonly FlightPlanStatusViewModel _planStatus;
        private readonly CamerasStatusViewModel _cameraStatus;
    }
}
