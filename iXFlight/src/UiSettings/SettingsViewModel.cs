/*
 * Drives a settings page built from sections that contain groups of setting items, plus a
 * navigator tree that mirrors them. BuildNavigationList links each content section and group to
 * its navigator entry through paired Id and RefId values. Filter flags, access-level changes and
 * search text are pushed down to every item and then rolled up as IsFiltered on groups and
 * sections, after which the navigator groups copy visibility from the content groups. Scroll and
 * size events walk the sections, adding up their heights to mark which navigator entries are in
 * view, and selection uses the same walk to compute a scroll offset. All sections must be added
 * before BuildNavigationList runs, because that method only mirrors what Sections holds at the
 * time.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.UiSettings.Navigation;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Window;
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace iXFlight.UiSettings
{
    internal class SettingsViewModel : SettingsViewBase
    {
        public string Title { get; private set; } = "Title";
        
        /// <summary>
        /// Width reported while the navigator is shown. NavigatorWidth returns 0 instead while
        /// either hide flag is set, and this stored value is kept for when the navigator is shown
        /// again.
        /// </summary>
        private double _navigatorWidth = 250;
        /// <summary>
        /// Lower and upper breakpoints for automatic hiding. The IsNavigatorVisible getter
        /// overwrites both from application resources on every read whenever those resources exist.
        /// </summary>
        private double _minWidth = 900;
        private double _maxWidth = 1300;
        private string _info = "Information";
        /// <summary>
        /// Last text the user searched for. HideNavigator reapplies it when the navigator is shown
        /// again, after hiding had cleared the filter.
        /// </summary>
        private string _searchText = "";
        private bool _hideSliderSettings = true;

        public BindableCollection<SettingsNavigationSectionViewModel> NavigationItems { get; set;} = new BindableCollection<SettingsNavigationSectionViewModel>();

        public BindableCollection<SettingsSectionViewModel> Sections { get; set; } = new BindableCollection<SettingsSectionViewModel>();

        private bool _isNavigatorVisible = true;
        /// <summary>
        /// Builds the three toolbar checkboxes, adding them to ButtonItems in this order. Each is
        /// backed by a BoolDataObject wrapping a value from the event group, and each change
        /// handler forwards the new value to the matching property here.
        /// </summary>
        public SettingsViewModel(IWindowManager windowManager,IPreviewKeyboardHandler keyboardHandler, string name, UiConfigurationEventGroup uiConfigurationEventGroup)
        {
            Title = name;
            SettingsMainCheckboxViewModel show_advanced_settings = new SettingsMainCheckboxViewModel(new BoolDataObject("Show Advanced", uiConfigurationEventGroup.ShowAdvancedSettings), false);
            show_advanced_settings.CheckboxChanged += OnShowAdvancedSettings;
            ButtonItems.Add(show_advanced_settings);
            SettingsMainCheckboxViewModel hide_navigation = new SettingsMainCheckboxViewModel(new BoolDataObject("Always Hide Navigation", uiConfigurationEventGroup.HideSettingsNavigator), false);
            hide_navigation.CheckboxChanged += OnHideNavigation;
            ButtonItems.Add(hide_navigation);
            SettingsMainCheckboxViewModel hide_sliders = new SettingsMainCheckboxViewModel(new BoolDataObject("Always Hide Sliders", uiConfigurationEventGroup.HideSliderSettings), false);
            hide_sliders.CheckboxChanged += OnHideSliderSettings;
            ButtonItems.Add(hide_sliders);
        }

        protected override void OnViewReady(object view)
        {
            base.OnViewReady(view);
        }
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
        }
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
        }

        /// <summary>
        /// Only appends the section. NavigationItems stays unchanged until BuildNavigationList
        /// runs.
        /// </summary>
        public void AddSection(SettingsSectionViewModel section)
        {
            Sections.Add(section);
        }

        /// <summary>
        /// Each call appends a new navigator section and group for every content section and group,
        /// without clearing NavigationItems first. It also subscribes every setting item's
        /// AccessLevelChanged so that visibility is recomputed whenever an item's access level
        /// changes.
        /// </summary>
        public void BuildNavigationList()
        {
            foreach(SettingsSectionViewModel section in Sections)
            {
                SettingsNavigationSectionViewModel navigation_section = new SettingsNavigationSectionViewModel(section.Title)
                {
                    AccessLevelSetting = section.AccessLevelSetting,
                    RefId = section.Id
                };
                // Links the two trees in both directions: the navigator entry's RefId holds the
                // section Id, and the section's RefId holds the navigator entry Id. OnSelected and
                // UpdateNavigationGroupsVisibility search by these ids.
                section.RefId = navigation_section.Id;

                navigation_section.ShiftExpand += OnShiftExpand;
                NavigationItems.Add(navigation_section);

                foreach (SettingsGroupViewModel group in section.GroupList)
                {
                    SettingsNavigationGroupViewModel navigation_group = new SettingsNavigationGroupViewModel(group.Title)
                    {
                        AccessLevelSetting = group.AccessLevelSetting,
                        RefId = group.Id
                    };
                    group.RefId = navigation_group.Id;

                    navigation_section.GroupList.Add(navigation_group);

                    foreach(Settings2Item item in group.SettingList)
                    {
                        item.AccessLevelChanged += UpdateAccessLevelOnSections;
                    }
                }
            }            
        }
        /// <summary>
        /// Ignores the level in the event argument and recomputes filtering bottom-up from each
        /// item's current IsVisible. It then copies the result into the navigator.
        /// </summary>
        private void UpdateAccessLevelOnSections(object? sender, UiConfigurationEventGroup.SettingAccessLevels e)
        {
            foreach(SettingsSectionViewModel section in Sections) 
            {
                foreach (SettingsGroupViewModel group in section.GroupList)
                {
                    // Any returns false on an empty list, so a group with no settings counts as
                    // filtered, and so does a section with no groups.
                    group.IsFiltered = !group.SettingList.Any((i) => i.IsVisible);
                }
                section.IsFiltered = !section.GroupList.Any((i) => i.IsVisible);
            }
            UpdateNavigationGroupsVisibility();
        }

        /// <summary>
        /// Scrolls to the top. If the offset is already 0, the VerticalOffset setter stores 0.01
        /// instead.
        /// </summary>
        public void OnTest()
        {
            VerticalOffset = 0;
        }

        /// <summary>
        /// HideNavigator also reads true when only the width hides the navigator, so a toggle in
        /// that state writes false to the flag rather than true.
        /// </summary>
        public void OnToggleNavigation()
        {
            HideNavigator = !HideNavigator;
        }

        /// <summary>
        /// Computes the scroll offset of the section or group whose Id equals the selected item's
        /// RefId by adding up heights in display order. For example, with a section title height of
        /// 50 and first-section groups of 200 and 200, the second group of that section lands at 0
        /// + 50 + 200 = 250.
        /// </summary>
        public void OnSelected(object source)
        {
            Logger.LogInformation("NewSelection: " + source);
            Settings2Item? item = source as Settings2Item;
            if (item != null)
            {
                uint id = item.RefId;
                // A RefId of 0 is treated as having no target.
                if (id == 0)
                {
                    return;
                }
                double section_offset = 0;
                double group_offset = 0;
                foreach (SettingsSectionViewModel section in Sections)
                {
                    // The loop does not stop on a match, so the height sums keep running and the
                    // title height can still be learned from this pass. If several entries match,
                    // the last one sets the offset.
                    if (section.Id == id)
                    {
                        VerticalOffset = section_offset;
                    }
                    group_offset = _sectionTitleHeight;
                    foreach (SettingsGroupViewModel group in section.GroupList)
                    {
                        if (group.Id == id)
                        {
                            VerticalOffset = section_offset + group_offset;
                        }
                        group_offset += group.Height;
                    }
                    // The title height is learned once, on the first section whose height exceeds
                    // its groups. It is taken as half the leftover space, so a section of 500 with
                    // groups of 200 and 200 gives (500 - 400) / 2 = 50.
                    if (_sectionTitleHeight == 0)
                    {
                        _sectionTitleHeight = (section.Height - group_offset) / 2;
                    }
                    section_offset += section.Height;
                }
            }
        }
        public void OnScrollChanged(object sender)
        {
            OnScrollViewChanged(sender);
        }

        /// <summary>
        /// Stays 0 until OnSelected learns it. Until then, the scroll walk places groups directly
        /// at their section's top.
        /// </summary>
        private double _sectionTitleHeight;
        /// <summary>
        /// Latest ActualWidth of the scroll viewer. It is 0 until the first scroll or size event,
        /// and IsNavigatorVisible treats 0 as a reason to show the navigator.
        /// </summary>
        private double _settingsAreaWidth;
        private UiBusyNoCursorViewModel? _busyCursor;

        /// <summary>
        /// Raises IsNavigatorVisible so that the view re-reads it and re-evaluates the breakpoints.
        /// It then records the new width and refreshes the in-view marks.
        /// </summary>
        public void OnSizeChanged(object sender)
        {
            NotifyOfPropertyChange(() => IsNavigatorVisible);
            OnScrollViewChanged(sender);            
        }

        /// <summary>
        /// Marks each navigator section and group as in view when its vertical span overlaps the
        /// viewport. For example, with offset 600 and height 400, a section spanning 0 to 500 is
        /// out of view because 500 &lt; 600, while one spanning 500 to 800 is in view. A sender
        /// that is not a ScrollViewer is ignored.
        /// </summary>
        private void OnScrollViewChanged(object sender)
        {
            ScrollViewer? scrollviewer = sender as ScrollViewer;
            if (scrollviewer == null)
            {
                return;
            }
            _settingsAreaWidth = scrollviewer.ActualWidth;
            double viewport_height = scrollviewer.ActualHeight;
            double offset = scrollviewer.VerticalOffset;
            double section_offset = 0;
            double group_offset = 0;
            foreach (SettingsSectionViewModel section in Sections)
            {
                bool state = true;
                if (section_offset + section.Height < offset)
                {
                    state = false;
                }
                if (section_offset > offset + viewport_height)
                {
                    state = false;
                }
                SettingsNavigationSectionViewModel? navigator_section = null;
                // Navigator sections are matched by Title, not by RefId, so when two sections
                // share a title the last match wins.
                foreach (SettingsNavigationSectionViewModel nav_secton in NavigationItems)
                {
                    if(nav_secton.Title == section.Title)
                    {
                        navigator_section = nav_secton;
                    }
                }
                if (navigator_section != null)
                {
                    navigator_section.IsSectionVisible = state;
                    group_offset = section_offset + _sectionTitleHeight;
                    foreach (SettingsGroupViewModel group in section.GroupList)
                    {
                        state = true;
                        if (group_offset + group.Height < offset)
                        {
                            state = false;
                        }
                        if (group_offset > offset + viewport_height)
                        {
                            state = false;
                        }
                        foreach (SettingsNavigationGroupViewModel nav_group in navigator_section.GroupList)
                        {
                            if (nav_group.Title == group.Title)
                            {
                                nav_group.IsGroupVisible = state;
                                // The state of the section's first group overwrites the
                                // section-level state. A section therefore counts as in view
                                // exactly when its first group does, which can differ from the
                                // section-level test when the title height is nonzero.
                                if(nav_group == navigator_section.GroupList[0])
                                {
                                    navigator_section.IsSectionVisible = state;
                                }
                            }   
                        }
                        group_offset += group.Height;
                    }
                }
                section_offset += section.Height;
            }
        }

        /// <summary>
        /// Replaces any busy indicator that is still open, then shows a new one. Dispatcher.Invoke
        /// runs synchronously at ApplicationIdle priority, so the indicator stays up while queued
        /// higher-priority dispatcher work runs, and it is closed before the base activation
        /// proceeds.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            if(_busyCursor != null)
            {
                _busyCursor.Close();
                _busyCursor = null;
            }
            _busyCursor = new UiBusyNoCursorViewModel();
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(
             () =>
             {
                 if (_busyCursor != null)
                 {
                     _busyCursor.Close();
                     _busyCursor = null;
                 }
             }));
            return base.OnActivateAsync(cancellationToken);
        }

        private void OnShowAdvancedSettings(object? sender, bool value)
        {
            Logger.LogInformation("Show advanced settings=" + value);
            ShowAdvancedSettings = value;
        }

        private void OnHideNavigation(object? sender, bool value)
        {
            Logger.LogInformation("Hide navigation=" + value);
            HideNavigator = value;            
        }

        private void OnHideSliderSettings(object? sender, bool value)
        {
            Logger.LogInformation("Hide sliders=" + value);
            HideSliderSettings = value;
        }

        /// <summary>
        /// Passes the value from one navigator section's shift-expand to every other navigator
        /// section. The sender itself is skipped.
        /// </summary>
        private void OnShiftExpand(object? sender, bool value)
        {
            foreach(SettingsNavigationSectionViewModel section in NavigationItems)
            {
                if(section != sender)
                {
                    section.DoExpand(value);
                }
            }
        }

        public string Info
        {
            get
            {
                return _info;
            }
            private set
            {
                _info = value; NotifyOfPropertyChange(() => Info);
            }
        }

        /// <summary>
        /// The checks run in priority order: the user hide flag hides, an unknown width shows, an
        /// active search shows, and only then is the width compared with the breakpoints. Between
        /// the two breakpoints the previous width decision stands. With 900 and 1300, widths of 850
        /// then 1000 stay hidden, and widths of 1300 then 1000 stay shown.
        /// </summary>
        public virtual bool IsNavigatorVisible
        {
            get
            {
                // The cast requires each resource to be stored as a double. Any other boxed type
                // throws when it is unboxed here.
                if (Application.Current.Resources.Contains("SettingsNavigatorMinBreakPointWidth"))
                {
                    _minWidth = (double)Application.Current.Resources["SettingsNavigatorMinBreakPointWidth"];
                }
                if (Application.Current.Resources.Contains("SettingsNavigatorMaxBreakPointWidth"))
                {
                    _maxWidth = (double)Application.Current.Resources["SettingsNavigatorMaxBreakPointWidth"];
                }
                
                if (_hideNavigator)
                {
                    return false;
                }
                if(_settingsAreaWidth == 0)
                {
                    return true;
                }
                if(_isSearching == true)
                {
                    return true;
                }
                // The getter raises its own change notifications only when _hideNav actually
                // flips. This lets a binding re-read the value without looping forever.
                if(_settingsAreaWidth <= _minWidth)
                {
                    if(_hideNav == false)
                    { 
                        _hideNav = true;
                        NotifyOfPropertyChange(() => IsNavigatorVisible);
                        NotifyOfPropertyChange(() => NavigatorWidth);
                    }                    
                    return false;
                }
                if(_settingsAreaWidth >= _maxWidth)
                {
                    if (_hideNav == true)
                    {
                        _hideNav = false;
                        NotifyOfPropertyChange(() => IsNavigatorVisible);
                        NotifyOfPropertyChange(() => NavigatorWidth);
                    }
                    return true;
                }
                return !_hideNav;
            }
            set {
                Set(ref _isNavigatorVisible, value);
            }
        }

        /// <summary>
        /// The getter returns whether the navigator is hidden, by the stored flag or by the width,
        /// so a toggle hides a shown navigator and shows one that the flag hid; the setter stores
        /// the hide flag.
        /// </summary>
        public bool HideNavigator
        {
            get {
                if(_hideNavigator == true)
                {
                    return true;
                }
                return !IsNavigatorVisible;
            }
            set {
                Set(ref _hideNavigator, value);
                NotifyOfPropertyChange(() => IsNavigatorVisible);
                NotifyOfPropertyChange(() => NavigatorWidth);
                // Hiding the navigator clears the search effect by unfiltering all items, but it
                // keeps _searchText. Showing the navigator again reapplies that text.
                if (_hideNavigator)
                {
                    SearchFor("");
                } else
                {
                    SearchFor(_searchText);
                }
            }
        }

        /// <summary>
        /// Returns 0 while either the user flag or the width-based flag hides the navigator. The
        /// stored width survives until the navigator is shown again.
        /// </summary>
        public double NavigatorWidth
        {
            get
            {
                if ((_hideNavigator == true) || (_hideNav == true))
                {
                    return 0;
                }
                return _navigatorWidth;
            }
            set {
                Set(ref _navigatorWidth, value);
            }
        }

        private double _verticalOffset = 0;
        public double VerticalOffset { get {
                return _verticalOffset; 
            }
            set {
                // Assigning the current value stores that value plus 0.01, so each assignment
                // yields a new number. For example, assigning 250 twice gives 250 and then 250.01.
                if(_verticalOffset == value)
                {
                    _verticalOffset = value + 0.01;
                } else
                {
                    _verticalOffset = value;
                }
                NotifyOfPropertyChange("VerticalOffset");
            }
        }

        /// <summary>
        /// For each navigator group, finds the content group whose Id equals the group's RefId and
        /// copies its IsVisible. Both inner loops stop at the first match, and a navigator group
        /// with no match keeps its previous visibility. A navigator section is filtered when none
        /// of its groups are visible.
        /// </summary>
        private void UpdateNavigationGroupsVisibility()
        {
            foreach (SettingsNavigationSectionViewModel section in NavigationItems)
            {
                foreach (SettingsNavigationGroupViewModel group in section.GroupList)
                {
                    foreach (SettingsSectionViewModel section2 in Sections)
                    {
                        bool found_group = false;
                        foreach (SettingsGroupViewModel group2 in section2.GroupList)
                        {
                            if (group.RefId == group2.Id)
                            {
                                group.IsVisible = group2.IsVisible;
                                found_group = true;
                                break;
                            }
                        }
                        if (found_group)
                        {
                            break;
                        }
                    }
                }
                section.IsFiltered = !section.GroupList.Any((i) => i.IsVisible);
            }
        }

        private bool _showAdvancedSettings = false;
        /// <summary>
        /// Pushes the flag to the items before recomputing the group filter, so that IsVisible
        /// already reflects the new flag when Any reads it. The group, section and navigator flags
        /// follow, and the navigator visibility sync runs last. The other three Show* setters below
        /// follow this same order.
        /// </summary>
        public bool ShowAdvancedSettings { 
            get {
                return _showAdvancedSettings;
            }
            set {
                Set(ref _showAdvancedSettings, value);
                foreach (SettingsSectionViewModel section in Sections)
                {
                    foreach(SettingsGroupViewModel group in section.GroupList) 
                    {
                        foreach(Settings2Item item in group.SettingList)
                        {
                            item.ShowAdvancedSettings = _showAdvancedSettings;
                        }
                        group.IsFiltered = !group.SettingList.Any((i) => i.IsVisible);
                        group.ShowAdvancedSettings = _showAdvancedSettings;
                    }
                    section.IsFiltered = !section.GroupList.Any((i) => i.IsVisible);
                    section.ShowAdvancedSettings = _showAdvancedSettings;
                }
                foreach(SettingsNavigationSectionViewModel section in NavigationItems)
                {
                    foreach (SettingsNavigationGroupViewModel group in section.GroupList)
                    {
                        group.ShowAdvancedSettings = _showAdvancedSettings;
                    }
                    section.ShowAdvancedSettings = _showAdvancedSettings;
                }
                UpdateNavigationGroupsVisibility();
            }
        }

        private bool _showTestModeSettings = false;
        public bool ShowTestModeSettings
        {
            get
            {
                return _showTestModeSettings;
            }
            set
            {
                Set(ref _showTestModeSettings, value);
                foreach (SettingsSectionViewModel section in Sections)
                {
                    foreach (SettingsGroupViewModel group in section.GroupList)
                    {
                        foreach (Settings2Item item in group.SettingList)
                        {
                            item.ShowTestModeSettings = _showTestModeSettings;
                        }
                        group.IsFiltered = !group.SettingList.Any((i) => i.IsVisible);
                        group.ShowTestModeSettings = _showTestModeSettings;
                    }
                    section.IsFiltered = !section.GroupList.Any((i) => i.IsVisible);
                    section.ShowTestModeSettings = _showTestModeSettings;
                }
                foreach (SettingsNavigationSectionViewModel section in NavigationItems)
                {
                    foreach (SettingsNavigationGroupViewModel group in section.GroupList)
                    {
                        group.ShowTestModeSettings = _showTestModeSettings;
                    }
                    section.ShowTestModeSettings = _showTestModeSettings;
                }
                UpdateNavigationGroupsVisibility();
            }
        }

        private bool _showProtectedSettings = false;
        public bool ShowProtectedSettings
        {
            get
            {
                return _showProtectedSettings;
            }
            set
            {
                Set(ref _showProtectedSettings, value);
                foreach (SettingsSectionViewModel section in Sections)
                {
                    foreach (SettingsGroupViewModel group in section.GroupList)
                    {
                        foreach (Settings2Item item in group.SettingList)
                        {
                            item.ShowProtectedSettings = _showProtectedSettings;
                            // The protected-settings flag also turns the per-item access-level
                            // display on or off.
                            item.ShowAccessLevels = _showProtectedSettings;
                        }
                        group.IsFiltered = !group.SettingList.Any((i) => i.IsVisible);
                        group.ShowProtectedSettings = _showProtectedSettings;
                    }
                    section.IsFiltered = !section.GroupList.Any((i) => i.IsVisible);
                    section.ShowProtectedSettings = _showProtectedSettings;
                }
                foreach (SettingsNavigationSectionViewModel section in NavigationItems)
                {
                    foreach (SettingsNavigationGroupViewModel group in section.GroupList)
                    {
                        group.ShowProtectedSettings = _showProtectedSettings;
                    }
                    section.ShowProtectedSettings = _showProtectedSettings;
                }
                UpdateNavigationGroupsVisibility();
            }
        }

        private bool _showServiceSettings = false;
        public bool ShowServiceSettings
        {
            get
            {
                return _showServiceSettings;
            }
            set
            {
                Set(ref _showServiceSettings, value);
                foreach (SettingsSectionViewModel section in Sections)
                {
                    foreach (SettingsGroupViewModel group in section.GroupList)
                    {
                        foreach (Settings2Item item in group.SettingList)
                        {
                            item.ShowServiceSettings = _showServiceSettings;
                        }
                        group.IsFiltered = !group.SettingList.Any((i) => i.IsVisible);
                        group.ShowServiceSettings = _showServiceSettings;
                    }
                    section.IsFiltered = !section.GroupList.Any((i) => i.IsVisible);
                    section.ShowServiceSettings = _showServiceSettings;
                }
                foreach (SettingsNavigationSectionViewModel section in NavigationItems)
                {
                    foreach (SettingsNavigationGroupViewModel group in section.GroupList)
                    {
                        group.ShowServiceSettings = _showServiceSettings;
                    }
                    section.ShowServiceSettings = _showServiceSettings;
                }
                UpdateNavigationGroupsVisibility();
            }
        }

        /// <summary>
        /// An empty pattern or "*" ends the search: every item is unfiltered, and groups and
        /// sections are recomputed from IsVisible, so the other filters still apply. Any other text
        /// is compiled as a case-insensitive regex. Under IgnorePatternWhitespace, unescaped spaces
        /// are dropped, so "flight mode" becomes "flightmode" and does not match the title "Flight
        /// Mode", while "flight\ mode" does.
        /// </summary>
        private void SearchFor(string searchText)
        {
            Logger.LogInformation("Search for '" + searchText + "'");
            try
            {
                Regex? expression_found = null;
                if (searchText == "*" || searchText == "")
                {
                    _isSearching = false;
                    foreach (SettingsSectionViewModel section in Sections)
                    {
                        foreach (SettingsGroupViewModel group in section.GroupList)
                        {
                            foreach (Settings2Item item in group.SettingList)
                            {
                                item.IsFiltered = false;
                            }
                            group.IsFiltered = !group.SettingList.Any((i) => i.IsVisible);
                        }
                        section.IsFiltered = !section.GroupList.Any((i) => i.IsVisible);
                    }
                    return;
                }
                try
                {
                    expression_found = new Regex(searchText, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
                }
                catch(Exception) 
                {
                    // An invalid pattern falls back to one or more literal dots, so only titles
                    // that contain a dot will match.
                    expression_found = new Regex("[.]+");                    
                    Logger.LogInformation("Invalid regular expression");
                }

                // While a search is active, IsNavigatorVisible shows the navigator regardless of
                // width, unless the user flag hides it.
                _isSearching = true;

                foreach (SettingsSectionViewModel section in Sections)
                {
                    bool section_found = false;
                    section_found |= expression_found.IsMatch(section.Title);
                    // Matches are inherited downward: a section title match keeps all of its
                    // groups and items, and a group title match keeps all of its items. An item
                    // match keeps its group and its section.
                    bool section_title_found = section_found;
                    foreach (SettingsGroupViewModel group in section.GroupList)
                    {
                        bool group_found = section_title_found;
                        group_found |= expression_found.IsMatch(group.Title);
                        bool group_title_found = group_found;
                        foreach (Settings2Item item in group.SettingList)
                        {
                            bool item_found = group_title_found;
                            item_found |= expression_found.IsMatch(item.Title);
                            item.IsFiltered = !item_found;
                            // A matching item keeps its parent group and, through it, the section.
                            if (item_found)
                            {
                                group_found = true;
                            }
                        }
                        // In this branch a group's state comes only from the match, not from
                        // IsVisible, unlike the empty-search branch above.
                        group.IsFiltered = !group_found;
                        if(group_found)
                        {
                            section_found = true;
                        }
                    }
                    section.IsFiltered = !section_found;
                }
            }
            finally
            {

            }
        }
        /// <summary>
        /// Pushes the TextBox text to its binding source immediately. When bound to SearchText,
        /// this runs the search without waiting for the binding's own update trigger.
        /// </summary>
        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            var tb = context.Source as TextBox;
            if (tb != null)
            {
                tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }

        /// <summary>
        /// Unlike the Show* flags, this setter recomputes no IsFiltered values and leaves the
        /// navigator unchanged.
        /// </summary>
        public bool HideSliderSettings
        {
            get
            {
                return _hideSliderSettings;
            }
            set
            {
                Set(ref _hideSliderSettings, value);
                foreach (SettingsSectionViewModel section in Sections)
                {
                    foreach (SettingsGroupViewModel group in section.GroupList)
                    {
                        foreach (Settings2Item item in group.SettingList)
                        {
                            item.HideSliderSettings = _hideSliderSettings;
                        }
                        group.HideSliderSettings = _hideSliderSettings;
                    }
                    section.HideSliderSettings = _hideSliderSettings;
                }
            }
        }
        /// <summary>
        /// True while a pattern other than "" or "*" is applied.
        /// </summary>
        private bool _isSearching = false;
        /// <summary>
        /// Width-based hide state. It changes only when the width crosses a breakpoint, which keeps
        /// the choice stable between the two breakpoints.
        /// </summary>
        private bool _hideNav;
        /// <summary>
        /// User-chosen hide flag. It takes priority over the width and the search state.
        /// </summary>
        private bool _hideNavigator = false;

        /// <summary>
        /// Filters the items first, then copies the resulting group visibility into the navigator.
        /// The search runs even while the navigator is hidden by the user flag.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                Set(ref _searchText, value);
                SearchFor(_searchText);
                UpdateNavigationGroupsVisibility();
            }
        }
    }
}
