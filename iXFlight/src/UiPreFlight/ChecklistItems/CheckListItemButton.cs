/*
 * Bindable button model for a checklist item that pairs a display title with an action, which
 * OnClicked runs and skips when the action is null.
 */
using Caliburn.Micro;
using System;

namespace iXFlight.UiPreFlight.ChecklistItems
{
    internal class CheckListItemButton : PropertyChangedBase
    {
        public CheckListItemButton(string title, Action clickAction)
        {
            Title = title;
            _clickAction = clickAction;
        }

        public void OnClicked()
        {
            _clickAction?.Invoke();
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value, nameof(Title));
        }

        private string _title;
        private Action _clickAction;
    }
}
