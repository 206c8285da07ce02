/*
 * Holds one checkbox row of the import/export dialog: a group name and description that are fixed,
 * and a tick state that notifies the view when it changes.
 */
using Caliburn.Micro;

namespace iXFlight.UiSettings.ImportExport
{
    internal class OptionViewModel : PropertyChangedBase
    {
        public OptionViewModel(string name, string description, bool value)
        {
            OptionName = name;
            Description = description;
            IsEnabled = value;
        }

        public string OptionName { get; private set; }
        public string Description { get; private set; }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }
        /// <summary>
        /// The description row is hidden only for an empty string, as with the window option; a
        /// null description still counts as visible.
        /// </summary>
        public bool DescriptionRowIsVisible => Description != "";
    }
}
