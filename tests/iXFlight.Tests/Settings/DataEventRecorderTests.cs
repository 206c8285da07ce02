/*
 * Records one watched event to a file. Changes are written only between Start and Stop, while
 * Snapshot writes the current value even when the recorder is stopped.
 */
using P1Infrastructure.DataEventRecorder;
using P1Infrastructure.DataEvents;
using Xunit;

namespace iXFlight.Tests.Settings;

public class DataEventRecorderTests
{
    [Fact]
    public void WatchedChangesAreWrittenWithTimeWhileRunning()
    {
        var file = Path.GetTempFileName();
        var altitude = new DataEvent<int>("TestRecordedAltitude", 100);
        var recorder = new DataEventRecorder();
        Assert.True(recorder.Open(file));
        recorder.AddDataEvent(altitude.Name);
        recorder.Start();
        altitude.Data = 120;
        recorder.Stop();
        altitude.Data = 130;
        recorder.Snapshot();
        recorder.Close();

        var lines = File.ReadAllLines(file);
        File.Delete(file);
        // There are two lines, for 120 and 130. This shows that Start writes no initial value and
        // that the change to 130 after Stop reaches the file only through Snapshot.
        Assert.Equal(2, lines.Length);
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\tTestRecordedAltitude\t120$", lines[0]);
        Assert.EndsWith("\t130", lines[1]);
    }
}
