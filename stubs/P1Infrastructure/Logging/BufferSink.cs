// Replaces the missing P1Infrastructure.Logging.BufferSink: keeps the last lines of a log for the
// log view. Lines are added through runOnUi (the view's collection belongs to the UI thread).
using System.Collections.ObjectModel;

namespace P1Infrastructure.Logging;

public class BufferSink
{
    private readonly int _maxBufferSize;
    private readonly Action<Action> _runOnUi;

    public BufferSink(int maxBufferSize, Action<Action> runOnUi)
    {
        _maxBufferSize = maxBufferSize;
        _runOnUi = runOnUi;
    }

    public ObservableCollection<string> Buffer { get; } = new();

    internal void Add(string line)
    {
        _runOnUi(() =>
        {
            Buffer.Add(line);
            while (Buffer.Count > _maxBufferSize)
                Buffer.RemoveAt(0);
        });
    }
}
