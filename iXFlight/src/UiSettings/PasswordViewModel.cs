/*
 * Backs a password dialog that either checks a typed password or sets a new one, as chosen by
 * setPassword and shown through Mode. Typed text is turned into an SHA-1 hex string at once, and
 * only these hashes are kept and compared. In check mode, AccessGranted is updated on every
 * change, and OnExit closes the window and raises OnClose. In set mode, OnExit stores the new hash
 * in the shared protectedPassword DataEvent once both boxes match.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.UiCommon;
using P1Infrastructure.DataEvents;
using P1WindowsFoundation.KeyboardManager;
using System.Security.Cryptography;
using System.Text;



namespace iXFlight.UiSettings
{
    internal class PasswordViewModel : UiWindow
    {
        public PasswordViewModel(string windowId, string windowsTitle, IPreviewKeyboardHandler keyboardHandler, UiConfigurationEventGroup.SettingAccessLevels accessLevel,
                                DataEvent<string> protectedPassword, bool setPassword = false) :
                    base(windowId,windowsTitle,keyboardHandler)
        {
            _setPassword = setPassword;
            _accessLevel = accessLevel;
            _protectedPassword = protectedPassword;

            Message = "";
            NotifyOfPropertyChange(() => Mode);
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
        }

        public bool AccessGranted { get; set; }
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                Set(ref _message, value);
            }
        }

        public bool Mode
        {
            get
            {
                return _setPassword;
            }
        }

        public void OnPasswordChanged(ActionExecutionContext context)
        {
            var passwordBox = context.Source as System.Windows.Controls.PasswordBox;

            // An empty box is skipped, so the held hash and AccessGranted keep the values from the
            // last non-empty text.
            if (passwordBox != null && passwordBox.Password != "")
            {
                var hash = ComputeHash(passwordBox.Password);

                // In set mode the first box only records its hash for OnExit; nothing is checked
                // here.
                if (_setPassword == true)
                {
                    _passWordHash = hash;
                    return;
                }

                CheckPassword(hash);
            }
        }

        public void OnPassword2Changed(ActionExecutionContext context)
        {
            var passwordBox = context.Source as System.Windows.Controls.PasswordBox;

            if (passwordBox != null && passwordBox.Password != "")
            {
                string hash = ComputeHash(passwordBox.Password);
                if (_setPassword == true)
                {
                    _passWord2Hash = hash;
                }
            }
        }

        /// <summary>
        /// Takes a hash, not plain text. Only the Company level has an expected value, and it is
        /// read from the shared DataEvent at call time. For other levels the hash is compared with
        /// an empty string, which a 40-character hash never equals.
        /// </summary>
        public void CheckPassword(string password)
        {
            string correctPassword = "";
            if (_accessLevel == UiConfigurationEventGroup.SettingAccessLevels.Company)
            {
                correctPassword = _protectedPassword.Data;
            }

            if (password == correctPassword)
            {
                AccessGranted = true;
            }
            else
            {
                AccessGranted = false;
            }
        }

        /// <summary>
        /// In set mode the hashes of both boxes must match before the new hash is stored and the
        /// window closes, and OnClose is not raised. In check mode AccessGranted decides between
        /// closing the window and showing an error.
        /// </summary>
        public void OnExit()
        {
            if (_setPassword == true)
            {
                if (_passWordHash == _passWord2Hash)
                {
                    _protectedPassword.Data = _passWord2Hash;
                    TryCloseAsync();
                }
                else
                {
                    Message = "Passwords are not the same";
                }

                return;
            }

            if (AccessGranted == true)
            {
                TryCloseAsync();
                // Raised after the close has been started but not awaited; listeners get the
                // access level this dialog was opened for.
                OnClose?.Invoke(_accessLevel);
            }
            else
            {
                Message = "Wrong password";
            }
        }

        public void OnCancel()
        {
            TryCloseAsync();
        }

        public event Action<UiConfigurationEventGroup.SettingAccessLevels> OnClose;

        #region PRIVATE

        /// <summary>
        /// SHA-1 of the UTF-8 bytes. BitConverter gives pairs like "0A-FF", and removing the dashes
        /// gives 40 uppercase hex characters, e.g. bytes 0x0A,0xFF become "0AFF". Stored and
        /// compared hashes must use this same format.
        /// </summary>
        private string ComputeHash(string settings)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                var result = sha1.ComputeHash(Encoding.UTF8.GetBytes(settings));
                return BitConverter.ToString(result).Replace("-", "");
            }
        }

        private bool _setPassword;
        private UiConfigurationEventGroup.SettingAccessLevels _accessLevel;
        private DataEvent<string> _protectedPassword;
        private string _passWordHash = "";
        private string _passWord2Hash = "";
        private string _message = "";

        #endregion PRIVATE
    }
}
