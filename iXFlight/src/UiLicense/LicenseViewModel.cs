/*
 * Builds a plain-text report of license state for the license screen, installs a license file
 * picked by the user, and saves a license request file. Every action writes its result into
 * LicenseInfo. ShowLicenseRequest decides whether the screen shows that text or the LinkText
 * items. It is set false when license information is shown or a license is installed, and true
 * only after a request file was chosen for saving. GoToUrl opens the text of a clicked text block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using P1Infrastructure.Logging;
using P1WindowsFoundation.Window;
using Microsoft.Win32;
using System.Data.Common;
using static SeldeTra.LicenseManager;
using Caliburn.Micro;

namespace iXFlight.UiLicense
{
    //=============================================================================================================================
    internal class LicenseViewModel :  ClosableViewModel
    {
        //-------------------------------------------------------------------------------------------------------------------------
        public LicenseViewModel()
        : base("Close")
        {
            // Runs during construction, so LicenseInfo already holds the report before any view
            // binds to it.
            ShowLicenseInfo();
        }

        //-------------------------------------------------------------------------------------------------------------------------
        private void ShowLicenseInfo()
        {
            // Hides the request result links while license information is shown.
            ShowLicenseRequest = false;
            NotifyOfPropertyChange(() => ShowLicenseRequest);

            var aText = "";
            aText = string.Format("Features:\n");
            var count = 0;

            foreach (SeldeTra.LicenseManager.Feature aFeature in Enum.GetValues(typeof(SeldeTra.LicenseManager.Feature)))
            {
                // Every feature counts toward the "no license" check below, including laser
                // features that are not listed.
                var isEnabled = SeldeTra.LicenseManager.IsFeatureAvailable(aFeature, false);
                // The expired suffix is added whether or not the feature is enabled.
                var hasExpired  = SeldeTra.LicenseManager.IsFeatureExpired(aFeature) ? " (expired)" : "";
                var expireDate = "";
                var featureType = SeldeTra.LicenseManager.GetFeatureType(aFeature);
                DateTime? expirationDate = SeldeTra.LicenseManager.GetFeatureExpirationDate(aFeature);
                // Features without an expiration date keep an empty date part.
                if (expirationDate.HasValue)
                {
                    expireDate = " Expire Date: " + expirationDate.Value.ToShortDateString();
                }

                // Show selected iX Flight features (not all features are presented)
                switch(aFeature)
                {
                    case SeldeTra.LicenseManager.Feature.CameraControl:
                    // Example: an enabled CameraControl feature with no date gives "  iX Flight
                    // Pro: CameraControl:" padded to 32 characters, then " Enabled   (" plus the
                    // feature type and ")". Because the empty date and suffix still get their
                    // separating spaces, the line ends in two spaces before the newline.
                    case SeldeTra.LicenseManager.Feature.FlightManagement:
                        // Name padded left-aligned to 32 characters so the status columns line up.
                        aText += $"  iX Flight Pro: {aFeature.ToString()+":", -32} {(isEnabled ? "Enabled" : "Disabled")}   ({featureType}) {expireDate} {hasExpired}\n";
                        break;
                }
                // Counting does not depend on the switch above, so an enabled feature that is not
                // listed still prevents the "no license" notice.
                if (isEnabled)
                {
                    count++;
                }
            }

            // The notice goes at the top of the feature list, not after it.
            if (count == 0)
            {
                // Example: if no feature is enabled, the text becomes "No iX Flight Pro license
                // found", a blank line, then "Features:" and the listed lines.
                aText = string.Format("No iX Flight Pro license found\n\n") + aText;
            }

            aText += "\n";
            // Legacy license
            if (IsLegacyLicenseAvailable())
            {
                // The legacy lines are checked separately from the feature count, so they can
                // appear under the "no license" notice.
                aText += string.Format("  {0,-32} {1}\n", "iX Flight legacy:", "Present");
            }
            if (IsLegacyLicenseWithRieglAvailable())
            {
                aText += string.Format("  {0,-32} {1}\n", "iX Flight legacy (Riegl):", "Present");
            }

            // Set replaces the whole text, wiping any earlier install or request result.
            LicenseInfo = aText;

        }

        //-------------------------------------------------------------------------------------------------------------------------
        public void OnLicenseInfo()
        {
            // Re-runs the full query, which also hides any request links.
            ShowLicenseInfo();
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public void OnInstallLicense()
        {
            try
            {
                OpenFileDialog aDialog = new OpenFileDialog();
                // Each extension is its own filter entry, and the first entry (.v2cp) is the
                // default.
                aDialog.Filter = "License file (.v2cp)|*.v2cp|License file (.v2c)|*.v2c";
                // A cancelled dialog returns false or null and does nothing.
                if (aDialog.ShowDialog().GetValueOrDefault() == true)
                {
                    // The links are hidden before the attempt, so both success and failure are
                    // shown as text.
                    ShowLicenseRequest = false;
                    NotifyOfPropertyChange(() => ShowLicenseRequest);

                    try
                    {
                        // The whole file content is passed on as one string, and a read failure
                        // falls into the inner catch.
                        var license = File.ReadAllText(aDialog.FileName);

                        // Starts empty and is filled by the install call through the ref
                        // parameter, in both the success and the failure case.
                        var message = new String("");
                        if (InstallLicense(license, ref message))
                        {
                            // The new license needs a restart to take effect, even after
                            // ReInitialize.
                            LicenseInfo = "License successfully installed\n\n" + message + "\n\nRestart application for the license to take effect";
                            // ReInitialize runs after the success text is set; if it throws, the
                            // inner catch replaces that text with the generic failure message.
                            ReInitialize();
                        }
                        else
                        {
                            // The failure text includes whatever message the install call
                            // returned.
                            LicenseInfo = "License installation failed:\n\n" + message;
                        }
                    }
                    catch (Exception)
                    {
                        // Here no details are shown, because the exception is discarded.
                        LicenseInfo = "License installation failed";
                    }
                }
            }
            catch
            {
                // Only failures from creating or showing the dialog reach this point, and
                // LicenseInfo keeps its previous text.
                Logger.LogError("Exception on open license file");
            }
        }
        //-------------------------------------------------------------------------------------------------------------------------
        public void OnRequestLicense()
        {
            try
            {
                // This is the content written to the request file, unchanged, as text.
                var data = SeldeTra.LicenseManager.GetLicenseRequest();
                // A null request stops before any dialog is shown.
                if (data == null)
                {
                    Logger.LogError("Unable to retrieve fingerprint data");
                    LicenseInfo = "Error getting license request data";
                    return;
                }

                // Suggests a file name and extension; the user may still change both.
                var aDialog = new SaveFileDialog();
                aDialog.FileName = "iXFlightProLicenseRequest";
                aDialog.DefaultExt = "c2v";
                aDialog.Filter = "License request file (.c2v)|*.c2v"; // Filter files by extension
                if (aDialog.ShowDialog().GetValueOrDefault() == true)
                {
                    // Request links are only shown after a file was chosen for saving.
                    ShowLicenseRequest = true;
                    NotifyOfPropertyChange(() => ShowLicenseRequest);

                    // The file opened by the dialog is overwritten with the request data.
                    var aStreamWriter = new System.IO.StreamWriter(aDialog.OpenFile());
                    aStreamWriter.Write(data);
                    aStreamWriter.Close();

                    // A new collection replaces the previous one; only the last item is flagged as
                    // a link.
                    LinkText =
                    [
                        new()
                        {
                            Text = $"Successfully saved the LicenseRequest to File:\n\n\t" + aDialog.FileName + "\n\n",
                            IsLink = false
                        },
                        new()
                        {
                            Text = "Please contact Northwind Aerial at:",
                            IsLink = false
                        },
                        new()
                        {
                            Text = "https://vendor.example/contact/",
                            IsLink = true
                        }
                    ];
                    // Replacing the collection needs an explicit notification because LinkText is
                    // an auto-property.
                    NotifyOfPropertyChange("LinkText");

                }
            }
            catch
            {
                // Failures while fetching or saving the request are only logged, and LicenseInfo
                // is not updated.
                Logger.LogError("Exception on open license file");
            }
        }
        //-------------------------------------------------------------------------------------------------------------------------
        public void GoToUrl(object sender)
        {
            // A sender that is not a TextBlock is ignored with no message.
            var it = sender as TextBlock;
            
            if (it != null)
            {
                // The block's text is used as the target exactly as shown, with no check.
                var url = it.Text;

                try
                {
                    // Shell execution opens the text with its default handler, such as a browser
                    // for a URL; failures are only logged.
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = url,
                        UseShellExecute = true
                    });
                }
                catch (Exception)
                {
                    Logger.LogInformation("URL did not work");
                }
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------
        // Properties
        //-------------------------------------------------------------------------------------------------------------------------
        public string LicenseInfo
        {
            get { return _licenseInfo; }
            // Set raises a change notification only when the value differs from the current one.
            set { Set(ref _licenseInfo, value); }
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public bool ShowLicenseRequest
        {
            // Plain auto-property, so every setter is followed by an explicit notification.
            get;
            set;
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public ObservableCollection<LinkItem> LinkText
        {
            // Stays null until a license request has been saved.
            get;
            set;
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public class LinkItem : PropertyChangedBase
        {
            //-------------------------------------------------------------------------------------------------------------------------
            public string Text
            {
                // These properties raise no notifications, so items are fully built before they
                // are put into the collection.
                get; set;
            }

            //-------------------------------------------------------------------------------------------------------------------------
            public bool IsLink
            {
                get; set;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public string ToolTipClose
        {
            // Follows the close label, for example "Close  license manager".
            get { return OnCloseText + "  license manager"; }
        }



        //-------------------------------------------------------------------------------------------------------------------------
        // Local variables
        //-------------------------------------------------------------------------------------------------------------------------
        public string ToolTipLicenseInfo { get; } = "Show license information and what features are enabled";
        /// <summary>
        /// These tooltip strings are fixed and exposed read-only for binding.
        /// </summary>
        public string ToolTipRequestLicense { get; } = "Generate a fingerprint file to be send to Northwind Aerial";
        public string ToolTipInstallLicense { get; } = "Install a license file received from Northwind Aerial";

        /// <summary>
        /// Starts empty, but the constructor fills it right away through ShowLicenseInfo.
        /// </summary>
        private string _licenseInfo = "";

    }
}
