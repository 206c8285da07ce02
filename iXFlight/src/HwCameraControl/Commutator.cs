/*
 * Decides which station drives the camera I/O hardware and exposes that choice as one process-wide
 * controller. The controller is either a local one that calls the iXControl static Controller API,
 * or a remote one that forwards each command over a web protocol and waits for the matching
 * response. BindToProtocol runs a status handshake: it drops the current controller, sends an
 * IoControlStatusRequest, builds a controller from the status the peer reports, and also answers
 * the peer's own status requests. Outgoing handshake messages pass through one serial ActionBlock,
 * and every request carries an id from a shared counter so its response can be matched. Replacing
 * the controller disposes the old one and raises PropertyChanged for the controller-related
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using iXCapture.WebProtocol;
using iXCapture.WebProtocol.IxFlightProtocol;
using IxdeVik.iXControl;

namespace iXFlight.HwCameraControl {

    using CheckerAction = System.Func<System.UInt32, IoControlCommandResponse>;

    /// <summary>
    /// Singleton entry point; consumers read Controller and listen to PropertyChanged to learn when
    /// the active controller is replaced.
    /// </summary>
    public class Commutator : INotifyPropertyChanged {

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe ExecutionAndPublication mode, so only one instance
        /// is ever constructed, even under concurrent first access.
        /// </summary>
        private static readonly Lazy<Commutator> _instance = new Lazy<Commutator>(() => new Commutator());
        public static Commutator Instance => _instance.Value;
        /// <summary>
        /// Each item pairs a send action with the completion source that reports its outcome. With
        /// default options the block runs one item at a time, in the order they were posted.
        /// </summary>
        private readonly ActionBlock<Tuple<Action, TaskCompletionSource<bool>>> _outMessagesQueue;

        private Commutator() {
            // Exceptions from a send are caught and moved into that item's task, so one failed
            // send neither faults the block nor stops later items.
            _outMessagesQueue = new ActionBlock<Tuple<Action, TaskCompletionSource<bool>>>(p => {
                var action = p.Item1;
                var outResult = p.Item2;
                try {
                    action();
                    outResult.SetResult(true);
                }
                catch (Exception ex) {
                    outResult.SetException(ex);
                }
            });

            // Starts with a standalone local controller so Controller is usable before any
            // protocol is bound.
            InternalController = new LocalController();
        }

        private IInternalController _internalController;

        /// <summary>
        /// Every assignment, including those made inside protocol callbacks, goes through this
        /// setter, so disposal and notifications run on whichever thread makes the change.
        /// </summary>
        private IInternalController InternalController {
            get { return _internalController; }
            set {
                // Assigning the current reference again, including null over null, disposes
                // nothing and raises no events.
                if (value == _internalController) {
                    return;
                }

                // Replacing the controller always disposes the previous one. For the most recently
                // created local controller this closes the hardware device. Setting null therefore
                // releases the device.
                _internalController?.Dispose();
                _internalController = value;
                // All three notifications are raised after the field changes, so a listener
                // reading Controller already sees the new value.
                OnPropertyChanged(); // InternalController broadcast
                OnPropertyChanged(nameof(Controller));  // Controller broadcast
                OnPropertyChanged(nameof(IsLocalController));
            }
        }

        /// <summary>
        /// False both for a remote controller and while the controller is null during the
        /// handshake.
        /// </summary>
        public bool IsLocalController => InternalController is LocalController;

        /// <summary>
        /// May be null between BindToProtocol clearing the controller and the first status
        /// response, and after Terminate.
        /// </summary>
        public IController Controller => InternalController;

        private bool _generateRemoteTrigger;
        /// <summary>
        /// Read by the status response handler: when bound to a non-local server and this is false,
        /// the handshake ends with a standalone local controller instead of one chosen from the
        /// peer's status.
        /// </summary>
        public bool GenerateRemoteTrigger {
            get { return _generateRemoteTrigger; }
            set {
                if (_generateRemoteTrigger == value)
                    return;
                _generateRemoteTrigger = value;
                this.OnPropertyChanged();
            }
        }


        /// <summary>
        /// Optional sink for all log output; when it is null, LogError and LogDebug discard their
        /// messages.
        /// </summary>
        public static Action<LogLevel, string, Exception> Logger { get; set; }

        /// <summary>
        /// isLocalServer sets the CloseDevice flag of the first status request and, when false,
        /// lets GenerateRemoteTrigger cut the handshake short. A null protocol returns at once and
        /// leaves the controller untouched.
        /// </summary>
        public void BindToProtocol(IWebProtocol protocol, bool isLocalServer) {
            if (protocol == null) {
                return;
            }

            // We pass a weak reference to iXCapture.WebProtocols.IWebProtocol object to allow Commutator give it away 
            // when entire instances been disposing or been passed to their own lifetime.
            var weakClient = new WeakReference<IWebProtocol>(protocol);
            // Maps each outgoing status request id to the callback for its response. It is shared
            // by the local functions and the handlers below and is locked because responses arrive
            // on protocol threads.
            var statusResponseHandlers = new Dictionary<uint, Action<IoControlStatus>>();

            // The handler is registered before the request is sent, so even an immediate response
            // finds it. closeRemoteDevice asks the peer to release its device before it reports
            // status.
            void SendIoControlStatusRequest(bool closeRemoteDevice, Action<IoControlStatus> onResponse) {
                LogDebug($"Requesting device status. CloseDevice = {closeRemoteDevice}");
                if (!weakClient.TryGetTarget(out var p)) {
                    LogError("ERROR: protocol been disposed while is in-use.");
                }

                var id = CommandIdGenerator.NewId();
                lock (statusResponseHandlers) {
                    statusResponseHandlers.Add(id, onResponse);
                }

                // The message goes through _outMessagesQueue. The continuation only logs a
                // failure, either a faulted send or false when the protocol reference was null.
                SendIxFlightMessage(p, new IoControlStatusRequest {
                        Id = id,
                        CloseDevice = closeRemoteDevice
                    })
                    .ContinueWith(t => {
                        if (t.IsFaulted || !t.Result) {
                            LogError($"Error: I/O control failed to send IoControlStatusResponse message #{id}");
                        }
                    })
                    .ConfigureAwait(false);
            }

            // Picks the controller from the peer's status. PresentLocally gives a RemoteController
            // that forwards commands to the peer. PresentRemotely and NotPresent both give a
            // LocalController that also serves the peer's command requests.
            void OnIoControlStatusResponse(IoControlStatus status) {
                // This check comes before the weak-reference check, so this path installs a
                // standalone LocalController even if the protocol is gone.
                if (!isLocalServer && !GenerateRemoteTrigger) {
                    LogDebug(
                        "According to configuration all the cameras should be triggered by iX Flight Pro. Remote server will not receive capture trigger.");
                    InternalController = new LocalController();
                    return;
                }

                if (!weakClient.TryGetTarget(out var p)) {
                    LogError("ERROR: protocol been disposed while is in-use by Commutator.");
                    return;
                }

                LogDebug($"IoControlStatusResponse received. Status = {status}");

                // Only the first response after BindToProtocol cleared the controller takes
                // effect; later responses find a controller already set and return.
                if (InternalController != null)
                    return;
                IInternalController internalController;
                switch (status) {
                    case IoControlStatus.PresentLocally:
                        internalController = new RemoteController(p);
                        break;
                    case IoControlStatus.PresentRemotely:
                        // Both local cases wire the same callback: peer command requests run
                        // against the local hardware and their responses go back through the
                        // serial queue.
                        internalController = new LocalController(p,
                            response1 => SendIxFlightMessage<IoControlCommandResponse>(p, response1));
                        break;
                    case IoControlStatus.NotPresent:
                        internalController = new LocalController(p,
                            response1 => SendIxFlightMessage(p, response1));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(status));
                }

                InternalController = internalController;
            }


            // Setup communication callbacks. Disable IO Controller binding until we have response from server

            protocol.RegisterForMessage<Commutator, IoControlStatusRequest>(this,
                (commutator, data) => {

                    // Close immediately, before sending a response.
                    var shouldClose = data.CloseDevice;
                    if (shouldClose) {
                        commutator.InternalController = null;
                    }

                    // The reported status comes from whichever controller remains. A null
                    // controller, whether just closed or still awaiting the handshake, reports
                    // PresentRemotely.
                    var id = data.Id;
                    var response = new IoControlStatusResponse {
                        Id = id,
                        Status = commutator.InternalController?.Status ?? IoControlStatus.PresentRemotely
                    };

                    if (!weakClient.TryGetTarget(out var p)) {
                        LogError("ERROR: protocol been disposed while is in-use by Commutator.");
                    }
                    // commutator is this instance, handed back by RegisterForMessage; the response
                    // goes through the serial queue.
                    commutator.SendIxFlightMessage(p, response)
                        .ContinueWith(t => {
                            if (t.IsFaulted || !t.Result) {
                                LogError(
                                    $"Error: I/O control failed to send IoControlStatusResponse message #{id}");
                                return;
                            }

                            // If it was a request to release the device, ask for the device status
                            // after sending the inform message
                            if (shouldClose) {
                                // After releasing the device, this side restarts its own handshake
                                // with CloseDevice false and picks a controller from the peer's
                                // new state.
                                SendIoControlStatusRequest(false, OnIoControlStatusResponse);
                            }
                        });
                });

            // The handler is looked up under the lock but invoked outside it, so a handler that
            // sends a new request, which takes the same lock, does not nest the lock. Unknown ids
            // are logged and dropped.
            protocol.RegisterForMessage<Commutator, IoControlStatusResponse>(this, (commutator, data) => {
                Action<IoControlStatus> handler;
                lock (statusResponseHandlers) {
                    if (!statusResponseHandlers.TryGetValue(data.Id, out handler)) {
                        LogError($"I/O: missing handler for response of IoControlStatusRequest #{data.Id}");
                        return;
                    }
                }

                handler(data.Status);
            });

            // Acts only on an UnexpectedMessage error whose message type code is 5; every other
            // protocol error is ignored here.
            protocol.RegisterForMessage<Commutator, ProtocolError>(this, (commutator, data) => {

                // Server is not ready yet. Retry to send request in 100ms.
                if (data.Code != ProtocolErrorCode.UnexpectedMessage || data.MessageType != 5)
                    return;
                LogDebug("I/O: Server not ready yet. Wait 100 ms and request I/O ownership device again.");
                // Each matching error schedules one retry after 100 ms with the original close
                // flag, so repeated errors produce repeated retries with no limit.
                Task.Delay(100)
                    .ContinueWith((Task a) => {
                        SendIoControlStatusRequest(isLocalServer, OnIoControlStatusResponse);
                    });
            });

            // Clearing first disposes any local controller, closing the device if it is the newest
            // one, and lets the status handler accept the next response.
            InternalController = null;
            SendIoControlStatusRequest(isLocalServer, OnIoControlStatusResponse);
        }

        /// <summary>
        /// A local server ends with no controller, which releases the device; any other setup falls
        /// back to a fresh standalone local controller.
        /// </summary>
        public void UnbindFromProtocol(IWebProtocol protocol, bool isLocalServer) {
            InternalController = isLocalServer ? null : new LocalController();
        }

        /// <summary>
        /// Releases the controller; an exception thrown during disposal is logged rather than
        /// rethrown.
        /// </summary>
        public void Terminate() {
            try {
                InternalController = null;
                LogDebug("I/O Commutator been terminated successfully.");
            }
            catch (Exception ex) {
                LogError($"I/O Commutator: exception on termination: ", ex);
            }
        }


        /// <summary>
        /// Returns false at once for a null protocol. Otherwise the task finishes when the queued
        /// send runs: true on success, or faulted with the send's exception. Messages go out in the
        /// order they were posted.
        /// </summary>
        private Task<bool> SendIxFlightMessage<T>(ISendMessage protocol, T message) {
            if (protocol == null) {
                return Task.FromResult(false);
            }

            var outResult = new TaskCompletionSource<bool>();

            _outMessagesQueue.Post(new Tuple<Action, TaskCompletionSource<bool>>(
                () => {
                    protocol.Send(message);
                }, outResult
            ));

            return outResult.Task;

        }


        private static void LogError(string message, Exception ex = null) {
            Logger?.Invoke(LogLevel.Error, message, ex);
        }

        private static void LogDebug(string message) {
            Logger?.Invoke(LogLevel.Debug, message, null);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so a parameterless call from a
        /// property setter names that property.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Adds Status, which is reported in reply to a peer's IoControlStatusRequest, and Dispose,
        /// which the Commutator calls whenever it replaces the controller.
        /// </summary>
        private interface IInternalController : IController, IDisposable {
            IoControlStatus Status { get; }
        }

        /// <summary>
        /// Drives the hardware through the process-wide iXControl static API. The static _current
        /// field tracks the newest instance so that only it closes the device on dispose. When
        /// given a protocol, it also answers IoControlCommandRequest messages from the peer.
        /// </summary>
        private class LocalController : IInternalController {

            private bool _disposed = false;
            /// <summary>
            /// Each constructor overwrites this field, so an older instance disposed later leaves
            /// the device open and the logger set.
            /// </summary>
            private static LocalController _current;
            /// <summary>
            /// Serialises this instance's hardware commands; Dispose takes it too, so closing
            /// cannot interleave with a locked command.
            /// </summary>
            private readonly object _syncAccess = new object();

            private IoCommandProcessor Processor { get; }


            private readonly IxdeVik.iXControl.Controller.IXCTRL_Loger _logger =
                new IxdeVik.iXControl.Controller.IXCTRL_Loger((context, line) => LogDebug($"I/O log:{line}"));

            /// <summary>
            /// p and sender are null for the standalone controller; with a protocol given, the
            /// controller also serves remote command requests.
            /// </summary>
            public LocalController(IReceiveMessage p = null, Func<IoControlCommandResponse, Task<bool>> sender = null) {

                LogDebug("I/O: Creating LOCAL controller...");
                // Claimed before any hardware call, so the newest instance owns closing even if a
                // later step throws.
                _current = this;

                // Setup logger to recieve debug info from this and subsequent calls
                IxdeVik.iXControl.Controller.SetLogger(_logger);

                LogDebug("I/O: calling RecheckStatus()");
                // Refreshes the library's device status before the command processor is built.
                IxdeVik.iXControl.Controller.RecheckStatus();

                Processor = new IoCommandProcessor();

                if (p == null) {
                    return;
                }

                p.RegisterForMessage<LocalController, IoControlCommandRequest>(this, (a, data) => {
                    var reqId = data.Id;
                    // Peer commands run through Processor with the peer's request id, so the
                    // response carries the id the peer is waiting on. These calls do not take
                    // _syncAccess.
                    sender?.Invoke(a.Processor.Perform(data.Command, reqId)).ContinueWith(t => {
                        if (t.IsFaulted || !t.Result) {
                            LogError($"I/O controller failed to send IoControlCommandResponse message #{reqId}");
                        }
                    });
                });
            }

            /// <summary>
            /// Zero because every local command runs synchronously before its task is returned.
            /// </summary>
            public TimeSpan MaxCommandExecutionTimeout() {
                return TimeSpan.Zero;
            }

            /// <summary>
            /// Success maps to true and any other result code maps to false, never to a faulted
            /// task; this call is not locked.
            /// </summary>
            public Task<bool> HasHardware() {
                return Task.FromResult(Processor.Perform(IoControlCommand.HasHardware).Result == (int)Result.Success);
            }

            public Task<bool> HasPowerControlHardware() {
                return Task.FromResult(
                    Processor.Perform(IoControlCommand.HasPowerControlHardware).Result == (int)Result.Success);
            }

            /// <summary>
            /// Returns an already completed task. A failing result code becomes a faulted task from
            /// CheckIsOn rather than a thrown exception.
            /// </summary>
            public Task<bool> CheckCameraPower() {
                lock (_syncAccess) {
                    return CheckIsOn(Processor.Perform(IoControlCommand.CheckCameraPower));
                }
            }

            public Task<bool> CheckAccessoriesPower() {
                lock (_syncAccess) {
                    return CheckIsOn(Processor.Perform(IoControlCommand.CheckAccessoriesPower));
                }
            }

            public Task EnableCameraPower() {
                lock (_syncAccess) {
                    return CheckResult(Processor.Perform(IoControlCommand.EnableCameraPower));
                }
            }

            public Task DisableCameraPower() {
                lock (_syncAccess) {
                    return CheckResult(Processor.Perform(IoControlCommand.DisableCameraPower));
                }
            }

            public Task EnableAccessoriesPower() {
                lock (_syncAccess) {
                    return CheckResult(Processor.Perform(IoControlCommand.EnableAccessoriesPower));
                }
            }

            public Task DisableAccessoriesPower() {
                lock (_syncAccess) {
                    return CheckResult(Processor.Perform(IoControlCommand.DisableAccessoriesPower));
                }
            }

            public Task EnableForcedBlackUpdate() {
                lock (_syncAccess) {
                    return CheckResult(Processor.Perform(IoControlCommand.EnableForcedBlackUpdate));
                }
            }

            public Task DisableForcedBlackUpdate() {
                lock (_syncAccess) {
                    return CheckResult(Processor.Perform(IoControlCommand.DisableForcedBlackUpdate));
                }
            }

            /// <summary>
            /// Polls the hardware with no delay until it reports ready, fails, or msTimeout passes,
            /// and holds the lock throughout so other commands on this instance wait. For example,
            /// msTimeout 0 performs exactly one check because the do-while body always runs once.
            /// </summary>
            public Task<bool> CheckSystemReady(int msTimeout) {
                var mepTimeout = DateTime.Now + TimeSpan.FromMilliseconds(msTimeout);
                lock (_syncAccess) {
                    Task<bool> r;
                    do {
                        r = CheckIsOn(Processor.Perform(IoControlCommand.CheckSystemReady));
                    } while (!r.IsFaulted && !r.Result && DateTime.Now < mepTimeout);

                    return r;
                }
            }

            public Task TriggerCapture() {
                lock (_syncAccess) {
                    return CheckResult(Processor.Perform(IoControlCommand.TriggerCapture));
                }
            }

            /// <summary>
            /// Same lock-held, no-delay polling as CheckSystemReady, applied to the
            /// CheckAndResetMepFlag command.
            /// </summary>
            public Task<bool> CheckAndResetMepFlag(int msTimeout) {
                var mepTimeout = DateTime.Now + TimeSpan.FromMilliseconds(msTimeout);
                lock (_syncAccess) {
                    Task<bool> r;
                    do {
                        r = CheckIsOn(Processor.Perform(IoControlCommand.CheckAndResetMepFlag));
                    } while (!r.IsFaulted && !r.Result && DateTime.Now < mepTimeout);

                    return r;
                }
            }

            public Task WakeCamera() {
                lock (_syncAccess) {
                    return CheckResult(Processor.Perform(IoControlCommand.WakeCamera));
                }
            }

            /// <summary>
            /// Queries the hardware on every read, through HasHardware, without taking the lock.
            /// </summary>
            public IoControlStatus Status =>
                HasHardware().Result ? IoControlStatus.PresentLocally : IoControlStatus.NotPresent;

            /// <summary>
            /// The unlocked test skips the lock once disposed, and the locked test handles two
            /// callers that both passed the first check.
            /// </summary>
            public void Dispose() {

                if (_disposed) {
                    return;
                }

                lock (_syncAccess) {
                    if (_disposed) {
                        return;
                    }

                    // Only the newest local controller closes the device and clears the library
                    // logger; an older one only marks itself disposed.
                    if (_current == this) {
                        var r = IxdeVik.iXControl.Controller.CloseDevice();
                        if (r != Result.Success) {
                            LogError($"Error on IO Device close {r}.");
                        }

                        IxdeVik.iXControl.Controller.SetLogger(null);
                        _current = null;
                    }
                    _disposed = true;
                    GC.SuppressFinalize(this);
                }

            }

            
            /// <summary>
            /// Runs only if Dispose was never called, because Dispose suppresses finalization; it
            /// takes the same lock.
            /// </summary>
            ~LocalController() {
                Dispose();
            }

            /// <summary>
            /// Discards the IsOn value and keeps only the success or failure of the task.
            /// </summary>
            private static Task CheckResult(IoControlCommandResponse response,
                [CallerMemberName] string caller = null) {
                return CheckIsOn(response, caller);
            }

            /// <summary>
            /// CallerMemberName supplies the calling method's name, and CheckResult forwards its
            /// own caller, so the error names the public method, for example EnableCameraPower.
            /// </summary>
            private static Task<bool> CheckIsOn(IoControlCommandResponse response,
                [CallerMemberName] string caller = null) {

                if (response.Result == (short)Result.Success) {
                    return Task.FromResult(response.IsOn);
                }

                return Task.FromException<bool>(new Exception($"Error: IO operation '{caller}' failed with error {response.Result}"));

            }

        }

        /// <summary>
        /// Sends each command as an IoControlCommandRequest to the peer that owns the hardware. The
        /// task completes when the matching response arrives, or fails after ResponseTimeout. All
        /// access to _responseHandlers runs on _responsePipeline, so registration and lookup never
        /// overlap.
        /// </summary>
        private class RemoteController : IInternalController {
            private readonly IWebProtocol _protocol;

            /// <summary>
            /// Keyed by request id and touched only from actions running on _responsePipeline.
            /// </summary>
            private readonly Dictionary<uint, Action<IoControlCommandResponse>> _responseHandlers =
                new Dictionary<uint, Action<IoControlCommandResponse>>(10);

            /// <summary>
            /// Single-threaded queue. Because SendRequest posts the handler registration before
            /// sending, even an immediate response is queued behind its own handler.
            /// </summary>
            private readonly ActionBlock<Action> _responsePipeline;

            private static readonly TimeSpan ResponseTimeout = TimeSpan.FromSeconds(5);

            public RemoteController(IWebProtocol protocol) {
                LogDebug("I/O: Creating REMOTE controller...");

                _protocol = protocol;

                _responsePipeline = new ActionBlock<Action>((Action action) => {
                    try {
                        action();
                    }
                    catch (Exception ex) {
                        LogError(
                            $"Error: exception during processing of remote IO control command. Message: {ex.Message}");
                    }
                });

                // The callback posts to the pipeline instead of touching the table on the
                // protocol's thread.
                _protocol.RegisterForMessage<RemoteController, IoControlCommandResponse>(this,
                    (c, response) => {
                        c._responsePipeline.Post(() => {
                            if (!_responseHandlers.ContainsKey(response.Id)) {
                                LogError(
                                    $"Error: response for unknown ID #{response.Id} of remote IO control command.");
                                return;
                            }

                            // The registered handler catches its own exceptions into its task;
                            // anything else thrown here is logged by the pipeline.
                            _responseHandlers[response.Id](response);
                        });
                    });
            }

            public TimeSpan MaxCommandExecutionTimeout() {
                return TimeSpan.FromMilliseconds(5);
            }

            /// <summary>
            /// Completes true for Success and false for any other code; unlike the power checks, it
            /// does not fault on an error code.
            /// </summary>
            public Task<bool> HasHardware() {
                return SendRequest<bool>(
                    IoControlCommand.HasHardware,
                    response => response.Result == (short)Result.Success);
            }

            public Task<bool> HasPowerControlHardware() {
                return SendRequest<bool>(
                    IoControlCommand.HasPowerControlHardware,
                    response => response.Result == (short)Result.Success);
            }

            /// <summary>
            /// CheckResult throws on a failed code, and SendRequest's wrapper turns that into a
            /// faulted task, so this comparison only ever sees Success.
            /// </summary>
            public Task<bool> CheckCameraPower() {
                return SendRequest<bool>(
                        IoControlCommand.CheckCameraPower,
                        response => CheckResult(response) == Result.Success && response.IsOn);
            }

            public Task<bool> CheckAccessoriesPower() {
                return SendRequest<bool>(
                    IoControlCommand.CheckAccessoriesPower,
                    response => CheckResult(response) == Result.Success && response.IsOn);
            }

            public Task EnableCameraPower() {

                // The Result value is discarded; the task only signals completion, or carries the
                // error thrown by CheckResult.
                return SendRequest<Result>(
                    IoControlCommand.EnableCameraPower,
                    CheckResult);
            }

            public Task DisableCameraPower() {
                return SendRequest(
                    IoControlCommand.DisableCameraPower,
                    CheckResult);
            }

            public Task EnableAccessoriesPower() {
                return SendRequest(
                    IoControlCommand.EnableAccessoriesPower,
                    CheckResult);
            }

            public Task DisableAccessoriesPower() {
                return SendRequest(
                    IoControlCommand.DisableAccessoriesPower,
                    CheckResult);
            }

            public Task EnableForcedBlackUpdate() {
                return SendRequest(
                    IoControlCommand.EnableForcedBlackUpdate,
                    CheckResult);
            }

            public Task DisableForcedBlackUpdate() {
                return SendRequest(
                    IoControlCommand.DisableForcedBlackUpdate,
                    CheckResult);
            }

            /// <summary>
            /// Each iteration awaits a full round trip, so the loop rate is set by the peer's
            /// replies. A failed response faults the await and ends the loop with an exception. For
            /// example, msTimeout 0 sends exactly one request.
            /// </summary>
            public async Task<bool> CheckSystemReady(int msTimeout) {
                var mepTimeout = DateTime.Now + TimeSpan.FromMilliseconds(msTimeout);
                bool r;
                do {
                    r = await SendRequest(
                            IoControlCommand.CheckSystemReady,
                            response => CheckResult(response) == Result.Success && response.IsOn)
                        .ConfigureAwait(false);
                } while (!r && DateTime.Now < mepTimeout);

                return r;
            }

            public Task TriggerCapture() {
                return SendRequest(
                    IoControlCommand.TriggerCapture,
                    CheckResult);
            }

            /// <summary>
            /// Same remote polling as CheckSystemReady. A request that gets no response fails after
            /// ResponseTimeout, which ends the loop by throwing from the await.
            /// </summary>
            public async Task<bool> CheckAndResetMepFlag(int msTimeout) {
                var mepTimeout = DateTime.Now + TimeSpan.FromMilliseconds(msTimeout);
                bool r;
                do {
                    r = await SendRequest(
                        IoControlCommand.CheckAndResetMepFlag,
                        response => CheckResult(response) == Result.Success && response.IsOn
                    ).ConfigureAwait(false);
                } while (!r && DateTime.Now < mepTimeout);

                return r;
            }

            public Task WakeCamera() {
                return SendRequest(
                    IoControlCommand.WakeCamera,
                    CheckResult);
            }

            /// <summary>
            /// Enum.GetName returns null for a code with no Result member, which leaves the name
            /// blank in the message while the numeric code still shows.
            /// </summary>
            private static Result CheckResult(IoControlCommandResponse response) {
                if (response.Result != (short) Result.Success) {
                    var typeName = Enum.GetName(typeof(Result), response.Result);

                    throw new Exception(
                        $"Error: remote IO request #{response.Id} failed with error {typeName} ({response.Result})");
                }

                return Result.Success;
            }

            /// <summary>
            /// Always PresentRemotely, which is the status reported to a peer that asks while this
            /// controller is active.
            /// </summary>
            public IoControlStatus Status => IoControlStatus.PresentRemotely;

            /// <summary>
            /// Logs a warning and releases nothing.
            /// </summary>
            public void Dispose() {
                LogError("Warning: unexpected iXFlight command. Remote IO device shouldn't be closed.");
            }

            private Task<T> SendRequest<T>(
                IoControlCommand cmd,
                Func<IoControlCommandResponse, T> handler) {

                // Status requests draw ids from the same generator, so command and status ids do
                // not collide while the counter has not wrapped.
                var id = CommandIdGenerator.NewId();
                var requestMsg = new IoControlCommandRequest {
                    Id = id,
                    Command = cmd
                };

                // 1. *Before* sending request we need to register a handler to receive response
                // 2. *Before* any access to handler response table
                // 3. We need to have unique ID of event, this will give us a correlation between request and response

                var tcs = new TaskCompletionSource<T>();

                // Registration is posted to the pipeline, following the ordering notes below,
                // rather than guarding the dictionary with a lock.
                _responsePipeline.Post(() => {
                    _responseHandlers.Add(id,
                        response => {
                            try {
                                LogDebug(
                                    $"I/O: Result of remote I/O command: Id {response.Id}, Result {response.Result}, IsOn {response.IsOn}");
                                // A handler that throws, such as CheckResult on an error code,
                                // faults this request's task instead of the pipeline.
                                var res = handler(response);
                                tcs.SetResult(res);
                            }
                            catch (Exception ex) {
                                tcs.SetException(ex);
                            }
                        });
                });


                LogDebug($"I/O: Send remote IO command {cmd}. ID {id}");
                _protocol.Send(requestMsg);

                // A request that gets no response, because the remote station disconnected or never
                // answers, fails with a TimeoutException after ResponseTimeout instead of leaving its
                // caller waiting.
                return tcs.Task.WaitAsync(ResponseTimeout);
            }
        }

        /// <summary>
        /// Produces correlation ids for both status requests and remote command requests.
        /// </summary>
        private static class CommandIdGenerator {
            private static uint _id = 0;

            public static uint NewId() {
                // Stores the incremented value and returns it modulo uint.MaxValue: the first call
                // returns 1 and the second returns 2, and the call that brings _id to
                // uint.MaxValue returns 0.
                return (_id = _id + 1) % uint.MaxValue;
            }
        }

        /// <summary>
        /// Maps each IoControlCommand to a function that runs the hardware call and packs the
        /// outcome into an IoControlCommandResponse. LocalController uses it both for its own
        /// methods and for commands sent by a peer.
        /// </summary>
        private class IoCommandProcessor {

            private readonly IDictionary<IoControlCommand, CheckerAction> _commands;

            public IoCommandProcessor() {

                var engine = new RealEngine();
                // Overload resolution picks the Result wrapper from each method's signature:
                // parameterless methods bind to Func<Result>, and ref-ushort checks bind to
                // Checker.
                _commands = new Dictionary<IoControlCommand, CheckerAction> {
                    [IoControlCommand.HasHardware] = Result(engine.HasHardware),
                    [IoControlCommand.HasPowerControlHardware] = Result(engine.CheckCameraPower),
                    [IoControlCommand.CheckCameraPower] = Result(engine.CheckCameraPower),
                    [IoControlCommand.CheckAccessoriesPower] = Result(engine.CheckAccessoriesPower),
                    [IoControlCommand.EnableCameraPower] = Result(engine.EnableCameraPower),
                    [IoControlCommand.DisableCameraPower] = Result(engine.DisableCameraPower),
                    [IoControlCommand.EnableAccessoriesPower] = Result(engine.EnableAccessoriesPower),
                    [IoControlCommand.DisableAccessoriesPower] = Result(engine.DisableAccessoriesPower),
                    [IoControlCommand.EnableForcedBlackUpdate] = Result(engine.EnableForcedBlackUpdate),
                    [IoControlCommand.DisableForcedBlackUpdate] = Result(engine.DisableForcedBlackUpdate),
                    [IoControlCommand.CheckForcedBlackUpdate] = Result(engine.CheckForcedBlackUpdate),
                    [IoControlCommand.CheckSystemReady] = Result(engine.CheckSystemReady),
                    [IoControlCommand.TriggerCapture] = Result(engine.TriggerCapture),
                    [IoControlCommand.CheckAndResetMepFlag] = Result(engine.CheckAndResetMepFlag),
                    [IoControlCommand.WakeCamera] = Result(engine.WakeCamera)
                };
            }

            /// <summary>
            /// Wraps commands that return no reading: IsOn is always false and only the result code
            /// carries meaning.
            /// </summary>
            private static
                Func<UInt32, IoControlCommandResponse>
                Result(Func<Result> f) {
                return (uint requestId) => {
                    return new IoControlCommandResponse() {
                        Id = requestId,
                        IsOn = false,
                        Result = (short)f()
                    };
                };
            }

            /// <summary>
            /// Wraps checks: the engine writes a ushort flag through ref, and any nonzero value
            /// becomes IsOn true. The flag starts at 0, so a call that leaves it unchanged reports
            /// false.
            /// </summary>
            private static
                Func<UInt32, IoControlCommandResponse>
                Result(Checker f) {
                return (uint requestId) => {
                    UInt16 isOn = 0;
                    return new IoControlCommandResponse() {
                        Id = requestId,
                        Result = (short)f(ref isOn),
                        IsOn = (isOn != 0)
                    };
                };
            }

            /// <summary>
            /// A command missing from the table throws KeyNotFoundException. cmdId defaults to 0
            /// for local calls, which ignore the response id.
            /// </summary>
            public IoControlCommandResponse Perform(IoControlCommand cmd, uint cmdId = 0) {
                return _commands[cmd](cmdId);
            }


            /// <summary>
            /// Thin adapter from the iXControl static Controller API to IEngine; the two boolean
            /// hardware properties map to Success or HardwareError.
            /// </summary>
            private class RealEngine : IEngine {

                public Result HasHardware() {
                    return IxdeVik.iXControl.Controller.HasHardware
                        ? IxdeVik.iXControl.Result.Success
                        : IxdeVik.iXControl.Result.HardwareError;
                }

                public Result HasPowerControlHardware() {
                    return IxdeVik.iXControl.Controller.HasPowerControlHardware
                        ? IxdeVik.iXControl.Result.Success
                        : IxdeVik.iXControl.Result.HardwareError;
                }

                public Result CheckCameraPower(ref ushort pEnabled) {
                    return IxdeVik.iXControl.Controller.iXControl_CheckCameraPower(ref pEnabled);
                }

                public Result CheckAccessoriesPower(ref ushort pEnabled) {
                    return IxdeVik.iXControl.Controller.iXControl_CheckAccessoriesPower(ref pEnabled);
                }

                public Result EnableCameraPower() {
                    return IxdeVik.iXControl.Controller.iXControl_EnableCameraPower();
                }

                public Result DisableCameraPower() {
                    return IxdeVik.iXControl.Controller.iXControl_DisableCameraPower();
                }

                public Result EnableAccessoriesPower() {
                    return IxdeVik.iXControl.Controller.iXControl_EnableAccessoriesPower();
                }

                public Result DisableAccessoriesPower() {
                    return IxdeVik.iXControl.Controller.iXControl_DisableAccessoriesPower();
                }

                public Result EnableForcedBlackUpdate() {
                    return IxdeVik.iXControl.Controller.iXControl_EnableForcedBlackUpdate();
                }

                public Result DisableForcedBlackUpdate() {
                    return IxdeVik.iXControl.Controller.iXControl_DisableForcedBlackUpdate();
                }

                public Result CheckForcedBlackUpdate(ref ushort pEnable) {
                    return IxdeVik.iXControl.Controller.iXControl_CheckForcedBlackUpdate(ref pEnable);
                }

                public Result CheckSystemReady(ref ushort pReady) {
                    return IxdeVik.iXControl.Controller.iXControl_CheckSystemReady(ref pReady);
                }

                public Result TriggerCapture() {
                    return IxdeVik.iXControl.Controller.iXControl_TriggerCapture();
                }

                public Result CheckAndResetMepFlag(ref ushort pWasSet) {
                    return IxdeVik.iXControl.Controller.iXControl_CheckAndResetMepFlag(ref pWasSet);
                }

                public Result WakeCamera() {
                    return IxdeVik.iXControl.Controller.iXControl_WakeCamera();
                }
            }

            /// <summary>
            /// Matches the engine's ref-ushort check methods so they can be passed to Result as
            /// method groups.
            /// </summary>
            private delegate Result Checker(ref UInt16 isSet);

            private interface IEngine {
                Result HasHardware();

                Result HasPowerControlHardware();

                Result CheckCameraPower(ref ushort pEnabled);

                Result CheckAccessoriesPower(ref ushort pEnabled);

                Result EnableCameraPower();

                Result DisableCameraPower();

                Result EnableAccessoriesPower();

                Result DisableAccessoriesPower();

                Result EnableForcedBlackUpdate();

                Result DisableForcedBlackUpdate();

                Result CheckForcedBlackUpdate(ref ushort pEnable);

                Result CheckSystemReady(ref ushort pReady);

                Result TriggerCapture();

                Result CheckAndResetMepFlag(ref ushort pWasSet);

                Result WakeCamera();
            }
        }
    }
}
