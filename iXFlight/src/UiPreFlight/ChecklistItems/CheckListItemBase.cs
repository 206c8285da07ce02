/*
 * Shared base for a checklist entry in the pre-flight list. It holds a title, a status with
 * derived good, bad and unknown flags, status text, and bound collections of tests, status items
 * and buttons. Derived types supply RunTests. Each instance hooks Terminate to
 * Termination.OnTerminate when it is built, and Terminate only raises TerminationRequested.
 * ClearOldData returns status and text to Unknown.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using iXFlight.UiDevice.DeviceStatusItems;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;

namespace iXFlight.UiPreFlight.ChecklistItems
{

    internal abstract class CheckListItemBase : PropertyChangedBase, ICheckListItem
    {
        public CheckListItemBase(string title)
        {
            Title = title;
            Tests = new BindableCollection<IPreFlightTest>();
            StatusItems = new BindableCollection<DeviceStatusItemBase>();
            ButtonItems = new BindableCollection<CheckListItemButton>();
            Status = ICheckListItem.CheckListItemStatus.Unknown;
            StatusText = "Unknown";
            TerminationRequested = false;
            // The handler is added once per instance and is not removed anywhere in this class.
            Termination.OnTerminate += Terminate;
        }

        public virtual string Title
        {
            get;
            set;
        }

        public virtual bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value, nameof(IsSelected));
        }

        public virtual ICheckListItem.CheckListItemStatus Status
        {
            get => _status;
            set
            {
                Set(ref _status, value, nameof(Status));
                // IsGood, IsBad and IsUnknown read Status and have no fields of their own, so
                // their notices are raised here after every set, even when the value did not
                // change.
                NotifyIsState();
            }
        }

        public bool IsGood
        {
            get
            {
                return Status == ICheckListItem.CheckListItemStatus.Good;
            }
        }

        public bool IsBad
        {
            get
            {
                return Status == ICheckListItem.CheckListItemStatus.Bad;
            }
        }

        public bool IsUnknown
        {
            get
            {
                return Status == ICheckListItem.CheckListItemStatus.Unknown;
            }
        }

        public bool IsTestsExists
        {
            get
            {
                // Read fresh from Tests.Count on each access; no change notice is raised for it in
                // this class.
                return Tests.Count > 0;
            }
        }

        public void NotifyIsState()
        {
            // A failure while notifying is logged at debug level with the title and then
            // swallowed, so setting Status does not throw from here.
            try
            {
                NotifyOfPropertyChange(nameof(IsGood));
                NotifyOfPropertyChange(nameof(IsBad));
                NotifyOfPropertyChange(nameof(IsUnknown));
            }
            catch (Exception e)
            {
                Logger.LogDebug(Title + " Notify state failed - " + e.Message);
            }
        }

        public virtual string StatusText
        {
            get => _statusText;
            set => Set(ref _statusText, value, nameof(StatusText));
        }

        public bool TerminationRequested
        {
            get => _terminationRequested;
            set => Set(ref _terminationRequested, value, nameof(TerminationRequested));
        }

        public BindableCollection<IPreFlightTest> Tests { get; }
        public BindableCollection<DeviceStatusItemBase> StatusItems { get; }
        public BindableCollection<CheckListItemButton> ButtonItems { get; }

        public abstract Task RunTests();

        public virtual void Terminate()
        {
            TerminationRequested = true;
        }

        public virtual void ClearOldData() 
        {
            // Only status and text are reset; the collections and TerminationRequested keep their
            // current contents.
            Status = ICheckListItem.CheckListItemStatus.Unknown;
            StatusText = "Unknown";
        }

		private bool _isSelected;
        private ICheckListItem.CheckListItemStatus _status;
        private string _statusText;
        private bool _terminationRequested;
    }
}
