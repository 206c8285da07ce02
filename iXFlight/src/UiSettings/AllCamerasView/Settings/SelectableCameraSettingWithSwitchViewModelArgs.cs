using System;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Arguments for SelectableCameraSettingWithSwitchViewModel:
    /// how to find the indices of the on and off values of a property,
    /// and the strings shown for those two values.
    /// </summary>
    internal struct SelectableCameraSettingWithSwitchViewModelArgs
    {
        /// <summary>
        /// Each index lookup takes the property itself, because positions depend on its option
        /// list.
        /// </summary>
        public Func<CaptureEngine.Contract.ISelectableCameraProperty<long>, int> GetOnIndex;
        public Func<CaptureEngine.Contract.ISelectableCameraProperty<long>, int> GetOffIndex;

        /// <summary>
        /// Display texts shown for the on and off states.
        /// </summary>
        public string OnValueString;
        public string OffValueString;
    }
}
