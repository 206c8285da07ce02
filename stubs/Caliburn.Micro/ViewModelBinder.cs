// Replaces Caliburn.Micro.ViewModelBinder (the WPF platform part of Caliburn.Micro, not served).
// Bind makes the view model the view's action target and DataContext, attaches the view to it
// (IViewAware), and applies the name conventions once a view: an x:Name that names a public method
// gets an action on the element's default event (Click for buttons), guarded by Can<Method>; any
// other x:Name that names a property (Foo_Bar for Foo.Bar) is bound by ConventionManager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Caliburn.Micro.Xaml;

namespace Caliburn.Micro;

public static class ViewModelBinder
{
    private static readonly DependencyProperty ConventionsAppliedProperty = DependencyProperty.RegisterAttached(
        "ConventionsApplied", typeof(bool), typeof(ViewModelBinder), new PropertyMetadata(false));

    public static System.Action<object, DependencyObject, object> Bind = (viewModel, view, context) =>
    {
        Xaml.Action.SetTarget(view, viewModel);
        if (viewModel is IViewAware viewAware)
            viewAware.AttachView(view, context);

        if ((bool)view.GetValue(ConventionsAppliedProperty))
            return;
        if (View.GetFirstNonGeneratedView(view) is not FrameworkElement element)
            return;

        var viewModelType = viewModel.GetType();
        var namedElements = GetNamedElements(element);
        var unmatched = BindActions(namedElements, viewModelType);
        BindProperties(unmatched, viewModelType);
        view.SetValue(ConventionsAppliedProperty, true);
    };

    /// <summary>The property at a dotted path of a type, or null.</summary>
    internal static PropertyInfo GetPropertyInfo(Type type, string path)
    {
        PropertyInfo property = null;
        foreach (var part in path.Split('.'))
        {
            if (type == null)
                return null;
            property = type.GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            if (property == null)
                return null;
            type = property.PropertyType;
        }
        return property;
    }

    /// <summary>The x:Name'd elements of the view's own XAML (its name scope), not those of views inside it.</summary>
    internal static List<FrameworkElement> GetNamedElements(FrameworkElement view)
    {
        return NameScope.GetNameScope(view) is IDictionary<string, object> scope
            ? scope.Values.OfType<FrameworkElement>().ToList()
            : new List<FrameworkElement>();
    }

    private static List<FrameworkElement> BindActions(List<FrameworkElement> namedElements, Type viewModelType)
    {
        var unmatched = new List<FrameworkElement>(namedElements);
        var methods = viewModelType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => !m.IsSpecialName && m.DeclaringType != typeof(object));
        foreach (var method in methods)
        {
            var element = unmatched.FirstOrDefault(e => e.Name == method.Name);
            if (element == null)
                continue;
            unmatched.Remove(element);
            if (!string.IsNullOrEmpty(Message.GetAttach(element)))
                continue;

            var parameters = method.GetParameters().Select(p =>
                Parser.SpecialValues.Contains("$" + p.Name.ToLowerInvariant()) ? "$" + p.Name.ToLowerInvariant() : p.Name);
            var message = method.GetParameters().Length == 0
                ? method.Name
                : $"{method.Name}({string.Join(",", parameters)})";
            Message.SetAttach(element, message);
        }
        return unmatched;
    }

    private static void BindProperties(List<FrameworkElement> namedElements, Type viewModelType)
    {
        foreach (var element in namedElements)
        {
            var path = element.Name.Replace('_', '.');
            var property = GetPropertyInfo(viewModelType, path);
            if (property != null)
                ConventionManager.ApplyConvention(element, path, property, viewModelType);
        }
    }
}
