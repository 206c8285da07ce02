// Replaces the maker's utility library (EngineUtils): the disposable base class.
namespace EngineUtils;

public abstract class Disposable : IDisposable
{
    private bool _disposed;

    protected abstract void DisposeManagedResources();

    protected abstract void DisposeUnmanagedResources();

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (_disposed)
            return;
        _disposed = true;
        if (disposing)
            DisposeManagedResources();
        DisposeUnmanagedResources();
    }

    ~Disposable()
    {
        Dispose(false);
    }
}
