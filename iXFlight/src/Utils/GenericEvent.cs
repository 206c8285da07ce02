/*
 * Generic delegate types: a handler that takes a sender and event args, and a raiser that takes
 * only the args.
 */
using System;

namespace iXFlight.Utils
{
    public static class GenericEvent<TSender, TEventArgs> where TEventArgs : EventArgs
    {
        [Serializable]
        public delegate void Handler(TSender sender, TEventArgs e);
        public delegate void Raiser(TEventArgs e);
    }
}
