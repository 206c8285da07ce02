using System;

namespace SolviZa
{
    public partial class IVCCLIFactory
    {
        /// <summary>
        /// Wraps a native object that has no managed peer. Every object the engine holds was made
        /// through a managed wrapper, which registered itself as the peer, so a peerless object is
        /// one whose wrapper is gone: there is nothing to wrap and null is returned.
        /// </summary>
        private static unsafe DisplayObject CreateCLIDisplayObject(NorraRia.DisplayObject* pObject)
        {
            return null;
        }

        private static unsafe BaseObject CreateCLIObject(NorraRia.Object* pObject)
        {
            return null;
        }
    }
}
