/*
 * Routed event data listing text edits as ItemTextChange entries, each giving the item's
 * ActiveIndex, an offset inside that item, the inserted text and the count of removed characters.
 */
using System.Windows;

namespace iXFlight.Resources.CustomControls
{
    public sealed class ItemTextChangedRoutedEventArgs : RoutedEventArgs
    {
        public ItemTextChangedRoutedEventArgs()
        {
        }

        public ItemTextChangedRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        public ItemTextChangedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        /// <summary>
        /// Only code in this assembly can assign Changes; handlers elsewhere can read it.
        /// </summary>
        public ItemTextChange[] Changes { get; internal set; }
    }

    public sealed class ItemTextChange
    {
        public int ActiveIndex { get; set; }

        public int LocalOffset { get; set; }
        public string AddedText { get; set; }
        public int RemovedLength { get; set; }
    }
}
