/*
 * Groups several alternative camera settings behind one row and exposes the first child that
 * reports itself as supported. The aggregate's id joins the children's ids. ActiveViewModel is
 * re-announced when any child's IsSupported changes, using subscriptions made through
 * WeakEventHandler.
 */
using EngineUtils;
using System;
using System.Linq;
using System.ComponentModel;
using P1Infrastructure.Logging;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
  internal class CameraSettingAggregatorViewModel : CameraSettingBase
  {
    public readonly CameraSettingBase[] SubModels;

    /// <summary>
    /// The id is built from an empty seed, with each child adding a dash and its id. Example:
    /// children A and B give "-A-B".
    /// </summary>
    public CameraSettingAggregatorViewModel(string settingsName, CameraSettingBase[] subModels, SettingsElement settingsElement) : base(subModels.Aggregate(string.Empty, (id, m) => $"{id}-{m.PropertyId}"), settingsName, false)
    {
      SubModels = subModels;

      foreach (var model in subModels)
      {
        WeakEventHandler.PropertyChanged(model, this, OnSubModelPropertyChanged);
      }

      if(settingsElement != null)
      {
        // The access level comes from the first child only, so an empty subModels array throws
        // here when settingsElement is given.
        AccessLevelSetting = subModels[0].AccessLevelSetting;
        settingsElement.AccessLevelSetting = AccessLevelSetting;   // Required to set settings visibilty
      }
    }

    static void OnSubModelPropertyChanged(CameraSettingBase model, CameraSettingAggregatorViewModel @this, PropertyChangedEventArgs args)
    {
      if (args.PropertyName != nameof(CameraSettingBase.IsSupported))
        return;

      @this.NotifyOfPropertyChange(nameof(ActiveViewModel));

      try
      {
        @this.NotifyOfPropertyChange(nameof(ActiveViewModel));
      }
      catch (Exception ex)
      { }
    }

    /// <summary>
    /// First throws when no child is supported. That is caught and logged, and null is returned
    /// instead.
    /// </summary>
    public CameraSettingBase ActiveViewModel
    {
      get
      {
        try
        {
          return SubModels.First(model => model.IsSupported);
        }
        catch (Exception ex)
        {
          Logger.LogError($"CameraSettingAggregatorViewModel: neither of properties is not available: {SubModels.Aggregate(string.Empty, (str, model) => str += model.PropertyId + ", ")}. {ex.Message}");
        }

        return null;
      }
    }
  }
}
