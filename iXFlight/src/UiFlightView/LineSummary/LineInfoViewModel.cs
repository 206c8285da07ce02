/*
 * Summarises the capture progress of one FlightLine for binding: counts of completed, missed, bad
 * and not-yet-taken captures, plus completed and incomplete flags. Update recomputes every count
 * from Line.Captures and raises change notifications. It runs when a capture's MarkedBadChanged
 * fires, and owners also call it directly. The handlers are attached on the UI dispatcher after
 * construction, and Dispose detaches them before the instance is dropped.
 */
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using static iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel.FlightLine;

// ReSharper disable ExplicitCallerInfoArgument

namespace iXFlight.UiFlightView.LineSummary;

internal class LineInfoViewModel : PropertyChangedBase
{
    public readonly FlightLine	Line;

    public LineInfoViewModel(FlightLine line)
    {
        Line = line;
        // The total is read only here, so Update compares against the number of captures at
        // construction time.
        NumberOfCapturePoints = Line.Captures.Count;
        SetupCaptureEvents();
    }

    public void Update()
    {
        NumberOfCapturePointsCompleted	= Line.Captures.FindAll(capture => capture.Completed).Count;
        NumberOfCapturePointsMissed		= Line.Captures.FindAll(capture => capture.State == CaptureState.Missed).Count;
        // Derived by subtraction, so it covers every capture that is not Completed, whatever its
        // state; 10 captures with 4 completed gives 6.
        NumberOfCapturePointsNotTakenYet	= NumberOfCapturePoints - NumberOfCapturePointsCompleted;
        NumberOfCapturePointsBad		= Line.Captures.FindAll(capture => capture.MarkedBad).Count;
        IsCompleted						= NumberOfCapturePointsCompleted == NumberOfCapturePoints;
        // A line counts as incomplete only when work has started but not finished and the line is
        // not selected: 4 of 10 done on an unselected line gives true, 0 done gives false.
        IsIncomplete					= NumberOfCapturePointsCompleted > 0 && !IsCompleted && !IsSelected;
        // IsSelected is computed from Line, so it is notified here to pick up selection changes.
        NotifyOfPropertyChange("IsSelected");
        NotifyOfPropertyChange("IsCompleted");
        NotifyOfPropertyChange("IsIncomplete");
        NotifyOfPropertyChange("NumberOfCapturePointsCompleted");
        NotifyOfPropertyChange("NumberOfCapturePointsMissed");
        NotifyOfPropertyChange("NumberOfCapturePointsNotTakenYet");
        NotifyOfPropertyChange("NumberOfCapturePointsBad");
    }

    public int CountStates(params CaptureState[] states)
    {
        return Line.Captures.FindAll(cap => states.Contains(cap.State)).Count();
    }

    private void SetupCaptureEvents()
    {
        // The subscription is queued on the UI dispatcher and runs after the constructor returns;
        // with no dispatcher no handler is attached.
        Application.Current.Dispatcher?.BeginInvoke(() =>
                                                    {
                                                        foreach (Capture capture in Line.Captures)
                                                        {
														   capture.MarkedBadChanged += CaptureMarkedBadChanged;
                                                        }
                                                    } );
    }

    public void Dispose()
    {
        foreach (Capture capture in Line.Captures)
        {
			capture.MarkedBadChanged -= CaptureMarkedBadChanged;
        }
    }

	private void CaptureMarkedBadChanged()
	{
		Update();
	}

    private void CaptureOnImageReceived(Capture capture, Position imagePosition, CameraConfiguration cameraConfiguration,
                                        ulong imageID, int imageCollectionsIndex, int imagesIndex, BasicLogLineParser.LoggedImage loggewdImage)
    {
        Application.Current.Dispatcher?.BeginInvoke(Update, DispatcherPriority.Background);
    }

    public string LineNumber => $"{Line.ID}";
    public bool IsSelected => Line.IsSelected;
    public bool IsCompleted { get; private set; }
    public bool IsIncomplete { get; private set; }
    public int NumberOfCapturePoints { get; private set; }
    public int NumberOfCapturePointsCompleted { get; private set; }
    public int NumberOfCapturePointsMissed { get; private set; }
    public int NumberOfCapturePointsNotTakenYet { get; private set; }
    public int NumberOfCapturePointsBad { get; private set; }
}
