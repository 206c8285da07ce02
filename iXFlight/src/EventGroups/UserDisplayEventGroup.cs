/*
 * Holds display-level UI events as properties: triggers for user actions, plain data events with
 * defaults, and settings events tagged with an access level and bound to the shared access-level
 * storage. Each event is created once, when the group is constructed, from the string name and
 * default given here.
 */
using System;
using System.Windows;
using iXFlight.UiSettings;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;

namespace iXFlight.EventGroups
{
    internal class UserDisplayEventGroup
    {

        /// <summary>
        /// The string argument, not the property name, is the event's name. Several differ, such as
        /// ActiveZoomMode and PilotWindowFollowsFlightView, so renaming a property leaves the name
        /// unchanged.
        /// </summary>
        public TriggerEvent UserIncrementLineNumber { get; set; } = new TriggerEvent("UserIncrementLineNumber");
        public TriggerEvent UserDencrementLineNumber { get; set; } = new TriggerEvent("UserDencrementLineNumber");


        public DataEvent<ZoomedView> ZoomedViewMode { get; set; } = new DataEvent<ZoomedView>("ActiveZoomMode", ZoomedView.MultiLines);

        /// <summary>
        /// Write-only from outside. The settings initializers read it when an instance is built, so
        /// it must be assigned before construction for those events to receive it.
        /// </summary>
        public static DataEventStorage AccessLevelStorage
        {
            private get;
            set;
        }

        public SettingsDataEvent<bool> AutoZoomEnabled { get; set; } =
            new SettingsDataEvent<bool>("AutoZoomEnabled", true, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);

        public SettingsDataEvent<bool> PilotViewShowFlightControls { get; set; } =
            new SettingsDataEvent<bool>("PilotViewShowFlightControls", true, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);

        public SettingsDataEvent<bool> ProjectViewShowFlightControls { get; set; } =
            new SettingsDataEvent<bool>("ProjectViewShowFlightControls", false, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);

        public DataEvent<bool> OrthoViewShowFlightControls { get; set; } =
            new DataEvent<bool>("OrthoViewShowFlightControls", false);
        public DataEvent<bool> HistoryShowAllImages { get; set; } =
            new DataEvent<bool>("HistoryShowAllImages", false);
        /// <summary>
        /// Uses the Service access level, unlike the Advanced and User settings around it; defaults
        /// to DirectX.
        /// </summary>
        public SettingsDataEvent<RenderType> RenderingMode { get; set; } =
            new SettingsDataEvent<RenderType>("RenderingMode", RenderType.DirectX, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage, string.Empty);

        public SettingsDataEvent<bool> ShowPilotWindowAtStart { get; set; } =
            new SettingsDataEvent<bool>("ShowPilotWindowAtStart", true, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, String.Empty);
        public SettingsDataEvent<bool> ShowPilotWindow { get; set; } =
            new SettingsDataEvent<bool>("ShowPilotWindow", true, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, String.Empty);
        public SettingsDataEvent<bool> PlacePilotWindowOnSecondaryDisplay { get; set; } =
            new SettingsDataEvent<bool>("PlacePilotWindowOnSecondaryDisplay", true, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, String.Empty);
         
        public SettingsDataEvent<bool> PilotWindowFollowFlightView { get; set; } =
            new SettingsDataEvent<bool>("PilotWindowFollowsFlightView", false, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, String.Empty);
        public DataEvent<bool> ShowPilotView { get; set; }
            = new DataEvent<bool>("ShowPilotView", false);
        public TriggerEvent LoadPilotProject { get; set; }
            = new TriggerEvent("LoadPilotProject");
       
        /// <summary>
        /// Starts as a zero-size rectangle at the origin.
        /// </summary>
        public DataEvent<Rect> MainWindowPosition { get; set; }
            = new DataEvent<Rect>("MainWindowPosition", new Rect { X = 0, Y = 0, Width = 0, Height = 0 });

        public TriggerEvent OnProjectLoaded { get; set; } =
            new TriggerEvent("OnProjectLoaded");

        public TriggerEvent UnloadProject { get; set; } =
            new TriggerEvent("UnloadProject");

        /// <summary>
        /// Get-only, so these two event objects cannot be replaced; both start at 50.0.
        /// </summary>
        public DataEvent<double> PreviewSplit { get; } = new DataEvent<double>("PreviewSplit", 50.0);
        public DataEvent<double> FlightSplit { get; } = new DataEvent<double>("FlightSplit", 50.0);
     
        public UserDisplayEventGroup()
        {
        }

         /// <summary>
         /// A public field rather than a property.
         /// </summary>
         public DataEvent<string> PreviewCameraPositionSelector = new DataEvent<string>("PreviewCameraPositionSelector", "");
         public DataEvent<bool> PreviewUseIIQFileInitially { get; set; } = new DataEvent<bool>("PreviewUseIIQFileInitially", false);


    }
}
