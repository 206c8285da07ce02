// <summary>
// Implements a composite simulated multi head camera from two physical camera instances
// </summary>
using System.ComponentModel;
using System.Linq;

using AppEngine.Contract;

using CaptureEngine.Contract;

using EngineUtils;

namespace AppEngine
{
    /// <summary>
    /// Simulates a single logical physical multi head camera composed of two physical cameras
    /// </summary>
    internal sealed partial class MultiHeadCamera : IMultiHeadCamera, INotifyPropertyChanged
    {
        /// <summary>
        /// Wraps one native property per head: the master supplies the value the logical camera
        /// exposes, and each added slave head is kept alongside it.
        /// </summary>
        private interface ICompoundCameraProperty<in TNative> : ICameraProperty, INotifyPropertyChanged
        {
            void SetMaster(TNative master);

            void AddSlave(TNative slave);
        }

        /// <summary>
        /// Visitor over the two property shapes, so one operation can be applied to every compound
        /// property without knowing its value type.
        /// </summary>
        private interface ICompoundPropertyAction
        {
            void Do<T>(ICompoundCameraProperty<ICameraProperty<T>> p, ICameraProperty<T> data);

            /// <summary>
            /// Selectable properties get their own overload because they carry a list of allowed
            /// values besides the current value.
            /// </summary>
            void Do<T>(ICompoundCameraProperty<ISelectableCameraProperty<T>> p, ISelectableCameraProperty<T> data);
        }
    }
}
