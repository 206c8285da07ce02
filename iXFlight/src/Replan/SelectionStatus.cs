/*
 * Three-state selection: none, some, or all items selected.
 */
namespace iXFlight.Replan
{
    public enum SelectionStatus { kNoneSelected, kPartiallySelected, kFullySelected }
}
