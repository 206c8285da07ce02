using System.ComponentModel;
using CaptureEngine.Contract;

namespace AppEngine
{
    internal sealed partial class MultiHeadCamera
    {
        private sealed partial class SynchronizedCameraProperty<T>
        {
            /// <summary>
            /// Copies a changed Value from one head to the other, as
            /// SynchronizedSelectableCameraProperty.Update does for a selection. A change is not
            /// pushed from a disabled source or into a read-only target.
            /// </summary>
            private static void Update(ICameraProperty<T> source, ICameraProperty<T> target, PropertyChangedEventArgs args)
            {
                if (args.PropertyName != nameof(ICameraProperty<T>.Value))
                {
                    return;
                }
                if (source.IsEnabled && !target.IsReadOnly)
                {
                    target.SetValue(source.Value.Raw);
                }
            }
        }
    }
}
