// Replaces ActionExecutionContext, the Message.Attach parser and the action messages of the WPF
// platform part of Caliburn.Micro (the Caliburn.Micro package, not served). Both syntaxes are read:
// "[Event E] = [Action M(p, ...)]" (several separated by ';') and the short "M(p, ...)" on the
// element's default event. When the event fires, the target is the nearest Action.Target /
// TargetWithoutContext up the tree that has a method M with that many parameters, else the
// element's DataContext. Parameters: $eventArgs, $source, $executionContext, $view, $dataContext,
// $this (each with an optional .Property path), 'text', the name of an element in the view
// (its convention value), or a literal converted to the parameter's type. A Can<M> property of the
// target enables and disables the element.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Caliburn.Micro.Xaml;

namespace Caliburn.Micro;

/// <summary>
/// Only these five properties in this stub; Caliburn.Micro's ActionExecutionContext also carries
/// the ActionMessage, a CanExecute guard and a dictionary of extra values.
/// </summary>
public class ActionExecutionContext
{
    public FrameworkElement Source { get; set; }
    public object EventArgs { get; set; }
    public DependencyObject View { get; set; }
    public object Target { get; set; }
    public MethodInfo Method { get; set; }
}

internal static class Parser
{
    public static readonly HashSet<string> SpecialValues = new()
    {
        "$eventargs", "$source", "$executioncontext", "$view", "$datacontext", "$this"
    };

    private static readonly Regex LongForm = new(@"^\[\s*Event\s+(?<event>\w+)\s*\]\s*=\s*\[\s*Action\s+(?<action>.+?)\s*\]$");

    public static IEnumerable<ActionMessage> Parse(string text)
    {
        foreach (var part in Split(text, ';').Select(p => p.Trim()).Where(p => p.Length > 0))
        {
            var match = LongForm.Match(part);
            var eventName = match.Success ? match.Groups["event"].Value : null;
            var action = match.Success ? match.Groups["action"].Value : part;
            var open = action.IndexOf('(');
            var method = (open < 0 ? action : action[..open]).Trim();
            var parameters = open < 0
                ? new List<string>()
                : Split(action[(open + 1)..action.LastIndexOf(')')], ',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
            yield return new ActionMessage(eventName, method, parameters);
        }
    }

    /// <summary>Splits at the separator outside quotes, brackets and parentheses.</summary>
    private static IEnumerable<string> Split(string text, char separator)
    {
        var depth = 0;
        var quoted = false;
        var start = 0;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (c == '\'')
                quoted = !quoted;
            else if (!quoted && (c == '(' || c == '['))
                depth++;
            else if (!quoted && (c == ')' || c == ']'))
                depth--;
            else if (!quoted && depth == 0 && c == separator)
            {
                yield return text[start..i];
                start = i + 1;
            }
        }
        yield return text[start..];
    }
}

internal sealed class ActionMessage
{
    private static readonly MethodInfo InvokeMethod =
        typeof(ActionMessage).GetMethod(nameof(Invoke), BindingFlags.Instance | BindingFlags.NonPublic);

    private readonly string _eventName;
    private readonly string _methodName;
    private readonly List<string> _parameters;
    private FrameworkElement _element;
    private INotifyPropertyChanged _guardSource;

    public ActionMessage(string eventName, string methodName, List<string> parameters)
    {
        _eventName = eventName;
        _methodName = methodName;
        _parameters = parameters;
    }

    public void Attach(FrameworkElement element)
    {
        _element = element;
        var eventName = _eventName ?? ConventionManager.GetElementConvention(element.GetType())?.EventName ?? "Loaded";
        var eventInfo = element.GetType().GetEvent(eventName)
            ?? throw new ArgumentException($"{element.GetType().Name} has no event {eventName}.");

        var invoke = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters();
        var sender = Expression.Parameter(invoke[0].ParameterType, "sender");
        var args = Expression.Parameter(invoke[1].ParameterType, "args");
        var body = Expression.Call(Expression.Constant(this), InvokeMethod, Expression.Convert(args, typeof(object)));
        eventInfo.AddEventHandler(element, Expression.Lambda(eventInfo.EventHandlerType, body, sender, args).Compile());

        element.Loaded += (_, _) => UpdateAvailability();
        element.DataContextChanged += (_, _) => UpdateAvailability();
    }

