/*
 * Maps native objects back to their managed wrappers. Each lookup returns null for a null pointer.
 * Otherwise it reuses the wrapper held by the GCHandle stored as the object's HandlePtr peer, or
 * builds a new wrapper through the matching Create method when no peer is stored.
 */
using System;
using System.Runtime.InteropServices;
using NorraRia;

namespace SolviZa
{
    public partial class IVCCLIFactory
    {
        public static unsafe DisplayObject GetCLIDisplayObject(NorraRia.DisplayObject* pObject)
        {       DisplayObject displayObj = null;
                if (pObject == null)
                  return displayObj;

                // With no peer handle there is no wrapper to reuse, so one is created. With a
                // peer, the handle's Target is cast back, so a native object with a stored handle
                // keeps yielding the same wrapper.
                if (NorraRia.Object.getPeer((NorraRia.Object*)pObject, NorraRia.Object.PeerReference.HandlePtr) == null)            {
                        displayObj = CreateCLIDisplayObject(pObject);
                }
                else
                {
                        GCHandle handle = GCHandle.FromIntPtr((IntPtr)NorraRia.Object.getPeer((NorraRia.Object*)pObject, NorraRia.Object.PeerReference.HandlePtr));
                        displayObj = (DisplayObject)handle.Target;
                }

                return displayObj;
        }

        public static unsafe BaseObject GetCLIObject(NorraRia.Object* pObject)
        {       BaseObject cliObj = null;
                if (pObject == null)
                  return cliObj;
                if(NorraRia.Object.getPeer(pObject, NorraRia.Object.PeerReference.HandlePtr) == null)            {
                    cliObj = CreateCLIObject(pObject);
                }
                else
                {
                    GCHandle handle = GCHandle.FromIntPtr((IntPtr)NorraRia.Object.getPeer(pObject, NorraRia.Object.PeerReference.HandlePtr));
                    cliObj = (BaseObject)handle.Target;
                }

                return cliObj;
        }
    }
}
