/*
 * Wraps a native container and keeps `references`, a managed list of child wrappers, alongside the
 * native children. Subclasses add children through addDisplayObject. Reordering calls change only
 * the native order and set m_bIsDirty. getFront, getBack and enumerator compare the managed count
 * with the native count and call refreshList to rebuild the list in native order. remove, clear
 * and cleanUp detach children by clearing their parent and viewport.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Collections;
using System.Collections.Generic;

namespace SolviZa
{
  /// <remarks>
  /// represents the Base.Container object
  /// </remarks>
  /// <comments>
  /// This class is abstract and cannot be instantiated 
  /// </comments>
  public abstract class Container : DisplayObject
  {    
    /// <summary>
    /// Null arguments do nothing. The count does not change here, so the dirty flag is what makes
    /// the next enumerator rebuild the list.
    /// </summary>
    unsafe public void moveAhead(DisplayObject destination, DisplayObject source)
    {
      if(destination != null && source != null)
      {
        Module1.dsp(getNativeObject(), destination.getNativeObject(), source.getNativeObject());
        m_bIsDirty = true;
      }
    }
    unsafe public void moveBehind(DisplayObject destination, DisplayObject source)
    {
      if(destination != null && source != null)
      {
        Module1.dsq(getNativeObject(), destination.getNativeObject(), source.getNativeObject());
        m_bIsDirty = true;
      }
    }
    unsafe public void bringToFront(DisplayObject displayObject)
    {
      if (displayObject != null)
      {
        Module1.dsr(getNativeObject(), displayObject.getNativeObject());
        m_bIsDirty = true;
      }
    }
    unsafe public void sendToBack(DisplayObject displayObject)
    {
      if (displayObject != null)
      {
        Module1.dss(getNativeObject(), displayObject.getNativeObject());
        m_bIsDirty = true;
      }
    }
    unsafe public void raise(DisplayObject displayObject)
    {
      if (displayObject != null)
      {
        Module1.dst(getNativeObject(), displayObject.getNativeObject());
        m_bIsDirty = true;
      }
    }
    unsafe public void lower(DisplayObject displayObject)
    {
      if (displayObject != null)
      {
        Module1.dsu(getNativeObject(), displayObject.getNativeObject());
        m_bIsDirty = true;
      }
    }
    /// <summary>
    /// The child leaves the managed list directly, and its parent and viewport are cleared, so the
    /// dirty flag stays as it was.
    /// </summary>
    unsafe public void remove(DisplayObject displayObject)
    {
      if (displayObject != null)
      {
        Module1.dsv(getNativeObject(), displayObject.getNativeObject());
        references.Remove(displayObject);
        displayObject._parent = null;
        displayObject._viewport = null;
        GC.KeepAlive(this);
      }
    }
    /// <summary>
    /// The child is found by matching its native pointer against the native front (dsw), so the
    /// order of the list does not matter and only the count is checked. The result is null when no
    /// wrapper matches, for example when the container is empty or the front native child has no
    /// managed peer.
    /// </summary>
    unsafe public DisplayObject getFront()
    {
      int count=Module1.dtb(getNativeObject());
      GC.KeepAlive(this);
      if (references.Count != count)
        refreshList();

      foreach (DisplayObject obj in references)
      {
        if(obj != null)
        {
          NorraRia.Container* nativeObj = getNativeObject();
          if (obj.getNativeObject() == Module1.dsw(nativeObj))
          {
            GC.KeepAlive(this);
            return obj;
          }
        }
      }
      return null;
    }
    unsafe public DisplayObject getBack()
    {
      int count = Module1.dtb(getNativeObject());
      GC.KeepAlive(this);
      if (references.Count != count)
        refreshList();

      foreach (DisplayObject obj in references)
      {
        if (obj != null)
        {
          NorraRia.Container* nativeObj = getNativeObject();
          if (obj.getNativeObject() == Module1.dsy(nativeObj))
          {
            GC.KeepAlive(this);
            return obj;
          }
        }
      }
      return null;
    }
    /// <summary>
    /// The native container is cleared first, then every managed child is detached. refreshList
    /// then rebuilds the list from whatever children the native side still reports.
    /// </summary>
    unsafe public void clear()
    {
      Module1.dta(getNativeObject());

      foreach(DisplayObject r in references)
      {
        if(r != null)
        {
          r._parent = null;
          r._viewport = null;
        }
      }
      references.Clear();
      m_bIsDirty = false;
      refreshList();
    }
    /// <summary>
    /// This reports the native count, which can differ from the managed list before a refresh.
    /// </summary>
    unsafe public int getNumberOfObjects()
    {
      int num = Module1.dtb(getNativeObject());
      GC.KeepAlive(this);
      return num;
    }

    /// <summary>
    /// if the container is empty
    /// </summary>
    /// <returns>
    /// True of false
    /// </returns>
    unsafe public bool isEmpty()
    {
      bool val = Module1.dtc(getNativeObject());
      GC.KeepAlive(this);
      return val;
    }

    public override bool isContainer()
    {
      return true;
    }

    /// <remarks>
    /// This methods allows for some basic container operations to be handled automatically 
    /// as DisplayObjects are added, children are cleaned up, etc.
    /// </remarks>
    [Obsolete("AutoControls no longer used")]
    unsafe public uint AutoControls
    {
      get
      {
        // A null native pointer makes the getter return 0 and the setter do nothing.
        NorraRia.Container* peer = getNativeObject();
        if (peer != null)
        {
          uint retVal=Module1.dte(peer);
          GC.KeepAlive(this);
          return retVal;
        }
        GC.KeepAlive(this);
        return 0;
      }
      set
      {
        NorraRia.Container* peer = getNativeObject();
        if (peer != null)
          Module1.dtd(peer, value);
        GC.KeepAlive(this);
      }
    }
    /// <summary>
    /// A reorder keeps the count the same: after bringToFront on three children the count is still
    /// 3, so only the dirty flag forces the rebuild. The enumerator walks the live list, so any
    /// later add, remove or refresh invalidates it.
    /// </summary>
    unsafe public System.Collections.Generic.IEnumerator<SolviZa.DisplayObject> enumerator()
    {
      if (!m_bIsDirty)
      {
        int count = Module1.dtb(getNativeObject());
        GC.KeepAlive(this);
        if (references.Count != count)
          refreshList();
      }
      else
        refreshList();
      System.Collections.Generic.IEnumerator<SolviZa.DisplayObject> result = (System.Collections.Generic.IEnumerator<SolviZa.DisplayObject>)references.GetEnumerator();
      GC.KeepAlive(this);
      return result;
    }
    unsafe public new NorraRia.Container* getNativeObject()
    {
      return (NorraRia.Container*)base.getNativeObject();
    }
    /// <summary>
    /// Null is ignored. The child takes the container's viewport as it is at the time of the add.
    /// </summary>
    virtual protected void addDisplayObject(DisplayObject displayObject)
    {
      if (displayObject != null)
      {
        references.Add(displayObject);
        m_bIsDirty = true;
        displayObject._parent = this;
        displayObject._viewport = this._viewport;
      }
    }

    /// <summary>
    /// Children are detached through clear before the base cleanup runs.
    /// </summary>
    protected override void cleanUp()
    {
      clear();
      base.cleanUp();
    }
    public enum AutoControlType
    {
      AutoControl_None = 0x0,
      CleanAllChildren = 0x1
    }
    /// <summary>
    /// Rebuilds the managed list in native order from the peers of the native children; a child
    /// without a peer is skipped.
    /// </summary>
    unsafe protected void refreshList()
    {
      references.Clear();
      foreach (nint child in NorraRia.Native.List(getNativeObject()))
      {
        DisplayObject peer = IVCCLIFactory.GetCLIDisplayObject((NorraRia.DisplayObject*)child);
        if (peer != null)
          references.Add(peer);
      }
      m_bIsDirty = false;
      GC.KeepAlive(this);
    }
    virtual internal bool isPresentation()
    {
      return false;
    }
    /// <summary>
    /// The managed mirror of the native children. Its order can lag behind the native order until
    /// refreshList runs.
    /// </summary>
    private protected List<DisplayObject> references = new List<DisplayObject>();

    /// <summary>
    /// Set by addDisplayObject and by each reorder call, and cleared by refreshList and clear.
    /// </summary>
    private protected bool m_bIsDirty;

  }
}
