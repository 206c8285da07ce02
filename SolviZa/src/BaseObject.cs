using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    /// <summary>
    /// The root of the managed wrappers. Each wrapper owns a native object and stores a GCHandle to
    /// itself in it, so the engine's pointers lead back to the managed peer (IVCCLIFactory).
    /// </summary>
    public class BaseObject : IDisposable
    {
        private unsafe NorraRia.Object* _nativeObject;
        private GCHandle _peer;
        private bool _ownsNative;

        /// <summary>A wrapper made from managed code gets a native object of its own.</summary>
        protected unsafe BaseObject()
        {
            setNativeObject(NorraRia.Native.Create<NorraRia.Object>());
            _ownsNative = true;
        }

        ~BaseObject()
        {
            Dispose(false);
        }

        public unsafe NorraRia.Object* getNativeObject()
        {
            return _nativeObject;
        }

        /// <summary>Points the wrapper at a native object and registers the wrapper as its peer.</summary>
        public unsafe void setNativeObject(void* nativeObject)
        {
            releaseNative();
            _nativeObject = (NorraRia.Object*)nativeObject;
            if (nativeObject != null)
            {
                _peer = GCHandle.Alloc(this, GCHandleType.Weak);
                NorraRia.Object.setPeer(_nativeObject, (void*)GCHandle.ToIntPtr(_peer), NorraRia.Object.PeerReference.HandlePtr);
            }
        }

        /// <summary>The native object, as the wrappers of the extensions read it.</summary>
        protected unsafe NorraRia.Object* mNativeObject
        {
            get { return _nativeObject; }
        }

        /// <summary>Gives the wrapper a native object of its own if it has none.</summary>
        protected unsafe void createNativeObject()
        {
            if (_nativeObject == null)
            {
                setNativeObject(NorraRia.Native.Create<NorraRia.Object>());
                _ownsNative = true;
            }
        }

        private unsafe void releaseNative()
        {
            if (_nativeObject != null && NorraRia.Native.Exists(_nativeObject))
                NorraRia.Object.setPeer(_nativeObject, null, NorraRia.Object.PeerReference.HandlePtr);
            if (_peer.IsAllocated)
                _peer.Free();
            if (_ownsNative)
                NorraRia.Native.Destroy(_nativeObject);
            _ownsNative = false;
            _nativeObject = null;
        }

        protected virtual void cleanUp()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                cleanUp();
            releaseNative();
        }
    }

    /// <summary>An object that can be shown: it has a parent, a viewport and a visibility.</summary>
    public class DisplayObject : BaseObject
    {
        internal Container _parent;
        internal Viewport _viewport;

        public Container Parent { get { return _parent; } }

        public unsafe bool Visibility
        {
            get { return NorraRia.Native.Get(getNativeObject(), "DisplayObject.Visibility", true); }
            set { NorraRia.Native.Set(getNativeObject(), "DisplayObject.Visibility", value); }
        }

        public unsafe new NorraRia.DisplayObject* getNativeObject()
        {
            return (NorraRia.DisplayObject*)base.getNativeObject();
        }

        // The engine's child lists: a group or presentation keeps its children in native order.
        protected static unsafe void addSGroup(void* container, void* child) { NorraRia.Native.List(container).Add((nint)child); }
        protected static unsafe void addSPrimitive(void* container, void* child) { NorraRia.Native.List(container).Add((nint)child); }
        protected static unsafe void addTGroup(void* container, void* child) { NorraRia.Native.List(container).Add((nint)child); }
        protected static unsafe void addTPrimitive(void* container, void* child) { NorraRia.Native.List(container).Add((nint)child); }
        protected static unsafe void addUGroup(void* container, void* child) { NorraRia.Native.List(container).Add((nint)child); }
        protected static unsafe void addUprimitive(void* container, void* child) { NorraRia.Native.List(container).Add((nint)child); }
        protected static unsafe void addWGroup(void* container, void* child) { NorraRia.Native.List(container).Add((nint)child); }
        protected static unsafe void addWPrimitive(void* container, void* child) { NorraRia.Native.List(container).Add((nint)child); }
        protected static unsafe bool getPickability(void* presentation) { return NorraRia.Native.Get(presentation, "Presentation.Pickability", true); }
        protected static unsafe void setPickability(void* presentation, bool value) { NorraRia.Native.Set(presentation, "Presentation.Pickability", value); }
        protected static unsafe bool getTerrainRelative(void* group) { return NorraRia.Native.Get<bool>(group, "TerrainRelative"); }
        protected static unsafe void setTerrainRelative(void* group, bool value) { NorraRia.Native.Set(group, "TerrainRelative", value); }
        protected static unsafe NorraRia.ScreenObjectBillboardMode getScreenBillboardMode(void* group) { return NorraRia.Native.Get<NorraRia.ScreenObjectBillboardMode>(group, "ScreenBillboardMode"); }
        protected static unsafe void setScreenBillboardMode(void* group, NorraRia.ScreenObjectBillboardMode value) { NorraRia.Native.Set(group, "ScreenBillboardMode", value); }

        public virtual bool isPrimitive()
        {
            return false;
        }

        public virtual bool isContainer()
        {
            return false;
        }
    }
}
