/*
 * The same progress contract as the progress screen's, but internal to the splash screen.
 */
using System;

namespace iXFlight.UiSplashScreen
{
    internal interface IProgress
    {
        String ProgressText { set; }
        int IncrementProgress { set; }
        int Progress { get; set; }
        int MaxProgress { get; set; }
    }
}
