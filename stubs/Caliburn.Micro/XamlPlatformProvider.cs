// Replaces Caliburn.Micro.XamlPlatformProvider (the WPF platform part of Caliburn.Micro, not
// served). BootstrapperBase.Initialize installs it in PlatformProvider.Current, so that the core's
// Execute, BindableCollection, Screen.TryCloseAsync and ViewAware.AttachView (OnViewLoaded,
// OnViewReady) work on WPF: UI-thread calls go to the application's dispatcher, views close
// through their Close method (with DialogResult for dialogs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro.Xaml;

namespace Caliburn.Micro;

public class XamlPlatformProvider : IPlatformProvider
{
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

    /// <summary>
    /// Uses the current application's dispatcher when one exists. Caliburn.Micro uses the creating
    /// thread's dispatcher.
    /// </summary>
    private Dispatcher Dispatcher => Application.Current?.Dispatcher ?? _dispatcher;

    public bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

    public bool PropertyChangeNotificationsOnUIThread => true;

    public void BeginOnUIThread(System.Action action) => Dispatcher.BeginInvoke(action);

    public Task OnUIThreadAsync(Func<Task> action) =>
        Dispatcher.CheckAccess() ? action() : Dispatcher.InvokeAsync(action).Task.Unwrap();

    public void OnUIThread(System.Action action)
    {
        if (Dispatcher.CheckAccess())
            action();
        else
            Dispatcher.Invoke(action);
    }

    public object GetFirstNonGeneratedView(object view) => View.GetFirstNonGeneratedView(view);

    public void ExecuteOnFirstLoad(object view, Action<object> handler)
    {
        if (view is not FrameworkElement element)
            return;
        if (element.IsLoaded)
        {
            handler(element);
            return;
        }
        RoutedEventHandler loaded = null;
        loaded = (_, _) =>
        {
            element.Loaded -= loaded;
            handler(element);
        };
        element.Loaded += loaded;
    }

    public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
    {
        if (view is not FrameworkElement element)
            return;
        EventHandler updated = null;
        updated = (_, _) =>
        {
            element.LayoutUpdated -= updated;
            handler(element);
        };
        element.LayoutUpdated += updated;
    }

    public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
    {
        if (viewModel is IChild { Parent: IConductor conductor })
            return ct => conductor.DeactivateItemAsync(viewModel, true, ct);

        foreach (var contextualView in views)
        {
            // Only a Window is closed, with DialogResult only for dialogs. Caliburn.Micro closes
            // any view with a Close method or IsOpen property.
            if (contextualView is Window window)
                return _ =>
                {
                    if (dialogResult != null && WindowManager.IsDialog(window))
                        window.DialogResult = dialogResult;
                    else
                        window.Close();
                    return Task.CompletedTask;
                };
        }

        return _ => Task.CompletedTask;
    }
}
