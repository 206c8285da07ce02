// Replaces the trigger and behavior base types of Microsoft.Xaml.Behaviors (the
// Microsoft.Xaml.Behaviors.Wpf package, not served). Only what RoutedEventTrigger uses:
// IAttachedObject, Behavior, EventTriggerBase<T> (OnAttached, AssociatedObject, OnEvent,
// GetEventName) and the actions a trigger invokes when its event fires.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public interface IAttachedObject
{
    DependencyObject AssociatedObject { get; }
    void Attach(DependencyObject dependencyObject);
    void Detach();
}

/// <summary>What behaviors and triggers share: the object they are attached to.</summary>
public abstract class AttachedObjectBase : DependencyObject, IAttachedObject
{
    protected DependencyObject AssociatedObject { get; private set; }

    DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        AssociatedObject = dependencyObject;
        OnAttached();
    }

    public void Detach()
    {
        OnDetaching();
        AssociatedObject = null;
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }
}

/// <summary>A piece of behaviour attached to one object.</summary>
public abstract class Behavior : AttachedObjectBase
{
}

/// <summary>What a trigger runs when it fires.</summary>
public abstract class TriggerAction : DependencyObject
{
    public void CallInvoke(object parameter) => Invoke(parameter);

    protected abstract void Invoke(object parameter);
}

public abstract class TriggerBase : AttachedObjectBase
{
    public List<TriggerAction> Actions { get; } = new();

    protected void InvokeActions(object parameter)
    {
        foreach (var action in Actions)
            action.CallInvoke(parameter);
    }
}

/// <summary>
/// Fires its actions when the event named by GetEventName is raised on the associated object.
/// A subclass that overrides OnAttached subscribes by itself and calls OnEvent.
/// </summary>
public abstract class EventTriggerBase : TriggerBase
{
    private EventInfo _event;
    private Delegate _handler;

    protected abstract string GetEventName();

    protected virtual void OnEvent(EventArgs eventArgs)
    {
        InvokeActions(eventArgs);
    }

    protected override void OnAttached()
    {
        var source = base.AssociatedObject;
        _event = source.GetType().GetEvent(GetEventName());
        if (_event == null)
            throw new ArgumentException($"Cannot find an event named \"{GetEventName()}\" on type \"{source.GetType().Name}\".");
        _handler = Delegate.CreateDelegate(_event.EventHandlerType, this,
            typeof(EventTriggerBase).GetMethod(nameof(OnEventImpl), BindingFlags.Instance | BindingFlags.NonPublic));
        _event.AddEventHandler(source, _handler);
    }

    protected override void OnDetaching()
    {
        if (_event != null && base.AssociatedObject != null)
            _event.RemoveEventHandler(base.AssociatedObject, _handler);
        _event = null;
    }

    private void OnEventImpl(object sender, EventArgs eventArgs)
    {
        OnEvent(eventArgs);
    }
}

public abstract class EventTriggerBase<T> : EventTriggerBase where T : class
{
    protected new T AssociatedObject => base.AssociatedObject as T;
}
