/*
 * Base for the individual pre-flight tests listed under a checklist item. Name, description and
 * the owning parent are fixed at construction, while severity, running state, selection, result
 * and result text can change. Derived classes implement StartTest. ClearData puts a test back to
 * not running, with an Unknown result and empty text. Running state, selection, result and result
 * text raise change notices, but Severity does not.
 */
using System.Threading.Tasks;
using Caliburn.Micro;

namespace iXFlight.UiPreFlight.ChecklistItems {

    internal abstract class PreFlightTestBase : PropertyChangedBase, IPreFlightTest {

        /// <summary>
        /// Severity defaults to 1 when it is omitted, and it is unsigned, so it cannot be negative.
        /// </summary>
        public PreFlightTestBase(string name, string description, ICheckListItem parent, uint severity = 1)
        {
            Name = name;
            Description = description;
            Parent = parent;
            Severity = severity;
        }

        public virtual string Name
        {
            get;
        }

        public virtual string Description
        {
            get;
        }

        public virtual ICheckListItem Parent
        {
            get;
        }

        public virtual uint Severity
        {
            get;
            set;
        }

        public virtual bool IsRunning
        {
            get => _isRunning;
            set => Set(ref _isRunning, value, nameof(IsRunning));
        }

        public virtual bool IsSelected 
        { 
            get=> _isSelected; 
            set => Set(ref _isSelected, value, nameof(IsSelected)); 
        }

        public virtual string ResultText
        {
            get => _resultText;
            set => Set(ref _resultText, value, nameof(ResultText));
        }

        public virtual IPreFlightTest.TestResult Result
        {
            get => _result;
            set => Set(ref _result, value, nameof(Result));
        }

        public abstract Task StartTest();

        public virtual void ClearData()
        {
            IsRunning = false;
            Result = IPreFlightTest.TestResult.Unknown;
            ResultText = "";
        }
        
        private bool _isRunning;
        /// <summary>
        /// Unlike the other fields, this one is protected, so subclasses can change it directly
        /// without raising a change notice.
        /// </summary>
        protected bool _isSelected;
        private string _resultText;
        private IPreFlightTest.TestResult _result;
    }
}
