/*
 * Keeps named skins, each a list of ResourceDictionary objects built from resource URIs, and swaps
 * them in and out of the application's merged dictionaries. The constructor registers one skin and
 * loads it at once. Later skins are added with AddSkin and selected by assigning CurrentSkinName,
 * which runs SetSkin. Switching removes the current skin's dictionaries before adding the new
 * skin's ones.
 */
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace iXFlight.Infrastructure.SkinManager
{
    class SkinManager 
    {
        /// <summary>
        /// Maps each skin name to its dictionary instances. The same instances that were added are
        /// the ones removed later, so removal matches by reference.
        /// </summary>
        private Dictionary<string, List<ResourceDictionary>> _skins;

        private string _currentSkinName;

        public SkinManager(string skinName, List<string> resourceList)
        {
            _skins = new Dictionary<string, List<ResourceDictionary>>();
            AddSkin(skinName, resourceList);
            SetSkin(skinName);
        }

        private void SetSkin(string skinName)
        {
            // make sure we don't do the skin twice
            if (_currentSkinName == skinName)
                return;

            // An unknown name is ignored without logging, and CurrentSkinName keeps its old value.
            if (!_skins.ContainsKey(skinName))
                return;

            // unload the current skin
            if (_currentSkinName != null)
            {
                foreach (ResourceDictionary skin in _skins[_currentSkinName])
                {
                    Application.Current.Resources.MergedDictionaries.Remove(skin);
                    Logger.LogInformation($"Unload {skin}");
                }
            }

            // load the new skin
            foreach (ResourceDictionary skin in _skins[skinName])
            {
                Application.Current.Resources.MergedDictionaries.Add(skin);
                Logger.LogInformation($"Load {skin}");
            }

            _currentSkinName = skinName;
        }

        public void AddSkin(string skinName, List<string> resourceList)
        {
            try
            {
                var skin = new List<ResourceDictionary>();
                foreach (string resource in resourceList)
                {
                    Uri skinUri = new Uri(resource, UriKind.RelativeOrAbsolute);
                    ResourceDictionary d = new ResourceDictionary() { Source = skinUri };
                    skin.Add(d);
                }
                // Dictionary.Add throws on a duplicate name, and the catch only logs it, so the
                // first skin registered under that name is kept. A failure while building any
                // dictionary also skips this line, so a partly built skin is never stored.
                _skins.Add(skinName, skin);
            }
            catch( Exception)
            {
                Logger.LogInformation("Unable to load resources in skin {0}", skinName);
            }
        }

        public List<string> SkinNames
        {
            // Returns a new list each time, so changing it does not affect the registered skins.
            get { return _skins.Keys.ToList(); }
        }

        public string CurrentSkinName
        {
            get { return _currentSkinName; }
            set { SetSkin(value); }
        }
    }
}
