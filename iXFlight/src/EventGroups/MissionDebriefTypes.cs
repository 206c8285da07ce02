namespace iXFlight.EventGroups
{
    /// <summary>
    /// Kind of PDF mission report: Short holds the maps, Long adds the per-line charts and tables.
    /// </summary>
    public enum MissionDebriefTypes { Short, Long }
}
