/*
 * Contract for a pre-flight checklist item with change notification. It exposes a title, status,
 * status text and selection flag, runs its tests asynchronously, and holds bindable test and
 * device-status collections.
 */
using Caliburn.Micro;
using iXFlight.UiDevice.DeviceStatusItems;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace iXFlight.UiPreFlight.ChecklistItems
{
    interface ICheckListItem : INotifyPropertyChanged
    {
        public enum CheckListItemStatus {  Good, Bad, Unknown }
        String Title { get; }

        CheckListItemStatus Status { get; set; }
        String StatusText { get; set; }
        Boolean IsSelected { get; set; }

        Task RunTests();

        BindableCollection<IPreFlightTest> Tests { get; }

        BindableCollection<DeviceStatusItemBase> StatusItems { get; }

        public void ClearOldData();
    }
}
