// Replaces iXCapture.WebProtocol.WebClient, IWebProtocol, ISendMessage, IReceiveMessage and LogLevel
// (the maker's capture-station protocol, not here). Only the members Web/WebProtocolClient and
// HwCameraControl/Commutator call. The client connects over TCP to the given address and port and
// keeps trying until it is disposed (again after a lost connection); each connection gets a new
// protocol, given in Connected and Disconnected. Framing: one JSON object a line,
// {"Type":<message type number>,"Message":{...}}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using iXCapture.WebProtocol.IxFlightProtocol;

namespace iXCapture.WebProtocol;

public enum LogLevel
{
    Trace,
    Debug,
    Information,
    Warning,
    Error,
    Critical
}

public interface ISendMessage
{
    void Send<T>(T message);
}

public interface IReceiveMessage
{
    /// <summary>
    /// Calls the handler with the listener for every message of that type received. The listener
    /// is held weakly: once it is collected, its handler is dropped.
    /// </summary>
    void RegisterForMessage<TListener, TMessage>(TListener listener, Action<TListener, TMessage> handler)
        where TListener : class;
}

public interface IWebProtocol : ISendMessage, IReceiveMessage
{
}

public class WebClientEventArgs : EventArgs
{
    public WebClientEventArgs(IWebProtocol protocol)
    {
        Protocol = protocol;
    }

    public IWebProtocol Protocol { get; }
}

public sealed class WebClient : IDisposable
{
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);
    private readonly string _address;
    private readonly ushort _port;
    private readonly string _name;
    private readonly Action<LogLevel, string, Exception> _log;
    private readonly CancellationTokenSource _stop = new();
    private TcpClient _tcp;

    public WebClient(string address, ushort port, string name, Action<LogLevel, string, Exception> log)
    {
        _address = address;
        _port = port;
        _name = name;
        _log = log;
    }

    public event EventHandler<WebClientEventArgs> Connected;
    public event EventHandler<WebClientEventArgs> Disconnected;

    public void Connect()
    {
        Task.Run(() => RunAsync(_stop.Token));
    }

    public void Dispose()
    {
        _stop.Cancel();
        _tcp?.Dispose();
    }

    private async Task RunAsync(CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            try
            {
                _tcp = new TcpClient();
                await _tcp.ConnectAsync(_address, _port, stop).ConfigureAwait(false);
                var protocol = new LineProtocol(_tcp.GetStream(), _log);
                _log?.Invoke(LogLevel.Information, $"{_name}: connected to {_address}:{_port}", null);
                Connected?.Invoke(this, new WebClientEventArgs(protocol));
                try
                {
                    await protocol.ReceiveAsync(stop).ConfigureAwait(false);
                }
                finally
                {
                    if (!stop.IsCancellationRequested)
                        Disconnected?.Invoke(this, new WebClientEventArgs(protocol));
                }
            }
            catch (Exception ex) when (ex is SocketException or IOException or ObjectDisposedException or OperationCanceledException)
            {
                if (!stop.IsCancellationRequested)
                    _log?.Invoke(LogLevel.Debug, $"{_name}: no connection to {_address}:{_port}. ", ex);
            }
            finally
            {
                _tcp?.Dispose();
            }

            try
            {
                await Task.Delay(RetryDelay, stop).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    /// <summary>The messages of one connection: JSON lines out, JSON lines in to the registered handlers.</summary>
    private sealed class LineProtocol : IWebProtocol
    {
        private readonly Stream _stream;
        private readonly Action<LogLevel, string, Exception> _log;
        private readonly object _sendLock = new();
        private readonly Dictionary<Type, List<(WeakReference<object> Listener, Action<object, object> Handler)>> _handlers = new();

        public LineProtocol(Stream stream, Action<LogLevel, string, Exception> log)
        {
            _stream = stream;
            _log = log;
        }

        public void Send<T>(T message)
        {
            var line = JsonSerializer.Serialize(new Envelope
            {
                Type = MessageTypes.NumberOf(message.GetType()),
                Message = JsonSerializer.SerializeToElement(message, message.GetType())
            }) + "\n";
            var bytes = Encoding.UTF8.GetBytes(line);
            lock (_sendLock)
            {
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }
        }

        public void RegisterForMessage<TListener, TMessage>(TListener listener, Action<TListener, TMessage> handler)
            where TListener : class
        {
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(typeof(TMessage), out var list))
                    _handlers[typeof(TMessage)] = list = new();
                list.Add((new WeakReference<object>(listener), (l, m) => handler((TListener)l, (TMessage)m)));
            }
        }

        public async Task ReceiveAsync(CancellationToken stop)
        {
            using var reader = new StreamReader(_stream, Encoding.UTF8);
            string line;
            while ((line = await reader.ReadLineAsync(stop).ConfigureAwait(false)) != null)
            {
                if (line.Length > 0)
                    Dispatch(line);
            }
        }

        private void Dispatch(string line)
        {
            Envelope envelope;
            Type type;
            object message;
            try
            {
                envelope = JsonSerializer.Deserialize<Envelope>(line);
                type = MessageTypes.TypeOf(envelope.Type);
                message = type == null ? null : envelope.Message.Deserialize(type);
            }
            catch (JsonException ex)
            {
                _log?.Invoke(LogLevel.Error, "malformed message line dropped. ", ex);
                return;
            }

            List<(object Listener, Action<object, object> Handler)> live;
            lock (_handlers)
            {
                var list = type != null && _handlers.TryGetValue(type, out var l) ? l : new();
                list.RemoveAll(h => !h.Listener.TryGetTarget(out _));
                live = list.Select(h => (h.Listener.TryGetTarget(out var target) ? target : null, h.Handler))
                    .Where(h => h.Item1 != null).ToList();
            }

            if (live.Count == 0)
            {
                // Nobody here takes this message (yet): the sender is told, except for errors.
                if (type != typeof(ProtocolError))
                    Send(new ProtocolError { Code = ProtocolErrorCode.UnexpectedMessage, MessageType = envelope.Type });
                return;
            }

            foreach (var (listener, handler) in live)
            {
                try
                {
                    handler(listener, message);
                }
                catch (Exception ex)
                {
                    _log?.Invoke(LogLevel.Error, $"handler of {type.Name} failed. ", ex);
                }
            }
        }
    }

    private sealed class Envelope
    {
        public int Type { get; set; }
        public JsonElement Message { get; set; }
    }
}
