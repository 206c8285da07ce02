using System;
using System.Runtime.InteropServices;

namespace NorraRia
{
	// now most managed C++ value types will layout sequentially
  [System.Runtime.CompilerServices.NativeCppClass] 
  [StructLayoutAttribute(LayoutKind.Sequential, Size=4)]
  [CLSCompliantAttribute(false)]
  public struct ScreenFloatDistance
  {
    int _value;
    /// <summary>
    /// Releases the native distance through the engine. Do not use the pointer after this call.
    /// </summary>
    unsafe public static void Release(ScreenFloatDistance* distance)
    {
      Module1.ech(distance);
    }
  }
}
