using P1Infrastructure.DataObjects;
using iXFlight.UiSettings.DataObjectSettings;

namespace iXFlight.UiSettings
{
    //
    // SettingsMainNumericViewModel: Class
    //
    // dTag: KBC-GUI-FR-SETTINGS-002
    //
    // This class is used for a numeric setting in the simple setup tab
    //
    internal class SettingsMainNumericViewModel<T> : SettingsNumericViewModel<T>
    {
        /// <summary>
        /// All behaviour comes from SettingsNumericViewModel; this type only pairs it with
        /// SettingsMainNumericView.
        /// </summary>
        public SettingsMainNumericViewModel(INumericDataObject<T> dataObject) : base(dataObject)
        {
        }
    }
}
