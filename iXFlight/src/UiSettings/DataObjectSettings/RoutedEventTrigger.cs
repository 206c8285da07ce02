using System;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace iXFlight.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Custom behavior trigger that listens to a specified event on an element.
    /// </summary>
    public class RoutedEventTrigger : EventTriggerBase<DependencyObject>
    {
        private RoutedEvent _routedEvent;
        public RoutedEvent RoutedEvent
        {
            get { return _routedEvent; }
            set { _routedEvent = value; }
        }

        public RoutedEventTrigger()
        {
        }

        /// <summary>
        /// Listen on the specified RoutedEvent
        /// </summary>
        protected override void OnAttached()
        {
            Behavior behavior = AssociatedObject as Behavior;
            FrameworkElement associatedElement = AssociatedObject as FrameworkElement;
            if (behavior != null)
            {
                associatedElement = ((IAttachedObject)behavior).AssociatedObject as FrameworkElement;
            }

            if (associatedElement == null)
            {
                // Routed events exist only on framework elements, so any other target is refused.
                throw new ArgumentException("Routed Event trigger can only be associated to framework elements");
            }
            // With no RoutedEvent set, attaching succeeds but the trigger never fires.
            if (RoutedEvent != null)
            {
                associatedElement.AddHandler(RoutedEvent, new RoutedEventHandler(this.OnRoutedEvent));
            }
        }

        private void OnRoutedEvent(object sender, RoutedEventArgs args)
        {
            base.OnEvent(args);
        }

        /// <summary>
        /// Name of the routed event
        /// </summary>
        /// <returns>Name of the routed event</returns>
        protected override string GetEventName()
        {
            // Throws if RoutedEvent was never set.
            return RoutedEvent.Name;
        }
    }
}
