/*
 * Configures the Caliburn.Micro bootstrapper that starts the application. The constructor sets up
 * the image SDK's thread pool and sensor-profile path, registers code-page encodings, and only
 * then calls Initialize. On startup it shows a splash screen with the version, hands that splash
 * screen and the startup arguments to GlobalConfigurator to load configuration, and then closes
 * the splash. Configure changes two framework conventions: when bindings push values back, and how
 * views are found for view models.
 */
using System;
using System.Reflection;
using Caliburn.Micro;
using SharpProj;
using System.Windows;
using P1Infrastructure.Logging;
using iXFlight.UiSplashScreen;
using P1.CameraSdk;
using P1.ImageSdk;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using static iXFlight.Utils.SemanticVersion;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.Text;

namespace iXFlight
{
    class Bootstrapper : BootstrapperBase
    {
        [DllImport("Kernel32")]
        public static extern void AllocConsole();
        public Bootstrapper() : base(true)
        {
            //This wont free up other threads, but starts a limited pool with N threads fairly robust
            P1.ImageSdk.Sdk.SetThreadPoolThreadCount(4);

            // GetDirectoryName can return null, and in that case the sensor profiles location is
            // left unset.
            string exePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            if (exePath != null)
            {
                P1.ImageSdk.Sdk.SetSensorProfilesLocation(Path.Combine(exePath, "SensorProfiles"));
            }

            Logger.LogInformation("Caliburn logging is disabled - enable in Bootstrapper.cs");
            // Makes legacy code-page encodings available through Encoding.GetEncoding; without
            // this, .NET Core and later only provide the built-in Unicode and ASCII set.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // Runs last, so the SDK settings above are already in place when Caliburn starts.
            Initialize();
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {


            // The application ends when its last window closes, not when the main window closes.
            Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;


            // prepare strings to display in start up dialog
            string buildDate = "© 2025";
            string buildComment = "";

            if (iXFlight.Utils.SemanticVersion.Version.Major == 0 && iXFlight.Utils.SemanticVersion.Version.Minor == 0)
            {
                int id = iXFlight.Utils.SemanticVersion.Version.Build;
            }

            // bring up the splash screen
            SplashScreenController splashContoller = new SplashScreenController(iXFlight.Utils.SemanticVersion.Version.Major, iXFlight.Utils.SemanticVersion.Version.Minor, iXFlight.Utils.SemanticVersion.Version.Build, buildComment, buildDate);


            // load config
            GlobalConfigurator config = new GlobalConfigurator(splashContoller, buildComment, e);

            // close the splash screen
            splashContoller.CloseSplashScreen();


        }


        protected override void Configure()
        {
            Logger.LogInformation("Modify TextBoxes to only update when losing focus");

            // TextBox bindings push their value only when focus leaves the box; every other
            // element updates on each property change.
            ConventionManager.ApplyUpdateSourceTrigger = (bindableProperty, element, binding, info) =>
            {


                if (element is TextBox)
                {
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                }
                else
                {
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                }


            };

            // Keeps the original locator so the replacement calls it, not itself.
            Func<Type, DependencyObject, object, Type> defaultLocator = ViewLocator.LocateTypeForModelType;

            ViewLocator.LocateTypeForModelType = delegate (Type modelType, DependencyObject displayLocation, object context)
            {
                var viewType = defaultLocator(modelType, displayLocation, context);
                // Walks up the view model's base types until a view is found; for example, a
                // derived model with no view of its own gets its base class's view. The result is
                // null if no view is found all the way up to object.
                while (viewType == null && modelType != typeof(object))
                {
                    modelType = modelType.BaseType;
                    viewType = defaultLocator(modelType, displayLocation, context);

                }

                return viewType;
            };

            Logger.LogInformation($"CameraSDK {P1.CameraSdk.Sdk.Get.GetVersion()} ({P1.CameraSdk.Sdk.Get.GetBuildDate()}, {P1.CameraSdk.Sdk.Get.GetBuildHash()})");
            Logger.LogInformation($"ImageSDK  {P1.ImageSdk.Sdk.GetVersion()} ({P1.ImageSdk.Sdk.GetBuildDate()}, {P1.ImageSdk.Sdk.GetBuildHash()})");
        }

    }
}
