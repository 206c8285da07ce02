/*
 * Groups replanning state as data events. The constructor creates the sub-plan flag with a default
 * of false, under an event name that matches its property.
 */
using P1Infrastructure.DataEvents;

namespace iXFlight.EventGroups
{
    class ReplanEventGroup
    {
        public DataEvent<bool> IsFlyingASubPlan { get; set; }
        public DataEvent<bool> IsProjectLoaded { get; set; }
        public DataEvent<int> SubPlanIgnoreCaptureHoles { get; set; }
        public DataEvent<int> ExtraPoints { get; set; }
        public DataEvent<string> CurrentSkinName { get; set; }

        public ReplanEventGroup()
        {
            IsFlyingASubPlan = new DataEvent<bool>("IsFlyingASubPlan", false);
        }
    }
}
