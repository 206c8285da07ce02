/*
 * Turns a selectable camera property into one button that selects a single entry of that property.
 * A supplied function computes the index to select each time the button state is read or the
 * button is pressed. The button is enabled only while a property exists, is enabled, is writable
 * and the function returns something other than -1. Property replacement and change re-announce
 * ButtonText and IsButtonEnabled so the view re-reads them.
 */
using AppEngine.Contract;
using CaptureEngine.Contract;
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Threading;
using Window = System.Windows.Window;
using MessageBox = System.Windows.MessageBox;
using P1Infrastructure.DataObjects;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
  /// <summary>
  /// Camera Setting UI for displaying a ButtonAction.
  /// </summary>
  /// <remarks>This button performs a user-action, when pressed</remarks>
  internal class CameraSettingButtonActionViewModel<T> : SelectableCameraSettingViewModel<T>
  {
    #region Private Fields
    /// <summary>
    /// Maps the current property to the index of the entry to select. A result of -1 means there is
    /// nothing to select and disables the button.
    /// </summary>
    private readonly Func<ISelectableCameraProperty<T>, int> _indexOfValueToSelect;
    #endregion

    #region Lifecycle ...
    public CameraSettingButtonActionViewModel(
      ISelectableCameraProperty<T> property,
			string propertyId,
      Func<ISelectableCameraProperty<T>, int> indexOfValueToSelect,
      SettingsElement settingsElement,
      DataEventStorage dataEventStorage,
      DataEventStorage accessLevelStorage,
      string cameraId,
      string settingsGroupName,
      string? nameOverride = null
      ) : base(property, propertyId, false,null, settingsElement, dataEventStorage, accessLevelStorage, cameraId, settingsGroupName)
    {
      _indexOfValueToSelect = indexOfValueToSelect;

			// ButtonText is fixed at construction and stays null when no override is given.
			ButtonText = nameOverride;
    }
    #endregion Lifecycle ...

    #region CameraSettingViewModel Overrides
    protected override void OnCameraPropertyReplaced()
    {
      NotifyOfPropertyChange(nameof(ButtonText));
      NotifyOfPropertyChange(nameof(IsButtonEnabled));
    }

    protected override void OnCameraPropertyChanged()
    {
      NotifyOfPropertyChange(nameof(ButtonText));
      NotifyOfPropertyChange(nameof(IsButtonEnabled));
    }
    #endregion CameraSettingViewModel Overrides

    #region Properties
    public string ButtonText { get; }

    /// <summary>
    /// Computed on every read and never cached, so the view sees a new value only after one of the
    /// notifications above or OnDebug.
    /// </summary>
    public bool IsButtonEnabled
    {
      get
      {
        if(Property == null) return false;
        if(Property.IsEnabled == false) return false;
        if(Property.IsReadOnly)  return false;
        if(_indexOfValueToSelect.Invoke(Property) == -1) return false;

        return true;
      }
    }

    #endregion

    #region Button Press action
    /// <summary>
    /// Rechecks IsButtonEnabled at press time and only logs when it is false. The index function is
    /// called again for the selection, so it must still return the index it gave during the check.
    /// </summary>
    public void OnButtonPressAction()
    {
      if(IsButtonEnabled == false)
      {
        Logger.LogInformation("CameraSettingButtonActionViewModel: Unexpected press-action when disabled");
        return;
      }
      if(Property == null)
      {
        Logger.LogInformation("CameraSettingButtonActionViewModel: Unexpected press-action when no property");
        return;
      }
      Property!.Select(_indexOfValueToSelect.Invoke(Property));
    }
    #endregion

    #region IPopupMenu
    /// <summary>
    /// Besides logging, forces the view to re-read IsButtonEnabled.
    /// </summary>
    public override void OnDebug()
    {
      Logger.LogDebug($"OnDebug()");
      NotifyOfPropertyChange(nameof(IsButtonEnabled));
    }
    #endregion
  }
}
