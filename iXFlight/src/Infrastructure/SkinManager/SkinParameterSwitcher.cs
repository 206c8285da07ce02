/*
 * Keeps application resources in step with DataEvent values by subscribing through a
 * DataEventDispatcher bound to the constructing thread's Dispatcher at normal priority. Each
 * switcher holds a DerivedResourceList that maps resource names to a rule for deriving a value
 * from the event data: a one-value delegate, a two-value delegate, or a set of thickness factors.
 * Each constructor subscribes, creates the empty list, and then calls Initialize, which runs
 * HandleDataEvent once. Entries added to DerivedResourceList after construction take effect only
 * on the next event or on an explicit Initialize call.
 */
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace iXFlight.Infrastructure.SkinManager
{
    partial class SkinParameterSwitcher<T> : IDataEventHandler
    {
        private DataEvent<T> _dataEvent;
        /// <summary>
        /// The same id is used when subscribing and in the initial HandleDataEvent call.
        /// </summary>
        private const int kClientId = 0;
        private DataEventDispatcher _dispatcher;
        private string _resourceName;

        public SkinParameterSwitcher(DataEvent<T> dataEvent, string resourceName)
        {
            _dataEvent = dataEvent;
            _resourceName = resourceName;
            // Dispatcher.CurrentDispatcher binds delivery to the thread that constructs the
            // switcher. Build it on the thread that is allowed to change the application
            // resources.
            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal );

            dataEvent.Subscribe(_dispatcher, kClientId);
            DerivedResourceList = new Dictionary<string, Calculate>();
            Initialize();
        }

        public void Initialize()
        {
            HandleDataEvent(kClientId, _dataEvent);
        }

        public Dictionary<string, Calculate> DerivedResourceList { get;  }

        /// <summary>
        /// Derives one resource value from the event's current value.
        /// </summary>
        public delegate T Calculate(T value);
    }

    partial class Skin2ParameterSwitcher<T> : IDataEventHandler
    {
        private DataEvent<T> _dataEvent1;
        private DataEvent<T> _dataEvent2;

        /// <summary>
        /// Distinct ids let the handler tell which of the two subscribed events was delivered.
        /// </summary>
        private const int kClientId1 = 1;
        private const int kClientId2 = 2;
        private DataEventDispatcher _dispatcher;

        public Skin2ParameterSwitcher(DataEvent<T> dataEvent1, DataEvent<T> dataEvent2)
        {
            _dataEvent1 = dataEvent1;
            _dataEvent2 = dataEvent2;
            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            dataEvent1.Subscribe(_dispatcher, kClientId1);
            dataEvent2.Subscribe(_dispatcher, kClientId2);
            DerivedResourceList = new Dictionary<string, Calculate2>();
            Initialize();
        }

        public void Initialize()
        {
            HandleDataEvent(0, _dataEvent1);
        }

        public Dictionary<string, Calculate2> DerivedResourceList { get; }

        /// <summary>
        /// Derives one resource value from the current values of both events.
        /// </summary>
        public delegate T Calculate2(T value1, T value2);
    }

    /// <summary>
    /// Sets Thickness resources as linear functions of a double event value.
    /// </summary>
    class SkinParameterThichnessSwitcher : IDataEventHandler
    {
        private DataEvent<double> _dataEvent;
        private const int kClientId = 0;
        private DataEventDispatcher _dispatcher;

        /// <summary>
        /// Each side of the result is Offset + Factor * value. The constructor divides every factor
        /// by scale. For example, with left 10, scale 2 and value 4, the left side is leftOffset +
        /// 5 * 4 = leftOffset + 20. A scale of 0 gives infinite or NaN factors rather than an
        /// exception.
        /// </summary>
        public struct Factors
        {
            public Factors(double leftOffset, double topOffset, double rightOffset, double bottomOffset,
                           double left, double top, double right, double bottom, double scale = 1.0)
            {
                Offset = new Thickness(leftOffset, topOffset, rightOffset, bottomOffset);
                Factor = new Thickness(left / scale, top / scale, right / scale, bottom / scale);
            }
            public Thickness Offset { get; set; }
            public Thickness Factor { get; set; }

        }

        public SkinParameterThichnessSwitcher(DataEvent<double> dataEvent)
        {
            _dataEvent = dataEvent;
            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            dataEvent.Subscribe(_dispatcher, kClientId);
            DerivedResourceList = new Dictionary<string, Factors>();
            Initialize();
        }

        public void Initialize()
        {
            HandleDataEvent(kClientId, _dataEvent);
        }

        public virtual void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            try
            {
                foreach (var resource in DerivedResourceList)
                {
                    var resourceName = resource.Key;
                    var factors = resource.Value;
                    // Reads the stored event's data, so the clientId and dataEvent arguments do
                    // not change the result.
                    var value = _dataEvent.Data;

                    // Only resources that already exist are replaced. A name not present in the
                    // application resources is skipped rather than created.
                    if (Application.Current.Resources.Contains(resourceName))
                    {
                        // Example: with Offset.Left 2, Factor.Left 0.5 and value 8, the left side
                        // becomes 2 + 0.5 * 8 = 6.
                        Thickness t = new Thickness(factors.Offset.Left + factors.Factor.Left * value,
                                                    factors.Offset.Top + factors.Factor.Top * value,
                                                    factors.Offset.Right + factors.Factor.Right * value,
                                                    factors.Offset.Bottom + factors.Factor.Bottom * value);
                        Application.Current.Resources[resourceName] = t;
                    }
                }
            }
            catch (Exception)
            {
                // A failure ends the loop. Entries after the failing one keep their old values
                // until the next event.
                Logger.LogInformation("Unable to set thickness resource");
            }
        }

        /// <summary>
        /// Keys are resource names. While the list is empty, HandleDataEvent changes nothing.
        /// </summary>
        public Dictionary<string, Factors> DerivedResourceList { get; }
    }

}
