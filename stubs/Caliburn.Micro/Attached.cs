// Replaces the attached properties of the WPF platform part of Caliburn.Micro (the Caliburn.Micro
// package, not served): Message.Attach, Action.Target / Action.TargetWithoutContext and View.Model
// that the views set, with View.IsGenerated. They live in Caliburn.Micro.Xaml, a namespace of their
// own that both XAML namespaces map (AssemblyInfo.cs), so that a class named Action does not clash
// with System.Action in C# files that import Caliburn.Micro.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Caliburn.Micro.Xaml;

public static class Message
{
    public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
        "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

    internal static readonly DependencyProperty HandlerProperty = DependencyProperty.RegisterAttached(
        "Handler", typeof(object), typeof(Message), new PropertyMetadata(null));

    public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

    public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

    internal static object GetHandler(DependencyObject d) => d.GetValue(HandlerProperty);

    internal static bool HasHandler(DependencyObject d) =>
        d.ReadLocalValue(HandlerProperty) != DependencyProperty.UnsetValue;

    private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue == e.OldValue || d is not FrameworkElement element || e.NewValue is not string text)
            return;
        foreach (var message in Parser.Parse(text))
            message.Attach(element);
    }
}

public static class Action
{
    public static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached(
        "Target", typeof(object), typeof(Action), new PropertyMetadata(null, (d, e) => OnTargetChanged(d, e, true)));

    public static readonly DependencyProperty TargetWithoutContextProperty = DependencyProperty.RegisterAttached(
        "TargetWithoutContext", typeof(object), typeof(Action), new PropertyMetadata(null, (d, e) => OnTargetChanged(d, e, false)));

    public static object GetTarget(DependencyObject d) => d.GetValue(TargetProperty);

    public static void SetTarget(DependencyObject d, object target) => d.SetValue(TargetProperty, target);

    public static object GetTargetWithoutContext(DependencyObject d) => d.GetValue(TargetWithoutContextProperty);

    public static void SetTargetWithoutContext(DependencyObject d, object target) => d.SetValue(TargetWithoutContextProperty, target);

    /// <summary>Actions of this element and those inside it go to the target; with context it is also the DataContext.</summary>
    private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, bool setContext)
    {
        d.SetValue(Message.HandlerProperty, e.NewValue);
        if (setContext && d is FrameworkElement element)
            element.DataContext = e.NewValue;
    }
}

public static class View
{
    public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
        "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

    public static readonly DependencyProperty IsGeneratedProperty = DependencyProperty.RegisterAttached(
        "IsGenerated", typeof(bool), typeof(View), new PropertyMetadata(false));

    public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

    public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

    public static bool GetIsGenerated(DependencyObject d) => (bool)d.GetValue(IsGeneratedProperty);

    public static void SetIsGenerated(DependencyObject d, bool value) => d.SetValue(IsGeneratedProperty, value);

    /// <summary>The view itself, or the content of a window the window manager made around it.</summary>
    public static object GetFirstNonGeneratedView(object view)
    {
        if (view is DependencyObject d && GetIsGenerated(d) && d is ContentControl contentControl)
            return contentControl.Content;
        return view;
    }

    /// <summary>Locates the view of the new model, puts it in the element's content and binds the two.</summary>
    private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue == e.NewValue)
            return;
        if (e.NewValue == null)
        {
            SetContent(d, null);
            return;
        }

        var view = ViewLocator.LocateForModel(e.NewValue, d, null);
        if (view is FrameworkElement { Parent: ContentControl oldHost } && oldHost != d)
            oldHost.Content = null;
        SetContent(d, view);
        ViewModelBinder.Bind(e.NewValue, view, null);
    }

    private static void SetContent(DependencyObject d, object content)
    {
        if (d is ContentControl contentControl)
        {
            contentControl.Content = content;
            return;
        }
        var name = d.GetType().GetCustomAttributes<ContentPropertyAttribute>(true).FirstOrDefault()?.Name;
        if (name != null)
            d.GetType().GetProperty(name)?.SetValue(d, content);
    }
}