    private void Invoke(object eventArgs)
    {
        var context = FindTarget();
        // When neither the tree nor the DataContext has a matching method, this stub does nothing.
        // Caliburn.Micro instead throws an exception by default, saying no target was found for
        // the method.
        if (context == null)
            return;
        context.Source = _element;
        context.EventArgs = eventArgs;

        var parameters = context.Method.GetParameters();
        var values = new object[parameters.Length];
        for (var i = 0; i < parameters.Length; i++)
            values[i] = Coerce(Evaluate(_parameters[i], context), parameters[i].ParameterType);
        // The method's return value is dropped here. Caliburn.Micro runs a returned IResult, or a
        // sequence of them, as a coroutine, and it also handles a returned Task.
        context.Method.Invoke(context.Target, values);
    }

    /// <summary>The target with the method: up the tree from the element, then the element's DataContext.</summary>
    private ActionExecutionContext FindTarget()
    {
        for (var current = (DependencyObject)_element; current != null; current = GetParent(current))
        {
            if (!Message.HasHandler(current))
                continue;
            var handler = Message.GetHandler(current);
            var method = handler == null ? null : GetMethod(handler);
            if (method != null)
                return new ActionExecutionContext { Target = handler, Method = method, View = current };
        }

        var dataContext = _element.DataContext;
        var fallback = dataContext == null ? null : GetMethod(dataContext);
        return fallback == null ? null : new ActionExecutionContext { Target = dataContext, Method = fallback, View = _element };
    }

    private MethodInfo GetMethod(object target) =>
        target.GetType().GetMethods().FirstOrDefault(m => m.Name == _methodName && m.GetParameters().Length == _parameters.Count);

    private static DependencyObject GetParent(DependencyObject d)
    {
        var parent = d is Visual || d is Visual3D ? VisualTreeHelper.GetParent(d) : null;
        return parent ?? LogicalTreeHelper.GetParent(d);
    }

    private object Evaluate(string parameter, ActionExecutionContext context)
    {
        if (parameter.StartsWith('\'') && parameter.EndsWith('\'') && parameter.Length >= 2)
            return parameter[1..^1];

        if (parameter.StartsWith('$'))
        {
            var dot = parameter.IndexOf('.');
            var special = (dot < 0 ? parameter : parameter[..dot]).ToLowerInvariant();
            object value = special switch
            {
                "$eventargs" => context.EventArgs,
                "$source" => context.Source,
                "$executioncontext" => context,
                "$view" => context.View,
                "$datacontext" => _element.DataContext,
                "$this" => _element,
                _ => parameter
            };
            if (dot < 0 || !Parser.SpecialValues.Contains(special))
                return value;
            foreach (var name in parameter[(dot + 1)..].Split('.'))
                value = value?.GetType().GetProperty(name)?.GetValue(value);
            return value;
        }

        if (_element.FindName(parameter) is FrameworkElement named)
        {
            var property = ConventionManager.GetElementConvention(named.GetType())?.ParameterProperty;
            return property == null ? named : named.GetType().GetProperty(property)?.GetValue(named);
        }
        return parameter;
    }

    private static object Coerce(object value, Type type)
    {
        if (value == null)
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (type.IsInstanceOfType(value))
            return value;
        if (value is string text)
        {
            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromInvariantString(text);
        }
        return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
    }

    /// <summary>A Can&lt;Method&gt; property of the target enables the element while it is true.</summary>
    private void UpdateAvailability()
    {
        if (_guardSource != null)
            _guardSource.PropertyChanged -= OnGuardChanged;
        _guardSource = null;

        var target = FindTarget()?.Target;
        // Only a bool property named Can plus the method name acts as a guard in this stub.
        // Caliburn.Micro also accepts a Can method, which it calls with the action's parameters.
        var guard = target?.GetType().GetProperty("Can" + _methodName);
        if (guard == null || guard.PropertyType != typeof(bool))
            return;
        _element.IsEnabled = (bool)guard.GetValue(target);
        _guardSource = target as INotifyPropertyChanged;
        if (_guardSource != null)
            _guardSource.PropertyChanged += OnGuardChanged;
    }

    private void OnGuardChanged(object sender, PropertyChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Can" + _methodName)
            _element.Dispatcher.BeginInvoke(UpdateAvailability);
    }
}
