/*
 * Routed event data naming the item that became active through ActiveIndex, with two flags,
 * SelectBlock and CaretCorrection, for handlers to read. The three constructors pass straight
 * through to RoutedEventArgs.
 */
using CaptureEngine;
using System.Windows;

namespace iXFlight.Resources.CustomControls
{
    public sealed class ActiveItemChangedRoutedEventArgs : RoutedEventArgs
    {
        public ActiveItemChangedRoutedEventArgs()
        {
        }

        public ActiveItemChangedRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        public ActiveItemChangedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }


        /// <summary>
        /// Settable so the code raising the event can fill these values in after construction.
        /// </summary>
        public int ActiveIndex { get; set; }
        public bool SelectBlock { get; set; }

        private bool caretCorrection;
        public bool CaretCorrection
        {
            get
            {
                return caretCorrection;
            }
            [UsedImplicitly]
            set
            {
                caretCorrection = value;
            }
        }
    }
}
