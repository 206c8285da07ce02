// Replaces Caliburn.Micro.ConventionManager (the WPF platform part of Caliburn.Micro, not served).
// The name conventions for the element types the views use: which property of an element an
// x:Name binds to, which event fires an action named after a method, and how the binding is made
// (two-way for writable properties, bool to Visibility, ItemsSource with the selected item and the
// default item template, ContentControl to a child view model through View.Model).
// ApplyUpdateSourceTrigger is the hook the program's Bootstrapper replaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;
using Caliburn.Micro.Xaml;

namespace Caliburn.Micro;

public static class ConventionManager
{
    private static readonly Dictionary<Type, ElementConvention> Conventions = new();
    private static readonly BooleanToVisibilityConverter BooleanToVisibility = new();

    public static Action<DependencyProperty, DependencyObject, Binding, PropertyInfo> ApplyUpdateSourceTrigger =
        (bindableProperty, element, binding, info) => binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

    public static DataTemplate DefaultItemTemplate { get; } = CreateDefaultItemTemplate();

    static ConventionManager()
    {
        Add<PasswordBox>(null, "Password", "PasswordChanged");
        Add<MenuItem>(ItemsControl.ItemsSourceProperty, "DataContext", "Click");
        Add<Label>(ContentControl.ContentProperty, "Content", "DataContextChanged");
        Add<Slider>(RangeBase.ValueProperty, "Value", "ValueChanged");
        Add<ProgressBar>(RangeBase.ValueProperty, "Value", "ValueChanged");
        Add<Window>(FrameworkElement.DataContextProperty, "DataContext", "Loaded");
        Add<UserControl>(UIElement.VisibilityProperty, "DataContext", "Loaded");
        Add<Image>(Image.SourceProperty, "Source", "Loaded");
        Add<ToggleButton>(ToggleButton.IsCheckedProperty, "IsChecked", "Click");
        Add<ButtonBase>(ContentControl.ContentProperty, "DataContext", "Click");
        Add<TextBox>(TextBox.TextProperty, "Text", "TextChanged");
        Add<TextBlock>(TextBlock.TextProperty, "Text", "DataContextChanged");
        Add<Selector>(ItemsControl.ItemsSourceProperty, "SelectedItem", "SelectionChanged");
        Add<ItemsControl>(ItemsControl.ItemsSourceProperty, "DataContext", "Loaded");
        Add<ContentControl>(ContentControl.ContentProperty, "DataContext", "Loaded");
        Add<Shape>(UIElement.VisibilityProperty, "DataContext", "MouseLeftButtonUp");
        Add<FrameworkElement>(UIElement.VisibilityProperty, "DataContext", "Loaded");
    }

    public static bool HasBinding(FrameworkElement element, DependencyProperty property) =>
        BindingOperations.GetBindingBase(element, property) != null;

    internal static ElementConvention GetElementConvention(Type elementType)
    {
        for (var type = elementType; type != null; type = type.BaseType)
            if (Conventions.TryGetValue(type, out var convention))
                return convention;
        return null;
    }

    /// <summary>Binds the element named after the property path to it, by the element's convention.</summary>
    internal static void ApplyConvention(FrameworkElement element, string path, PropertyInfo property, Type viewModelType)
    {
        var convention = GetElementConvention(element.GetType());
        if (convention?.Property == null)
            return;

        var bindableProperty = convention.Property;
        if (element is ContentControl contentControl && convention == Conventions[typeof(ContentControl)])
        {
            if (contentControl.Content is DependencyObject)
                return;
            bindableProperty = contentControl.ContentTemplate == null && contentControl.ContentTemplateSelector == null
                ? View.ModelProperty
                : ContentControl.ContentProperty;
        }
        if (BindingOperations.GetBindingBase(element, bindableProperty) != null)
            return;

        var binding = new Binding(path);
        var setter = property.GetSetMethod();
        binding.Mode = property.CanWrite && setter != null && setter.IsPublic ? BindingMode.TwoWay : BindingMode.OneWay;
        if (bindableProperty == UIElement.VisibilityProperty && typeof(bool).IsAssignableFrom(property.PropertyType))
            binding.Converter = BooleanToVisibility;
        // No validation or string format is set on the binding in this stub. Caliburn.Micro turns
        // on ValidatesOnDataErrors and ValidatesOnExceptions for an IDataErrorInfo view model and
        // gives DateTime properties a string format.
        ApplyUpdateSourceTrigger(bindableProperty, element, binding, property);
        BindingOperations.SetBinding(element, bindableProperty, binding);

        if (element is ItemsControl itemsControl)
            ApplyItemTemplate(itemsControl, property);
        if (element is Selector selector)
            ConfigureSelectedItem(selector, path, viewModelType);
    }

    private static void ApplyItemTemplate(ItemsControl itemsControl, PropertyInfo property)
    {
        if (!string.IsNullOrEmpty(itemsControl.DisplayMemberPath)
            || HasBinding(itemsControl, ItemsControl.DisplayMemberPathProperty)
            || itemsControl.ItemTemplate != null
            || itemsControl.ItemTemplateSelector != null
            || HasBinding(itemsControl, ItemsControl.ItemTemplateProperty))
            return;
        if (property.PropertyType.IsGenericType)
        {
            var itemType = property.PropertyType.GetGenericArguments().First();
            if (itemType.IsValueType || typeof(string).IsAssignableFrom(itemType))
                return;
        }
        itemsControl.ItemTemplate = DefaultItemTemplate;
    }

    /// <summary>Binds SelectedItem to Selected/Active/Current + the singular of the items name, when there is one.</summary>
    private static void ConfigureSelectedItem(Selector selector, string itemsPath, Type viewModelType)
    {
        if (HasBinding(selector, Selector.SelectedItemProperty))
            return;
        var lastDot = itemsPath.LastIndexOf('.');
        var baseName = itemsPath[(lastDot + 1)..];
        var prefix = lastDot >= 0 ? itemsPath[..(lastDot + 1)] : string.Empty;
        var singular = baseName.EndsWith("ies") ? baseName[..^3] + "y" : baseName.TrimEnd('s');
        foreach (var name in new[] { "Active" + singular, "Selected" + singular, "Current" + singular })
        {
            if (ViewModelBinder.GetPropertyInfo(viewModelType, prefix + name) == null)
                continue;
            BindingOperations.SetBinding(selector, Selector.SelectedItemProperty,
                new Binding(prefix + name) { Mode = BindingMode.TwoWay });
            return;
        }
    }

    private static DataTemplate CreateDefaultItemTemplate()
    {
        var factory = new FrameworkElementFactory(typeof(ContentControl));
        factory.SetBinding(View.ModelProperty, new Binding());
        factory.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch);
        factory.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
        factory.SetValue(Control.IsTabStopProperty, false);
        var template = new DataTemplate { VisualTree = factory };
        template.Seal();
        return template;
    }

    /// <summary>
    /// Private in this stub, so the conventions are fixed to the list in the static constructor.
    /// Caliburn.Micro exposes AddElementConvention publicly, so a program can add or replace
    /// conventions.
    /// </summary>
    private static void Add<T>(DependencyProperty property, string parameterProperty, string eventName) =>
        Conventions[typeof(T)] = new ElementConvention(property, parameterProperty, eventName);

    internal sealed record ElementConvention(DependencyProperty Property, string ParameterProperty, string EventName);
}
