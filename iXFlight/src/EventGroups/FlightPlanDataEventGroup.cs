/*
 * Groups the data events that describe one flight plan: its status, replan trigger,
 * region-of-interest title, plan metrics, capture counters and validity flags. Every event name
 * starts with the name given to the constructor, so several groups can coexist with distinct event
 * names. RestoreToDefaults puts a subset of these events back to the defaults chosen in the
 * constructor.
 */
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;

namespace iXFlight.EventGroups
{
    internal class FlightPlanDataEventGroup
    {
        // Property type used for screen orientation
        public const bool kLandscapeMode = false;
        /// <summary>
        /// The two orientation constants are plain bools, so a value holding true means portrait
        /// and false means landscape.
        /// </summary>
        public const bool kPortraitMode = true;

        // Properties
        public DataEvent<bool> Status { get; set; }
        public TriggerEvent ReplanEvent { get; set; }
        public DataEvent<string> ROIShapeFileTitle { get; set; }

        // Metrics
        public DataEvent<bool> HasElevationData { get; set; }
        public DataEvent<int> NumberOfFlightLines { get; set; }
        public DataEvent<int> NumberOfCapturePoints { get; set; }
        public DataEvent<int> NumberOfCapturesTaken { get; set; }
        public DataEvent<int> NumberOfCapturesWaiting { get; set; }
        public DataEvent<int> NumberOfCapturesMissed { get; set; }
        public DataEvent<int> NumberOfCapturesDeleted { get; set; }
        public DataEvent<int> NumberOfCapturesSaved { get; set; }
        public DataEvent<int> NumberOfImagesNotSaved { get; set; }
        public DataEvent<int> ExpectedCamerasCount { get; set; }
        public DataEvent<double> PlanOrientation { get; set; }

        /// <summary>
        /// validation
        /// </summary>
        public DataEvent<bool> IsFlightPlanValid { get; set; }
        public DataEvent<bool> IsROIValid { get; set; }
        public DataEvent<bool> IsExpectedCamerasValid { get; set; }

        /// set by app class, protected value
        public static DataEventStorage Storage { private get; set; }

        public FlightPlanDataEventGroup(string name)
        {
            Status = new(name + "Status", false);
            ReplanEvent = new(name + "ReplanEvent");
            // The event name ends in ROIShapeFile, not the property name ROIShapeFileTitle, so
            // lookups by name must use the shorter form.
            ROIShapeFileTitle = new(name + "ROIShapeFile", "");
            HasElevationData = new(name + "HasElevationData", false);
            NumberOfFlightLines = new(name + "NumberOfFlightLines", 0);
            NumberOfCapturePoints = new(name + "NumberOfCapturePoints", 0);

            // The capture counters start at -1 rather than 0, so the starting value is distinct
            // from a real count of zero.
            NumberOfCapturesWaiting = new(name + "NumberOfCapturesWaiting", -1);
            NumberOfCapturesTaken = new(name + "NumberOfCapturesTaken", -1);
            NumberOfCapturesMissed = new(name + "NumberOfCapturesMissed", -1);
            NumberOfCapturesDeleted = new(name + "NumberOfCapturesDeleted", -1);
            NumberOfCapturesSaved = new(name + "NumberOfCapturesSaved", -1);
            NumberOfImagesNotSaved = new(name + "NumberOfImagesNotSaved", -1);

            // Besides the name and default, this event receives a two-argument delegate that
            // returns false for any pair and a delegate n => n that returns its input unchanged.
            ExpectedCamerasCount = new(name + "ExpectedCamerasCount", 0,
                (_, __) => false,
                n => n);

            PlanOrientation = new(name + "PlanOrientation", 0.0);
            IsFlightPlanValid = new(name + "IsFlightPlanValid", false);
            IsROIValid = new(name + "IsROIValid", false);
            IsExpectedCamerasValid = new(name + "IsExpectedCamerasValid", false);
        }

        public void RestoreToDefaults()
        {
            // ReplanEvent, NumberOfCapturesSaved, NumberOfImagesNotSaved and the three validity
            // events are not reset here and keep their current values; the capture counters that
            // are reset return to -1.
            Status.SetToDefault();

            //Do not Restore ReplanEvent!

            ROIShapeFileTitle.SetToDefault();

            //Restore metrics only
            HasElevationData.SetToDefault();
            NumberOfFlightLines.SetToDefault();
            NumberOfCapturePoints.SetToDefault();
            NumberOfCapturesWaiting.SetToDefault();
            NumberOfCapturesTaken.SetToDefault();
            NumberOfCapturesMissed.SetToDefault();
            NumberOfCapturesDeleted.SetToDefault();
            ExpectedCamerasCount.SetToDefault();
            PlanOrientation.SetToDefault();
        }
    }
}
