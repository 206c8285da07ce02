/*
 * Holds the About page's name and information pairs in a bindable collection that callers fill
 * through AddItem; each item is fixed once constructed.
 */
using Caliburn.Micro;

namespace iXFlight.UiSettings.About
{
    internal class SettingsAboutItem:PropertyChangedBase
    {       
        public SettingsAboutItem(string name, string information)
        {
           Name = name;
           Information = information;
        }

        public string Name { get; private set; }
        public string Information { get; private set; }
    }

    internal class SettingsAboutViewModel : SettingsItemBase<SettingsAboutView>
    {
        public SettingsAboutViewModel()
        {
            AboutItems = new BindableCollection<SettingsAboutItem>();
            Title = "About";
        }


        /// <summary>
        /// Items appear in the order they are added, and duplicate names are not checked.
        /// </summary>
        public void AddItem(string name, string info)
        {
            AboutItems.Add(new SettingsAboutItem(name,info));
        }

        public IObservableCollection<SettingsAboutItem> AboutItems { get; private set; }

    }
}
