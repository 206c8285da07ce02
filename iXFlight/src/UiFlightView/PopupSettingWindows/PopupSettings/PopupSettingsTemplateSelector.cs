#region Using Directives

using System.Windows;
using System.Windows.Controls;
using P1Infrastructure.Logging;

#endregion

namespace iXFlight.UiFlightView.PopupSettingWindows.PopupSettings
{
    /// <summary>
    ///     Select the Template to display the data.
    /// </summary>
    internal class PopupSettingsTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        ///     Select the template to display the data.
        /// </summary>
        /// <param name="item">Data to display.</param>
        /// <param name="container">UI Container.</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Matching is by the simple runtime type name, not by type, so renaming one of these
            // classes silently sends it to the default branch. A null item throws here.
            switch (item.GetType().Name)
            {
                // Every combo box kind shares one template; add new combo box item names to this
                // group.
                case "PopupSettingsComboBox":
                case "PopupSettingsComboBoxUint":
                case "PopupSettingsComboBoxOrientation":
                case "PopupSettingsComboBoxPercents":
                    return ComboBoxDataTemplate;
                // All numeric sliders, whatever their value type or unit, share one template. The
                // template binds to the generic slider members, so a new slider class must also
                // have its name listed here.
                case "PopupSettingsSliderDouble":
                case "PopupSettingsSliderDistance":
                case "PopupSettingsSliderSpeed":
                case "PopupSettingsSliderInt":
                case "PopupSettingsSliderUInt":
                    return SliderDataTemplate;
                case "PopupSettingsCheckbox":
                    return YesNoDataTemplate;
                case "PopupSettingsButton":
                    return ButtonDataTemplate;
                default:
                    // An unknown type is logged and falls back to the slider template rather than
                    // failing, so it may show with wrong bindings.
                    Logger.LogError("PopupSettingsTemplateSelector: Unexpected item type!!");
                    return SliderDataTemplate;
            }
        }

        /// <summary>
        ///     Gets or sets the combobox Data template.
        /// </summary>
        public DataTemplate ComboBoxDataTemplate { get; set; }

        /// <summary>
        ///     Gets or sets the slider Data template.
        /// </summary>
        public DataTemplate SliderDataTemplate { get; set; }

        /// <summary>
        ///     Gets or sets the yes/no Data template.
        /// </summary>
        public DataTemplate YesNoDataTemplate { get; set; }

        /// <summary>
        ///     Gets or sets the Button Data template.
        /// </summary>
        public DataTemplate ButtonDataTemplate { get; set; }
    }
}
