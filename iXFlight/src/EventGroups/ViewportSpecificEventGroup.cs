/*
 * Defines a mutable integer offset pair and a per-viewport group of display events. Each group is
 * built from a viewport name that prefixes every event name, so several viewports can each own a
 * complete, separately named set. Numeric settings carry a default with lower and upper limits, or
 * a list of allowed values. Settings events are tagged with an access level and take the shared
 * access-level storage, which must be set before any group is constructed.
 */
using System;
using System.Collections.Generic;
using iXFlight.UiSettings;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;

namespace iXFlight.EventGroups
{
    /// <summary>
    /// Mutable value type: assigning it copies both coordinates, so changing one copy leaves the
    /// others as they were.
    /// </summary>
    public struct ViewportCameraOffset
    {
        public ViewportCameraOffset(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    internal class ViewportSpecificEventGroup
    {
        /// <summary>
        /// The prefix passed to the constructor, kept for callers.
        /// </summary>
        public string Name { get; }


        #region Event Properties

        public DataEvent<double> UserZoomedIn { get; set; }
        public DataEvent<double> UserZoomedOut { get; set; }
        public TriggerEvent UserZoomReset { get; set; }
        public TriggerEvent RestorePanningOffsets { get; set; }
        
        public DataEvent<bool> IsPanning { get; set; }
        public DataEvent<ViewportCameraOffset> PilotCameraOffset { get; set; }
        public DataEvent<int> SingleLineZoom { get; set; }
        public DataEvent<int> MultiLineZoom { get; set; }
        public DataEvent<TrackingCameraMode> TrackingCameraOrientation { get; set; }
        public DataEvent<ProjectCameraMode> ProjectCameraOrientation { get; set; }
        public DataEvent<int> ProjectCameraRange { get; set; }
        public SettingsDataEvent<uint> FlightLineWidth { get; set; }
        public SettingsDataEvent<uint> MustacheLineWidth { get; set; }
        public SettingsDataEvent<uint> CapturePointSize { get; set; }
        public SettingsDataEvent<uint> TimeToStartCrossSize { get; set; }
        public SettingsDataEvent<uint> TerralensFontSize { get; set; }
        public DataEvent<bool> MapLayerVisibility { get; set; }
        public SettingsDataEvent<uint> BackgroundMapOpacity { get; set; }
        public DataEvent<bool> CapturePointsVisibility { get; set; }
        public DataEvent<bool> CaptureNumbersVisibility { get; set; }
        public SettingsDataEvent<int> OwnShipSize { get; set; }
        public DataEvent<DisplayMode> UserDisplayMode { get; set; }
        public DataEvent<bool> ShowImagesOnMap { get; set; }
        public SettingsDataEvent<bool> ShowOnlyImagesOutlineOnMap { get; set; }
        public SettingsDataEvent<bool> ShowAllCamerasOfSameColorTypeOnMap { get; set; }
        public DataEvent<int> SelectedCamera { get; set; }
        public DataEvent<bool> HasROI { get; set; }
        public DataEvent<bool> ShowROI { get; set; }
        public DataEvent<bool> ShowImageCenters { get; set; }
        public DataEvent<bool> HasErrorsInFootprints { get; set; }
        public DataEvent<string> SelectedBackgroundMap { get; set; }
        public DataEvent<List<string>> BackgroundMapList { get; set; }

        /// <summary>
        /// Read in the constructor, so it must be assigned before the first group is created;
        /// groups built earlier keep the value they saw.
        /// </summary>
        public static DataEventStorage AccessLevelStorage
        {
            private get;
            set;
        }

        #endregion

        public ViewportSpecificEventGroup(string name)
        {
            Name = name;
            // Each name is the prefix plus a suffix: a group called A gives AUserZoomedIn. Some
            // suffixes differ from the property name, for example UserZoomedReset,
            // ProjectCameraOrientationMode and CaptureLabelFontSize, and the names are built from
            // those strings.
            UserZoomedIn = new DataEvent<double>(name + "UserZoomedIn", 1.0);
            UserZoomedOut = new DataEvent<double>(name + "UserZoomedOut", 1.0);
            UserZoomReset = new TriggerEvent(name + "UserZoomedReset");
            RestorePanningOffsets = new TriggerEvent(name + "RestorePanningOffsets");
            IsPanning = new DataEvent<bool>(name + "IsPanning", false);
            // The pilot camera offset starts at X 0, Y -100.
            PilotCameraOffset = new DataEvent<ViewportCameraOffset>(name + "PilotCameraOffset", new ViewportCameraOffset(0, -100));
            SingleLineZoom = new DataEvent<int>(name + "SingleLineZoom", 0);
            MultiLineZoom = new DataEvent<int>(name + "MultiLineZoom", 0);
            TrackingCameraOrientation = new DataEvent<TrackingCameraMode>(name + "TrackingCameraOrientation", TrackingCameraMode.TrackUp);
            ProjectCameraOrientation = new DataEvent<ProjectCameraMode>(name + "ProjectCameraOrientationMode", ProjectCameraMode.PlanUp);
            // Default 1500 with a lower limit of 10 and int.MaxValue as the upper limit.
            ProjectCameraRange = new DataEvent<int>(name + "ProjectCameraRange", 1500, 10, int.MaxValue);
            UserDisplayMode = new DataEvent<DisplayMode>(name + "UserDisplayMode", DisplayMode.Pilot);
            ShowImagesOnMap = new DataEvent<bool>(name + "ShowImagesOnMap", false);
            ShowOnlyImagesOutlineOnMap = new SettingsDataEvent<bool>(name + "ShowOnlyImagesOutlineOnMap", false, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);
            ShowAllCamerasOfSameColorTypeOnMap = new SettingsDataEvent<bool>(name + "ShowAllCamerasOfSameColorTypeOnMap", false, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);
            SelectedCamera = new DataEvent<int>(name + "SelectedCamera", 0);
            HasROI = new DataEvent<bool>(name + "HasROI", false);
            ShowROI = new DataEvent<bool>(name + "ShowROI", true);
            ShowImageCenters = new DataEvent<bool>(name + "ShowImageCenters", false);
            HasErrorsInFootprints = new DataEvent<bool>(name + "HasErrorsInFootprints", false);
            // The arguments after the name are the default, the lower limit and the upper limit.
            // For example, the line width starts at 2 within 1 to 20, and the capture point size
            // at 7 within 5 to 40.
            FlightLineWidth = new SettingsDataEvent<uint>(name + "FlightLineWidth", 2, 1, 20, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);
            MustacheLineWidth = new SettingsDataEvent<uint>(name + "MustacheLineWidth", 4, 1, 20, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);
            CapturePointSize = new SettingsDataEvent<uint>(name + "CapturePointSize", 7, 5, 40, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);
            TimeToStartCrossSize = new SettingsDataEvent<uint>(name + "TimeToStartCrossSize", 10, 5, 50, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);

            // Every whole size from 10 to 36, 27 values in all; the default 10 is the first entry.
            var optionalFontSizeOfTerralens = new List<uint>
            {
                10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20,
                21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31,
                32, 33, 34, 35, 36
            };
            TerralensFontSize = new SettingsDataEvent<uint>(name + "CaptureLabelFontSize", 10, optionalFontSizeOfTerralens,
                UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);
            MapLayerVisibility = new DataEvent<bool>(name + "MapLayerVisibility", false);
            // Full range 0 to 100, with the default at the top of the range.
            BackgroundMapOpacity = new SettingsDataEvent<uint>(name + "BackgroundMapOpacity", 100, 0, 100, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);
            CapturePointsVisibility = new DataEvent<bool>(name + "CapturePointsVisibility", true);
            CaptureNumbersVisibility = new DataEvent<bool>(name + "CaptureNumbersVisibility", true);
            // A signed int setting, unlike the uint sizes above; default 30 within 10 to 50.
            OwnShipSize = new SettingsDataEvent<int>(name + "OwnShipSize", 30, 10, 50, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage, String.Empty);
            SelectedBackgroundMap = new DataEvent<string>(name + "SelectedBackgroundMap", "");
            // The first delegate returns false for every pair of lists; the second returns a new
            // list holding the same items as the one it is given.
            BackgroundMapList = new DataEvent<List<string>>(name + "BackgroundMapList", new List<string>(), (_, _) => { return false; }, old => new List<string>(old));



        }
    }
}
