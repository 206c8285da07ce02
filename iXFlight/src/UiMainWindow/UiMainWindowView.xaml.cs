/*
 * Code-behind for the main window, with a window-message hook that marks a non-client hit-test
 * message as handled when its lParam does not fit in a 32-bit integer.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace iXFlight.UiMainWindow;

/// <summary>
/// Interaction logic for UiMainWindowView.xaml
/// </summary>
public partial class UiMainWindowView : Window
{
    public UiMainWindowView()
    {
        InitializeComponent();
    }

    private nint HookProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        const int WM_NCHITTEST = 0x0084;

        if (msg == WM_NCHITTEST)
        {
            try
            {
                // The converted value is discarded; on a 64-bit process ToInt32 throws
                // OverflowException when lParam lies outside the Int32 range, so the call serves
                // only as a range check.
                lParam.ToInt32();
            }
            catch (OverflowException)
            {
                handled = true;
            }
        }

        // Zero is returned in both cases; only the handled flag differs.
        return System.IntPtr.Zero;
    }
}
