/*
 * Drives a menu-style setting whose list value holds an access level name, opening a context menu
 * from the view's PopupMenu resource and changing the level on request. Choosing the Company level
 * first opens a password window and applies the level only when that window's OnClose fires; other
 * levels apply at once through SetAccessLevel. SetAccessLevel remembers the previous value so
 * HasValueChanged can flag a change, and the stored level also feeds IsServiceLevel and the sticky
 * IsServiceMode flag.
 */
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation;
using System.Windows.Input;
using System.Windows.Controls;
using Caliburn.Micro;
using iXFlight.UiSettings.DataObjectSettings;
using P1Infrastructure.DataEvents;
using VelvaTo.CameraSystem;
using iXFlight.EventGroups;
using System.Windows;

namespace iXFlight.UiSettings
{
    //
    // SettingsMainMenuViewModel: ViewModel
    //
    // dTag: KBC-GUI-FR-SETTINGS-002
    //
    // The class is used as a menu in the simple setup tab
    //
    internal class SettingsMainMenuViewModel : SettingsDataObjectBase<SettingsMainMenuView>
    {
        private IWindowManager _windowManager;
        private IPreviewKeyboardHandler _keyBoardHandler;
        private IListDataObject _dataObject;
        /// <summary>
        /// Password data event handed to each PasswordViewModel this class opens.
        /// </summary>
        private DataEvent<string> _protectedPassword;
        /// <summary>
        /// Value from before the last SetAccessLevel call, compared by HasValueChanged.
        /// </summary>
        private string _previous;
        /// <summary>
        /// Set from IsServiceLevel at construction and afterwards only ORed with it in
        /// DataEventSignalled, so once true it stays true.
        /// </summary>
        private bool _isServiceMode;

        public SettingsMainMenuViewModel(IWindowManager windowManager, IPreviewKeyboardHandler keyboardHandler, IListDataObject dataObject, DataEvent<string> protectedPassword) : base(dataObject.DataEventBase)
        {
            _windowManager = windowManager;
            _keyBoardHandler = keyboardHandler;
            _dataObject = dataObject;
            Title = SettingsName;
            _protectedPassword = protectedPassword;
            // _dataObject must be assigned before this line, because IsServiceLevel reads it.
            _isServiceMode = IsServiceLevel;
        }

        protected override void DataEventSignalled()
        {
            _isServiceMode = _isServiceMode || IsServiceLevel;
            NotifyOfPropertyChange(() => SettingsValue);
            NotifyOfPropertyChange(() => IsServiceLevel);
            NotifyOfPropertyChange(() => IsServiceMode);
        }

        public void SignalButton(object sender)
        {
            if (_view != null)
            {
                ContextMenu contextMenu = _view.FindResource("PopupMenu") as ContextMenu;
                if (contextMenu != null)
                {
                    // The Shift state at the moment of this call sets IsShiftMenuEnabled before
                    // the menu opens, so bindings on the menu see the Shift state of this click.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        IsShiftMenuEnabled = true;
                    }
                    else
                    {
                        IsShiftMenuEnabled = false;
                    }

                    contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    // The menu opens below the element that raised the call; a sender that is not
                    // a UIElement gives a null placement target.
                    contextMenu.PlacementTarget = sender as UIElement;
                    contextMenu.IsOpen = true;
                }
            }
        }

        public void ResetProtectedPassword()
        {
            PasswordViewModel viewModel = new PasswordViewModel("ResetPassword", "Reset Company Password",  _keyBoardHandler, UiConfigurationEventGroup.SettingAccessLevels.Service, _protectedPassword, true);
            OpenWindowWithModel(viewModel);
        }


        public void OnSetAccessLevel(int level)
        {
            if(level == (int)(UiConfigurationEventGroup.SettingAccessLevels.Company))
            {
                PasswordViewModel newPasswordController = new PasswordViewModel("Company Password", "Company password",  _keyBoardHandler, UiConfigurationEventGroup.SettingAccessLevels.Company, _protectedPassword, false);
                // The level is applied only when the password window raises OnClose, not when the
                // window opens.
                newPasswordController.OnClose += this.SetAccessLevel;
                OpenWindowWithModel(newPasswordController);
            }
            else
            {
                SetAccessLevel((UiConfigurationEventGroup.SettingAccessLevels)level);
            }
        }

        public void HasValueChanged()
        {
            // HasChanged is only ever set to true here and is never cleared; applying the same
            // level again leaves it as it was.
            if (_previous != _dataObject.ValueAsString)
            {
                HasChanged = true;
            }
        }

        //
        // SetAccessLevel: method
        //
        // dTag: KBC-GUI-FR-SETTINGS-002
        //
        private void SetAccessLevel(UiConfigurationEventGroup.SettingAccessLevels level)
        {
            // The old value is captured before the write so HasValueChanged compares old with new;
            // for example, going from Service to Company sets HasChanged.
            _previous = _dataObject.ValueAsString;
            // The enum name is stored as the value, which is the string IsServiceLevel compares
            // against.
            _dataObject.ValueAsString = level.ToString();
            NotifyOfPropertyChange(() => IsServiceLevel);
            NotifyOfPropertyChange(() => SettingsValue);
            HasValueChanged();
        }

        //
        // OpenWindowWithModel: method
        //
        // dTag: KBC-GUI-FR-SETTINGS-002
        //
        private void OpenWindowWithModel(Screen viewModel)
        {
            if(viewModel == null)
            {
                return;
            }

            Window window = null;
            // A view model that is not active is shown as a new window; an active one is logged
            // and deactivated with close set to true instead.
            if (!viewModel.IsActive)
            {
                _windowManager.ShowWindowAsync(viewModel);
            }
            else
            {
                if (window != null)
                {
                    window.Activate();
                }
                Logger.LogInformation($"OpenWindow: {viewModel}");
                viewModel.DeactivateAsync(true);
            }

            window = viewModel.GetView() as Window;
            if (window != null)
            {
                // Any window the view model has is registered as a top window with the
                // application.
                App app = (App)Application.Current;
                if (app != null)
                {
                    app.AddTopWindow(window);
                }
            }
        }

        //
        // SettingsName: property
        //
        // dTag: KBC-GUI-FR-SETTINGS-002
        //
        public string SettingsName
        {
            get
            {
                return _dataObject.Name;
            }
        }

        //
        // SettingsValue: property
        //
        // dTag: KBC-GUI-FR-SETTINGS-002
        //
        public string SettingsValue
        {
            get
            {
                return _dataObject.ValueAsString;
            }
        }

        //
        // IsServiceLevel: property
        //
        // dTag: KBC-GUI-FR-SETTINGS-002
        //
        public bool IsServiceLevel
        {
            get
            {
                // True only when the stored string equals the Service enum name exactly.
                return _dataObject.ValueAsString == nameof(UiConfigurationEventGroup.SettingAccessLevels.Service);
            }
        }

        //
        // IsServiceMode: property
        //
        // dTag: KBC-GUI-FR-SETTINGS-002
        //
        public bool IsServiceMode
        {
            get
            {
                return _isServiceMode;
            }
        }
    }
}
