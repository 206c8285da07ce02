/*
 * Groups settings under a title and shows the group only when its base visibility rule allows it
 * and at least one of its settings is visible.
 */
using Caliburn.Micro;



namespace iXFlight.UiSettings
{
    internal class SettingsGroupViewModel : SettingsItemBase<SettingsGroupView>
    {
        public BindableCollection<Settings2Item> SettingList { get; private set; } = new BindableCollection<Settings2Item>();

        public SettingsGroupViewModel(string groupName)
        {
            Title = groupName;
        }
        public void AddSetting(Settings2Item setting)
        {
            SettingList.Add(setting);
            // Raises a change for the property itself so bindings to SettingList refresh, on top
            // of the collection's own notification.
            NotifyOfPropertyChange(() => SettingList);
        }

        public override bool ShowAdvancedSettings
        {
            get
            {
                return base.ShowAdvancedSettings;
            }
            set
            {
                base.ShowAdvancedSettings = value;
                NotifyOfPropertyChange("IsVisible");
            }
        }

        /// <summary>
        /// An empty group, or one whose settings are all hidden, reports false. For example, three
        /// hidden items give false, and one visible item among them gives true.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                if( !base.IsVisible) 
                    return base.IsVisible;

                bool isVisible = false;

                foreach (var item in SettingList)
                {
                    isVisible |= item.IsVisible; 
                }
                return isVisible;
            }

            set
            {
                base.IsVisible = value;
            }
        }
    }
}
