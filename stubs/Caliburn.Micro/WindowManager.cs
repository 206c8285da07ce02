// Replaces Caliburn.Micro.IWindowManager and WindowManager (the WPF platform part of Caliburn.Micro,
// not served). Only ShowWindowAsync and ShowDialogAsync, which the program calls: the view is
// located for the view model, a view that is not a Window is wrapped in one, the two are bound,
// the view model is activated, and it is deactivated (closed) with its window; its CanCloseAsync
// guards the window's closing.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro.Xaml;

namespace Caliburn.Micro;

public interface IWindowManager
{
    Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

    Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
}

public class WindowManager : IWindowManager
{
    private static readonly ConditionalWeakTable<Window, object> Dialogs = new();

    internal static bool IsDialog(Window window) => Dialogs.TryGetValue(window, out _);

    public virtual async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        var window = await CreateWindowAsync(rootModel, true, context, settings);
        // Caliburn.Micro keeps no record of dialogs. This one lets GetViewCloseAction set
        // DialogResult only on windows shown modally. The window is recorded only after
        // activation, so a view model that closes itself during ActivateAsync has its window
        // closed, not given a DialogResult.
        Dialogs.AddOrUpdate(window, null);
        return window.ShowDialog();
    }

    public virtual async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
    {
        var window = await CreateWindowAsync(rootModel, false, context, settings);
        window.Show();
    }

    protected virtual async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
    {
        var window = EnsureWindow(ViewLocator.LocateForModel(rootModel, null, context), isDialog);
        ViewModelBinder.Bind(rootModel, window, context);

        if (string.IsNullOrEmpty(window.Title) && rootModel is IHaveDisplayName && !ConventionManager.HasBinding(window, Window.TitleProperty))
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Mode = BindingMode.OneWay });

        if (settings != null)
            foreach (var (name, value) in settings)
                window.GetType().GetProperty(name)?.SetValue(window, value);

        await new WindowConductor(rootModel, window).InitialiseAsync();
        return window;
    }

    protected virtual Window EnsureWindow(object view, bool isDialog)
    {
        if (view is Window window)
        {
            var owner = InferOwnerOf(window);
            if (owner != null && isDialog)
                window.Owner = owner;
            return window;
        }

        window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
        View.SetIsGenerated(window, true);
        // The view is given back when its window closes, so that it can be shown again.
        window.Closed += (_, _) => window.Content = null;
        var inferred = InferOwnerOf(window);
        if (inferred != null)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Owner = inferred;
        }
        else
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        return window;
    }

    protected virtual Window InferOwnerOf(Window window)
    {
        var application = Application.Current;
        if (application == null)
            return null;
        var active = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        active ??= application.MainWindow != null && PresentationSource.FromVisual(application.MainWindow) != null
            ? application.MainWindow
            : null;
        return active == window ? null : active;
    }

    /// <summary>Ties a view model's activation and closing to its window.</summary>
    private sealed class WindowConductor
    {
        private readonly object _model;
        private readonly Window _view;
        private bool _deactivatingFromView;
        private bool _deactivateFromViewModel;
        private bool _actuallyClosing;

        public WindowConductor(object model, Window view)
        {
            _model = model;
            _view = view;
        }

        public async Task InitialiseAsync()
        {
            if (_model is IActivate activator)
                await activator.ActivateAsync(CancellationToken.None);
            if (_model is IDeactivate deactivatable)
            {
                _view.Closed += Closed;
                deactivatable.Deactivated += Deactivated;
            }
            if (_model is IGuardClose)
                _view.Closing += Closing;
        }

        private async void Closed(object sender, System.EventArgs e)
        {
            _view.Closed -= Closed;
            _view.Closing -= Closing;
            if (_deactivateFromViewModel)
                return;
            _deactivatingFromView = true;
            await ((IDeactivate)_model).DeactivateAsync(true, CancellationToken.None);
            _deactivatingFromView = false;
        }

        private Task Deactivated(object sender, DeactivationEventArgs e)
        {
            if (!e.WasClosed)
                return Task.CompletedTask;
            ((IDeactivate)_model).Deactivated -= Deactivated;
            if (_deactivatingFromView)
                return Task.CompletedTask;
            _deactivateFromViewModel = true;
            _actuallyClosing = true;
            _view.Close();
            _actuallyClosing = false;
            _deactivateFromViewModel = false;
            return Task.CompletedTask;
        }

        private async void Closing(object sender, CancelEventArgs e)
        {
            if (e.Cancel)
                return;
            if (_actuallyClosing)
            {
                _actuallyClosing = false;
                return;
            }

            // Only a window recorded as a dialog has its DialogResult kept and restored.
            // Caliburn.Micro reads it for every window.
            var cachedDialogResult = IsDialog(_view) ? _view.DialogResult : null;
            e.Cancel = true;
            await Task.Yield();
            if (!await ((IGuardClose)_model).CanCloseAsync(CancellationToken.None))
                return;
            _actuallyClosing = true;
            if (cachedDialogResult == null)
                _view.Close();
            else if (_view.DialogResult != cachedDialogResult)
                _view.DialogResult = cachedDialogResult;
        }
    }
}
