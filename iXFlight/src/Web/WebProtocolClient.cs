/*
 * Keeps one web protocol connection to a server whose address, port and on/off switch come from
 * data events. Init subscribes to those events through a steward, so changes connect, disconnect
 * or reconnect. It also prepares a deferred action that subscribes the GPS and taken-image events
 * once a connection is up. Connect and Disconnect both go through ToggleConnect, which creates or
 * disposes the WebClient. The client's Connected and Disconnected callbacks bind or unbind the
 * send delegates, update the server status event and set IsConnected. While connected, the GPS
 * date and leap seconds are sent once and every taken image is forwarded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EngineUtils;
using iXCapture.WebProtocol;
using IxFlightProtocol = iXCapture.WebProtocol.IxFlightProtocol;
using iXFlight.EventGroups;
using iXFlight.HwCameraControl;
using iXFlight.UiSettings;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using static iXFlight.Utils.DataEventSteward.HandlerType;

namespace iXFlight.Web
{
    internal sealed partial class WebProtocolClient : IWebClient
    {
        private WebProtocolEvents _webProtocolEventGroup;
        private DataEventSteward _steward;
        private WebClient _webClient;
        /// <summary>
        /// Built in Init and invoked from the Connected callback; it posts the subscription work to
        /// the scheduler captured in Init.
        /// </summary>
        private Action _subscribeForEventsOnConnected;
        /// <summary>
        /// Subscriptions that live only while connected: disposed on disconnect and replaced on
        /// each connect.
        /// </summary>
        private IDisposable _whenConnectedEvenHandlers;
        /// <summary>
        /// Cleared by Connect and set once a GPS date has been sent, so the date goes out once per
        /// connection.
        /// </summary>
        private bool _gpsDataTimeSent;
        /// <summary>
        /// Non-null only between the Connected and Disconnected callbacks. Callers use ?.Invoke, so
        /// a send while disconnected is dropped.
        /// </summary>
        private Func<IxFlightProtocol.TakenImageData, Task> _sendTakenImageMessage;
        private Func<IxFlightProtocol.GpsDateTimeSetup, Task> _sendGpsDateTimeSetupMessage;

        /// <summary>
        /// Init web protocol.
        /// </summary>
        /// <param name="cameraEvents"> We need this to recieve TakenImage event to send to IXCapture</param>
        /// <param name="gpsDataEventGroup"> We need this to recieve GPS capture info, weeks/seconds and date events</param>
        /// <param name="webProtocolEventGroup">Web protocol event group</param>
        public void Init(CameraSystemEvents cameraEvents,
            GpsDataEventGroup gpsDataEventGroup,
            WebProtocolEvents webProtocolEventGroup)
        {
            // Captured into locals so the deferred subscription closure below uses these event
            // instances.
            var gpsCaptureInfoEvent = gpsDataEventGroup.Capture;
            var gpsWeeksSecondsEvent = gpsDataEventGroup.WeeksSeconds;
            var gpsDateEvent = gpsDataEventGroup.Date;

            // Calling Init again first disposes the previous steward, dropping its subscriptions
            // before new ones are made.
            _steward?.Dispose();
            // The switch event connects on true and disconnects on false, while address and port
            // changes reconnect by disconnecting and then connecting. These run as Async handlers
            // on pool tasks. The remote-trigger flag is Sync and is set on the publishing thread.
            _steward = new DataEventSteward(nameof(WebProtocolClient))
                .ForEvent(webProtocolEventGroup.ConnectToServerEvent, Async, e =>
                {
                    if (e.Data)
                    {
                        Connect();
                    }
                    else
                    {
                        Disconnect();
                    }
                })
                .ForEvent(webProtocolEventGroup.ServerAddressEvent, Async, _ =>
                {
                    Disconnect();
                    Connect();
                })
                .ForEvent(webProtocolEventGroup.ServerPortEvent, Async, _ =>
                {
                    Disconnect();
                    Connect();
                })
                .ForEvent(webProtocolEventGroup.GenerateRemoteTriggerEvent, Sync, e =>
                {
                    Commutator.Instance.GenerateRemoteTrigger = e.Data;
                });

            // FromCurrentSynchronizationContext throws InvalidOperationException if Init runs
            // without a synchronization context. The scheduler makes the connected-time
            // subscriptions run on Init's context rather than on the WebClient callback thread.
            var stewardTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            _subscribeForEventsOnConnected = () => Task.Factory.StartNew(() =>
            {
                // Drops subscriptions left from an earlier connection so handlers are not doubled.
                _whenConnectedEvenHandlers?.Dispose();
                _whenConnectedEvenHandlers = new DataEventSteward(nameof(WebProtocolClient) + ".WhenConnected")
                    .ForEvent(gpsWeeksSecondsEvent, Async, _ => { CheckAndSendGpsDateTime(gpsCaptureInfoEvent, gpsWeeksSecondsEvent, gpsDateEvent); })
                    .ForEvent(gpsDateEvent, Async, _ => { CheckAndSendGpsDateTime(gpsCaptureInfoEvent, gpsWeeksSecondsEvent, gpsDateEvent); })
                    .ForEvent(gpsCaptureInfoEvent, Async, _ => { CheckAndSendGpsDateTime(gpsCaptureInfoEvent, gpsWeeksSecondsEvent, gpsDateEvent); })
                    .ForEvent(cameraEvents.TakenImageEvent, Async, _ => { SendTakenImageMessage(cameraEvents.TakenImageEvent); });
            }, CancellationToken.None, TaskCreationOptions.None, stewardTaskScheduler);

            _webProtocolEventGroup = webProtocolEventGroup;
            // Status starts at NotConnected; ToggleConnect later moves it to Connecting.
            _webProtocolEventGroup.ServerStatusEvent.Data = WebProtocolEvents.ConnectionStatus.NotConnected;

            // If we were scheduled to connect (from UI settings) then connect.
            if (webProtocolEventGroup.ConnectToServerEvent.Data)
            {
                Connect();
            }
        }

        /// <summary>
        /// Server address that the Web protocol client is connected to.
        /// </summary>
        public string ServerAddress
        {
            get => _webProtocolEventGroup.ServerAddressEvent.Data;
            set => _webProtocolEventGroup.ServerAddressEvent.Data = value;
        }

        /// <summary>
        /// Server port that the Web protocol client is connected to.
        /// </summary>
        public uint ServerPort
        {
            get => _webProtocolEventGroup.ServerPortEvent.Data;
            set => _webProtocolEventGroup.ServerPortEvent.Data = value;
        }

        /// <summary>
        /// Set only in ToggleConnect's disconnect and failure paths and in the WebClient callbacks,
        /// so it stays false while a connection is still being made.
        /// </summary>
        public bool IsConnected { get; private set; }

        public void Connect()
        {
            if (IsConnected)
            {
                return;
            }

            // Lets the GPS date be sent again on the new connection.
            _gpsDataTimeSent = false;
            ToggleConnect();
        }

        public void Disconnect()
        {
            if (!IsConnected)
            {
                return;
            }

            // An exception raised while tearing down is logged rather than rethrown.
            try
            {
                ToggleConnect();
            }
            catch (Exception ex)
            {
                Logger.LogError("WebProtocolClient: exception on disconnect: " + ex.Message);
            }
        }

        private void CheckAndSendGpsDateTime(DataEvent<GpsCaptureInfo> gpsCaptureInfoEvent,
            DataEvent<GpsWeeksAndSeconds> weeksAndSecondsEvent,
            DataEvent<GpsDate> gpsDateEvent)
        {
            // Nothing is sent twice per connection, and nothing is sent while disconnected.
            if (_gpsDataTimeSent || !IsConnected)
            {
                return;
            }

            // -1 in either field means unknown.
            var dateAndLeap = new IxFlightProtocol.GpsDateTimeSetup{ TodayInSecondsUtc = -1, LeapSeconds = -1 };

            var gpsCaptureInfo = gpsCaptureInfoEvent.Data;
            // Capture info takes priority when valid; otherwise the standalone weeks-seconds event
            // is used. A positive timestamp is the readiness test for each source.
            var weeksAndSeconds = gpsCaptureInfo.IsValid ? gpsCaptureInfo.weeksSeconds : weeksAndSecondsEvent.Data;
            if (weeksAndSeconds.TimeStampTicks > 0)
            {
                // A zero leap-second value counts as unknown and stays at -1.
                if (Math.Abs(weeksAndSeconds.LeapSeconds) > double.Epsilon)
                {
                    dateAndLeap.LeapSeconds = (int) weeksAndSeconds.LeapSeconds;
                }

                if (weeksAndSeconds.Weeks > 0)
                {
                    // A TimeTag of 'U' selects the UTC conversion; any other tag is converted as
                    // GPS time.
                    var date = weeksAndSeconds.TimeTag == 'U'
                        ? DateTimeExtensions.FromUtcWeeksAndSeconds((uint) weeksAndSeconds.Weeks, weeksAndSeconds.WeekSeconds)
                        : DateTimeExtensions.FromGpsWeeksAndSeconds((uint) weeksAndSeconds.Weeks, weeksAndSeconds.WeekSeconds);

                    // Only that day's midnight is sent, as seconds since the Unix epoch; for
                    // example, a time 1.5 days after the epoch gives 86400.
                    dateAndLeap.TodayInSecondsUtc = (long) date.Date.ToUnixTime();

                    LogLine($"GPS date set from weeks ({weeksAndSeconds.Weeks}) and seconds ({weeksAndSeconds.WeekSeconds}). " +
                            $"TodayInSecondsUtc - {dateAndLeap.TodayInSecondsUtc}.");
                }
            }

            var gpsDate = gpsDateEvent.Data;
            // The calendar date event is a fallback used only when weeks and seconds gave no date.
            // It never supplies leap seconds.
            if (dateAndLeap.TodayInSecondsUtc == -1 && gpsDate.TimeStampTicks > 0)
            {
                var date = new DateTime((int) gpsDate.Year, (int) gpsDate.Month, (int) gpsDate.Day, 0, 0, 0, DateTimeKind.Utc).Date;
                dateAndLeap.TodayInSecondsUtc = (long) date.ToUnixTime();
            }

            if (dateAndLeap.TodayInSecondsUtc == -1)
            {
                // No valid GPS date was available at connection time.
                return;
            }

            UpdateGpsDateTime(dateAndLeap);

            _sendGpsDateTimeSetupMessage?.Invoke(dateAndLeap);
            // Later GPS events return early on this connection.
            _gpsDataTimeSent = true;

            LogLine($"Update GPS date through IXFlight protocol to {DateTimeExtensions.GpsDate}. Leap seconds {DateTimeExtensions.GpsLeapSeconds}.");

            _steward.Unsubscribe(gpsDateEvent);
            _steward.Unsubscribe(weeksAndSecondsEvent);
        }

        private static void UpdateGpsDateTime(IxFlightProtocol.GpsDateTimeSetup dateAndLeap)
        {
            // 0 != -1 - x holds whenever x is not -1. For example, 18 gives -19 and is applied,
            // while -1 gives 0 and is skipped.
            if (0 != -1 - dateAndLeap.LeapSeconds)
            {
                DateTimeExtensions.GpsLeapSeconds = (ushort) dateAndLeap.LeapSeconds;
            }

            if (0 != -1 - dateAndLeap.TodayInSecondsUtc)
            {
                // Seconds are scaled to milliseconds for the conversion, and .Date drops any time
                // part.
                DateTimeExtensions.GpsDate = ((long) dateAndLeap.TodayInSecondsUtc * 1000).FromMillisecondsSinceUnixEpoch().Date;
            }
        }

        private void SendTakenImageMessage(DataEvent<TakenImageInfo> takenImageEvent)
        {
            var takenImageInfo = takenImageEvent.Data;
            LogLine($"Sending TakenImage L{takenImageInfo.LineNumber}, I{takenImageInfo.NumberInLine}");

            // Dropped when not connected, since the delegate is null then.
            _sendTakenImageMessage?.Invoke(new IxFlightProtocol.TakenImageData
            {
                GpsEventId = takenImageInfo.GpsEventId,
                UtcMicroSeconds = takenImageInfo.UtcMicroSeconds,
                LineNumber = (uint) takenImageInfo.LineNumber.Id,
                NumberInLine = (uint) takenImageInfo.NumberInLine,
            });
        }

        /// <summary>
        /// Acts on IsConnected. When it is true, the client is disposed and NotConnected is
        /// reported. Otherwise any earlier client is disposed, a new one is created, and its
        /// handlers are attached before Connect is called.
        /// </summary>
        private void ToggleConnect()
        {
            if (IsConnected)
            {
                LogLine("Disconnecting...");
                _webClient.Dispose();
                _webClient = null;
                _webProtocolEventGroup.ServerStatusEvent.Data = WebProtocolEvents.ConnectionStatus.NotConnected;
                IsConnected = false;
                return;
            }

            _webClient?.Dispose();
            LogLine("Connecting...");
            // The port is narrowed to ushort. A value above 65535 keeps only its low 16 bits, so
            // 65536 becomes 0.
            _webClient = new WebClient(ServerAddress, (ushort) ServerPort, "IXFlight", (level, s, ex) => LogLine(s + ex?.Message));
            if (_webClient == null)
            {
                LogLine("Failed to create client.");
                _webProtocolEventGroup.ServerStatusEvent.Data = WebProtocolEvents.ConnectionStatus.NotConnected;
                IsConnected = false;
                return;
            }

            _webProtocolEventGroup.ServerStatusEvent.Data = WebProtocolEvents.ConnectionStatus.Connecting;
            // The send delegates are bound before the connected-time subscriptions are posted, so
            // those handlers find a protocol to send on.
            _webClient.Connected += (_, args) =>
            {
                var protocol = args.Protocol;
                BindToProtocol(protocol);
                _subscribeForEventsOnConnected?.Invoke();
                LogLine("Connected.");
                _webProtocolEventGroup.ServerStatusEvent.Data = WebProtocolEvents.ConnectionStatus.Connected;
                IsConnected = true;
            };

            _webClient.Disconnected += (_, args) =>
            {
                var protocol = args.Protocol;

                // Cleanup runs in reverse of Connected: connected-only subscriptions go first,
                // then the senders are unbound.
                _whenConnectedEvenHandlers?.Dispose();
                _whenConnectedEvenHandlers = null;

                UnbindFromProtocol(protocol);

                LogLine("Disconnected.");
                _webProtocolEventGroup.ServerStatusEvent.Data = WebProtocolEvents.ConnectionStatus.NotConnected;
                IsConnected = false;
            };

            _webClient.Connect();
        }

        private bool IsLocalServer()
        {
            // Only the exact IPv4 loopback string counts as local; "localhost" or "::1" does not.
            return ServerAddress == "127.0.0.1";
        }

        private void BindToProtocol(IWebProtocol protocol)
        {
            // The sends run off the calling thread; a send on a lost connection faults only its task.
            _sendTakenImageMessage = message => Task.Run(() => protocol.Send(message));
            _sendGpsDateTimeSetupMessage = message => Task.Run(() => protocol.Send(message));
            // Commutator is also told whether the server is local.
            Commutator.Instance.BindToProtocol(protocol, IsLocalServer());
        }

        private void UnbindFromProtocol(IWebProtocol protocol)
        {
            _sendTakenImageMessage = null;
            _sendGpsDateTimeSetupMessage = null;
            Commutator.Instance.UnbindFromProtocol(protocol, IsLocalServer());
        }

        private static void LogLine(string line)
        {
            // The "WEB: " prefix groups these lines in the debug log.
            Logger.LogDebug("WEB: " + line);
        }

        #region Singleton Access
            
        /// <summary>
        /// Gets the singleton instance of the web protocol client.
        /// </summary>
        public static WebProtocolClient Instance => _instance.Value;
            
        private WebProtocolClient()
        {
        }

        /// <summary>
        /// Lazy builds the instance on the first read of Instance. Its default mode is thread-safe,
        /// so only one instance is created.
        /// </summary>
        static readonly Lazy<WebProtocolClient> _instance = new(() => new());
            
        #endregion
    }
}
