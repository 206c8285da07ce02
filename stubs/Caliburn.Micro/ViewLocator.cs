// Replaces Caliburn.Micro.ViewLocator (the WPF platform part of Caliburn.Micro, not served). Finds
// the view of a view model by name: Foo.BarViewModel gives Foo.BarView (also Foo.ViewModels.Bar
// gives Foo.Views.Bar, and Foo.BarPageViewModel gives Foo.BarPage), generic arity stripped.
// LocateTypeForModelType is the hook the program's Bootstrapper replaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro;

public static class ViewLocator
{
    public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
    {
        if (modelType == null)
            return null;
        var name = modelType.FullName ?? modelType.Name;
        var tick = name.IndexOf('`');
        if (tick >= 0)
            name = name[..tick];

        var candidates = new List<string>();
        if (name.EndsWith("PageViewModel"))
            candidates.Add(name[..^"ViewModel".Length]);
        if (name.EndsWith("ViewModel"))
            candidates.Add(name[..^"Model".Length]);
        candidates.AddRange(candidates.Select(c => c.Replace(".ViewModels.", ".Views.")).ToList());

        var assemblies = new[] { Assembly.GetEntryAssembly(), modelType.Assembly }.Where(a => a != null).Distinct();
        return candidates.Distinct()
            .SelectMany(c => assemblies.Select(a => a.GetType(c)))
            .FirstOrDefault(t => t != null && !t.IsInterface && typeof(UIElement).IsAssignableFrom(t));
    };

    public static Func<Type, DependencyObject, object, UIElement> LocateForModelType = (modelType, displayLocation, context) =>
    {
        var viewType = LocateTypeForModelType(modelType, displayLocation, context);
        return viewType == null
            ? new TextBlock { Text = $"Cannot find view for {modelType}." }
            : GetOrCreateViewType(viewType);
    };

    /// <summary>A view already attached to the model is reused, unless it is a window (a window shows once).</summary>
    public static Func<object, DependencyObject, object, UIElement> LocateForModel = (model, displayLocation, context) =>
    {
        if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement view && view is not Window)
            return view;
        return LocateForModelType(model.GetType(), displayLocation, context);
    };

    public static Func<Type, UIElement> GetOrCreateViewType = viewType =>
    {
        if (viewType.IsAbstract || !typeof(UIElement).IsAssignableFrom(viewType))
            return new TextBlock { Text = $"Cannot create {viewType.FullName}." };
        var view = (UIElement)Activator.CreateInstance(viewType);
        viewType.GetMethod("InitializeComponent", BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes)?.Invoke(view, null);
        return view;
    };
}
