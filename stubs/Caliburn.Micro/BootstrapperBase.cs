// Replaces Caliburn.Micro.BootstrapperBase (the WPF platform part of Caliburn.Micro, not served).
// Only what Bootstrapper uses: the constructor, Initialize (installs the WPF platform provider,
// hooks the application's Startup and runs Configure), and the Configure and OnStartup hooks.
using System;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro;

public abstract class BootstrapperBase
{
    private readonly bool _useApplication;
    private bool _isInitialized;

    protected BootstrapperBase(bool useApplication = true)
    {
        _useApplication = useApplication;
    }

    protected Application Application { get; private set; }

    public void Initialize()
    {
        if (_isInitialized)
            return;
        _isInitialized = true;

        PlatformProvider.Current = new XamlPlatformProvider();
        if (Execute.InDesignMode)
            return;

        if (_useApplication)
        {
            Application = Application.Current;
            Application.Startup += OnStartup;
            Application.DispatcherUnhandledException += OnUnhandledException;
            Application.Exit += OnExit;
        }
        Configure();
    }

    protected virtual void Configure()
    {
    }

    protected virtual void OnStartup(object sender, StartupEventArgs e)
    {
    }

    protected virtual void OnExit(object sender, EventArgs e)
    {
    }

    protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
    }
}
