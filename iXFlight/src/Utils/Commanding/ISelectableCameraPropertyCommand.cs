using CaptureEngine.Contract;
using System.Windows.Input;

namespace iXFlight.Utils.Commanding
{
    /// <summary>
    /// Covers common commands for controlling settings of cameras and image formats using their capture engine.
    /// </summary>
    public interface ISelectableCameraPropertyCommand<T> : ICommand
    {
        /// <summary>
        /// Settable, so one command instance can be pointed at a different camera property.
        /// </summary>
        ISelectableCameraProperty<T> Property { get; set; }
    }
}
