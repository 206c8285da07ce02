/*
 * True when called on the thread that owns the application dispatcher.
 */
using System.Threading;
using System.Windows;
using RestoreWindowPlace;

namespace iXFlight.UiCommon;

internal class UiUtility
{
    public static bool IsUiThread() => Thread.CurrentThread == Application.Current.Dispatcher.Thread;
}
