/*
 * Carries two pressed flags, debug and clear, each created as a data event that defaults to false
 * under a name equal to its property.
 */
using P1Infrastructure.DataEvents;

namespace iXFlight.EventGroups
{
    class TestEventGroup
    {
        public DataEvent<bool> IsDebugPressed { get; set; }
        public DataEvent<bool> IsClearPressed { get; set; }

        public TestEventGroup()
        {
            IsDebugPressed = new DataEvent<bool>("IsDebugPressed", false);
            IsClearPressed = new DataEvent<bool>("IsClearPressed", false);
        }
    }
}
