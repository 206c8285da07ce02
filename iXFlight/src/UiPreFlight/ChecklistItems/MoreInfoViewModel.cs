/*
 * Closable screen that carries one checklist item for a details view; setting CheckListItem raises
 * a change notice, and "Close" is passed to the base constructor.
 */
using P1WindowsFoundation.Window;
using Caliburn.Micro;
using iXFlight.UiPreFlight.ChecklistItems;

namespace iXFlight.UiPreFlight.ChecklistItems
{

    internal class MoreInfoViewModel : ClosableViewModel
    {
        public MoreInfoViewModel() : base("Close")
        {
        }

        public ICheckListItem CheckListItem
        {
            get => _checkListItem;
            set
            {
                Set(ref _checkListItem, value, nameof(CheckListItem));
            }
        }

        private ICheckListItem _checkListItem;

    }
}
