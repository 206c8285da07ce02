/*
 * Holds the mount simulator's events: a pause flag that starts false and a trigger for the
 * simulator log file finishing, both created in the constructor.
 */
using P1Infrastructure.DataEvents;


namespace iXFlight.EventGroups
{
    class MountSimulatorEventGroup
    {
        public DataEvent<bool> Pause { get; set; }
        public DataEvent<bool> IsProjectLoaded { get; set; }
        public TriggerEvent SimulatorLogFileFinished { get; set; }

        public MountSimulatorEventGroup()
        {
            Pause = new DataEvent<bool>("MountSimulatorPause", false);
            SimulatorLogFileFinished = new TriggerEvent("MountSimulatorLogFileFinished");
        }
    }
}
