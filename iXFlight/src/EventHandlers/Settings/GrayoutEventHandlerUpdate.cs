using System.Collections.Generic;

namespace iXFlight.EventHandlers.Settings
{
    internal partial class GrayoutEventHandler<T>
    {
        /// <summary>
        /// Enables the control while the event holds the group value, and grays it out otherwise.
        /// </summary>
        private void UpdateGrayout()
        {
            _updateAction(EqualityComparer<T>.Default.Equals(_dataEvent.Data, _group));
        }
    }
}
