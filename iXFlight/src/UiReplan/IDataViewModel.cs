/*
 * Contract for view models that subscribe to and unsubscribe from capture selection, and react
 * when it changes.
 */
namespace iXFlight.UiReplan
{
    interface IDataViewModel
    {
        public void SubscribeToCaptureSelection();
        public void UnsubscribeToCaptureSelection();
        public void SelectionChanged();
    }
}
