/*
 * Tests camera I/O control through the process-wide Commutator in two modes: local, where its
 * Controller drives the trigger box on this machine, and remote, where a bound capture-station
 * connection decides where requests go. One test drives the native timer calls of Controller
 * directly. Another starts a loopback TCP listener that plays the capture station and swaps
 * newline-delimited JSON messages with WebProtocolClient. Since the Commutator keeps its binding
 * between tests, each test that binds it unbinds it in a finally block, and the local test unbinds
 * first so that an earlier binding cannot send its requests elsewhere.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using iXCapture.WebProtocol;
using iXCapture.WebProtocol.IxFlightProtocol;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.HwCameraControl;
using iXFlight.Web;
using IxdeVik.iXControl;
using P1Infrastructure.DataEventStorage;
using Xunit;

namespace iXFlight.Tests.HwCameraControl;

// Camera I/O control runs through the process-wide Commutator and the trigger box's native library
// (its stand-in here); the tests of one class run one after the other, so they don't share it at once.
public class IoControlTests
{
    [Fact]
    public async Task LocalControllerReportsATriggersMepOnceAndThePowerAsSwitched()
    {
        // Without a capture station the hardware on this machine is used.
        Commutator.Instance.UnbindFromProtocol(null, false);
        var io = Commutator.Instance.Controller;
        Assert.True(Commutator.Instance.IsLocalController);
        Assert.True(await io.HasHardware());
        Assert.True(await io.CheckSystemReady(0));
        // This first check clears any MEP flag left from earlier use, so the flag checked after
        // TriggerCapture can only come from that trigger.
        await io.CheckAndResetMepFlag(0);

        await io.TriggerCapture();
        // Checking also resets the flag: after one trigger the first check is true and the second
        // false, so each trigger is reported once.
        Assert.True(await io.CheckAndResetMepFlag(0));
        Assert.False(await io.CheckAndResetMepFlag(0));

        // The two power lines are set opposite to each other and then both flipped, so a check
        // that reads the wrong line or ignores a switch fails one of the four asserts.
        await io.DisableCameraPower();
        await io.EnableAccessoriesPower();
        Assert.False(await io.CheckCameraPower());
        Assert.True(await io.CheckAccessoriesPower());
        await io.EnableCameraPower();
        await io.DisableAccessoriesPower();
        Assert.True(await io.CheckCameraPower());
        Assert.False(await io.CheckAccessoriesPower());
    }

    /// <summary>A connection to a capture station that takes every message and answers only what the test passes on.</summary>
    private class SilentStation : IWebProtocol
    {
        /// <summary>
        /// Keyed by message type; registering again for the same type replaces the earlier handler.
        /// </summary>
        private readonly Dictionary<Type, Action<object>> _handlers = new();
        /// <summary>
        /// Every outgoing message lands here, and the test takes them with a timeout.
        /// </summary>
        public readonly BlockingCollection<object> Sent = new();

        public void Send<T>(T message) => Sent.Add(message);

        public void RegisterForMessage<TListener, TMessage>(TListener listener, Action<TListener, TMessage> handler) where TListener : class =>
            _handlers[typeof(TMessage)] = message => handler(listener, (TMessage)message);

        /// <summary>
        /// Hands a message to the handler as if the station had sent it; a type with no registered
        /// handler makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public void Receive<TMessage>(TMessage message) => _handlers[typeof(TMessage)](message);
    }

    [Fact]
    public async Task ARemoteRequestThatTheStationNeverAnswersFails()
    {
        var station = new SilentStation();
        Commutator.Instance.GenerateRemoteTrigger = true;
        Commutator.Instance.BindToProtocol(station, false);
        try
        {
            // Binding sends an IoControlStatusRequest first; the test waits up to 10 s for it and
            // answers with the same Id.
            Assert.True(station.Sent.TryTake(out var sent, 10_000));
            // The hardware is at the station's side, so the requests go there.
            station.Receive(new IoControlStatusResponse { Id = ((IoControlStatusRequest)sent).Id, Status = IoControlStatus.PresentLocally });
            Assert.False(Commutator.Instance.IsLocalController);

            // The request is started without awaiting it. WhenAny against a 15 s delay checks that
            // it ends on its own instead of hanging, and ThrowsAsync then checks that it ended
            // with TimeoutException, since SilentStation never answers it.
            var request = Commutator.Instance.Controller.HasHardware();
            Assert.Same(request, await Task.WhenAny(request, Task.Delay(15_000)));
            await Assert.ThrowsAsync<TimeoutException>(() => request);
        }
        finally
        {
            // Both settings are reset so that later tests find the Commutator unbound and without
            // remote triggers.
            Commutator.Instance.GenerateRemoteTrigger = false;
            Commutator.Instance.UnbindFromProtocol(station, false);
        }
    }

    [Fact]
    public void RunTimerTicksWithItsTimeUntilStopped()
    {
        var ticks = new ConcurrentQueue<Controller.TimerStatus>();
        // The delegate is kept in a local, and GC.KeepAlive at the end keeps it reachable while
        // the native timer may still call it. The queue is concurrent because the callback need
        // not run on the test's thread.
        Controller.IXCTRL_TimerCallback onTick = (IntPtr _, ref Controller.TimerStatus status) => ticks.Enqueue(status);
        Assert.Equal(Result.Success, Controller.iXControl_CreateTimer(out var timer, IntPtr.Zero));
        using (timer)
        {
            var start = DateTime.UtcNow;
            Assert.Equal(Result.Success, Controller.iXControl_RunTimer(timer, 20, onTick));
            // The wait's result is not checked here, because the InRange assert below fails if
            // fewer than three ticks came.
            SpinWait.SpinUntil(() => ticks.Count >= 3, 5000);
            Assert.Equal(Result.Success, Controller.iXControl_StopTimer(timer));
            // The count is taken at the stop, and after 100 ms it must be the same, so no tick
            // arrives after StopTimer.
            var stoppedAt = ticks.Count;
            Thread.Sleep(100);

            Assert.InRange(stoppedAt, 3, int.MaxValue);
            Assert.Equal(stoppedAt, ticks.Count);
            Assert.True(ticks.TryPeek(out var first));
            Assert.Equal(Result.Success, first.triggerStatus);
            // The first tick's time of day minus the UTC start time, in milliseconds, is taken
            // modulo one day after adding one day. This keeps a tick just past midnight positive:
            // a start at 23:59:59.900 and a tick at 00:00:00.100 give -86 399 800 + 86 400 000 =
            // 200 ms, which lies within the 0 to 2000 ms allowed.
            var tick = new TimeSpan(0, first.triggerHour, first.triggerMinute, first.triggerSecond, first.triggerMilliseconds);
            Assert.InRange(((tick - start.TimeOfDay).TotalMilliseconds + 86_400_000) % 86_400_000, 0, 2000);
        }
        GC.KeepAlive(onTick);
    }

    [Fact]
    public void CaptureStationGetsTheClientsMessagesAndItsIoRequestsAreAnswered()
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for the
        // client settings.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var folder = Directory.CreateTempSubdirectory("web").FullName;
        // The groups as GlobalConfigurator makes them; the station's port is the listener's.
        var storage = new DataEventStorage(false, folder, folder, "settings");
        WebProtocolEvents.Init(new DataEventStorage(false, folder, folder, "AccessLevels"));
        var web = WebProtocolEvents.Group.Instance(storage, "System Settings");
        web.ServerAddressEvent.Data = "127.0.0.1";
        web.ServerPortEvent.Data = (uint)((IPEndPoint)listener.LocalEndpoint).Port;
        var gps = new GpsDataEventGroup();
        var cameras = CameraSystemEvents.Group.Instance(storage, "System Settings");
        // Init builds the after-connect subscriptions on the caller's context, as on the UI thread.
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        WebProtocolClient.Instance.Init(cameras, gps, web);
        try
        {
            // Init makes the client connect to this listener; accepting that connection stands in
            // for the station's side.
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(10_000));
            using var station = accept.Result;
            var stream = station.GetStream();
            var writer = new StreamWriter(stream) { AutoFlush = true };
            var received = new BlockingCollection<JsonElement>();
            // The background reader parses each received line as a JSON envelope. Clone gives each
            // element its own copy, independent of its JsonDocument. An IOException when the
            // connection closes ends the loop quietly.
            _ = Task.Run(() =>
            {
                using var reader = new StreamReader(stream);
                try
                {
                    for (string line; (line = reader.ReadLine()) != null;)
                        received.Add(JsonDocument.Parse(line).RootElement.Clone());
                }
                catch (IOException)
                {
                }
            });
            // The next message of a type; publish runs until it comes (the client subscribes after connecting).
            JsonElement Next(int type, Action publish = null)
            {
                // Each pass publishes again and waits up to 100 ms. Messages of other types are
                // taken and dropped, so they never block the wait for the type sought.
                for (var until = DateTime.Now.AddSeconds(10); DateTime.Now < until;)
                {
                    publish?.Invoke();
                    if (received.TryTake(out var message, 100) && message.GetProperty("Type").GetInt32() == type)
                        return message.GetProperty("Message");
                }
                throw new TimeoutException($"no message of type {type}");
            }
            // Every message goes out as one JSON object on its own line, holding Type and Message.
            void Send(int type, string message) => writer.WriteLine($"{{\"Type\":{type},\"Message\":{message}}}");

            // On connect the client asks this station, on its own machine, to release the I/O hardware.
            var statusRequest = Next(5);
            Assert.True(statusRequest.GetProperty("CloseDevice").GetBoolean());
            // The hardware is at the client's side (PresentRemotely): the station then drives it there.
            Send(7, $"{{\"Id\":{statusRequest.GetProperty("Id").GetUInt32()},\"Status\":1}}");
            // The station's own requests carry their own Ids, and each answer must echo that Id
            // with Result 0.
            Send(4, "{\"Id\":9001,\"Command\":12}");
            var trigger = Next(6);
            Assert.Equal(9001u, trigger.GetProperty("Id").GetUInt32());
            Assert.Equal(0, trigger.GetProperty("Result").GetInt16());
            Send(4, "{\"Id\":9002,\"Command\":13}");
            Assert.True(Next(6).GetProperty("IsOn").GetBoolean());

            // A random fraction of a second is added so that each repeated publish carries a value
            // different from the last.
            var time = Next(2, () => gps.WeeksSeconds.Data = new GpsWeeksAndSeconds
                { Weeks = 2400, WeekSeconds = 3600 + Random.Shared.NextDouble(), TimeTag = 'G', LeapSeconds = 18, TimeStampTicks = 1 });
            // The expected value is the start of GPS week 2400 in Unix seconds. 3600 s into the
            // week is 01:00 on its first day, and 18 leap seconds earlier is still that day, so
            // today's midnight is the week's start.
            Assert.Equal(new DateTimeOffset(1980, 1, 6, 0, 0, 0, TimeSpan.Zero).AddDays(7 * 2400).ToUnixTimeSeconds(),
                time.GetProperty("TodayInSecondsUtc").GetInt64());
            Assert.Equal(18, time.GetProperty("LeapSeconds").GetInt32());

            // Random UtcMicroSeconds likewise makes each repeated publish a different value.
            var image = Next(3, () => cameras.TakenImageEvent.Data = new TakenImageInfo
                { LineNumber = new FlightLineId(4, 0), NumberInLine = 7, GpsEventId = 123, UtcMicroSeconds = Random.Shared.Next() });
            Assert.Equal(4u, image.GetProperty("LineNumber").GetUInt32());
            Assert.Equal(7u, image.GetProperty("NumberInLine").GetUInt32());
            Assert.Equal(123ul, image.GetProperty("GpsEventId").GetUInt64());
        }
        finally
        {
            // The singleton client is disconnected so that it stays unconnected for the tests that
            // follow.
            WebProtocolClient.Instance.Disconnect();
            listener.Stop();
        }
    }
}
