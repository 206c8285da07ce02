/*
 * Contract for one pre-flight test belonging to a checklist item. It starts asynchronously and
 * exposes running and selection flags, a severity, and a result with text. Pass is the first
 * TestResult, so it is the enum's default.
 */
using System;
using System.Threading.Tasks;
using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;
using VelvaTo;
using System.ComponentModel;

namespace iXFlight.UiPreFlight.ChecklistItems
{
    interface IPreFlightTest : INotifyPropertyChanged
    {
        public enum TestResult { Pass, Fail, Unknown, Warning, Aborted }

        public ICheckListItem Parent { get; }
        public String Name { get; }
        public String Description { get; }
       
        public uint Severity { get; set; }
        Task StartTest();
        public bool IsRunning { get; set; }
        public bool IsSelected { get; set; }
        public string ResultText { get; set; }
        public TestResult Result { get; set; }
        public void ClearData();
    }
}
