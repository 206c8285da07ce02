/*
 * Exposes a managed camera's native object as a typed NorraRia.Camera pointer.
 */
using NorraRia;

using System.Security;
using System.Security.Permissions;

namespace SolviZa
{
  public abstract class Camera : BaseObject
  {
    public unsafe NorraRia.Camera* getNativeObject() { return (NorraRia.Camera*)base.getNativeObject(); }
  }
}
