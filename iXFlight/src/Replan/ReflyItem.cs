/*
 * Represents one file as a selectable list entry, showing its name without ".json" and notifying
 * bindings when IsSelected changes.
 */
using Caliburn.Micro;
using System.IO;

namespace iXFlight.Replan
{
    internal class ReflyItem : PropertyChangedBase
    {
        public string Name { get; }

        public string FileName { get; }

        public ReflyItem(string fileName)
        {
            FileName = fileName;
            // Replace drops every ".json" substring in the name, so "a.json.json" also becomes
            // "a".
            Name = Path.GetFileName(FileName).Replace(".json", "");
            IsSelected = false;
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }
    }
}
