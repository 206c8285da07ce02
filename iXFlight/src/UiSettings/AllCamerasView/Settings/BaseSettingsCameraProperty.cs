/*
 * Gives every derived camera setting property one shared dispatcher thread. The static constructor
 * creates it at above-normal priority when the type is first used. It is shut down at most once,
 * when the application's termination event fires.
 */
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Utils;
using System.Threading;
using System.Windows.Threading;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
  /// <summary>
  /// Contains a shared dispatcher thread exposed as the static property <see cref="Dispatcher"/>.
  /// </summary>
  internal abstract class BaseSettingsCameraProperty : PropertyChangedBase, IDataEventHandler
  {
    static BaseSettingsCameraProperty()
    {
      if (Dispatcher is null)
      {
        Dispatcher = ThreadFactory.CreateThread("CameraSettingsDispatcher", ThreadPriority.AboveNormal, true);
        Termination.OnTerminate += OnTerminate;
        IsTerminating = false;
      }
    }

    /// <summary>
    /// IsTerminating blocks a second shutdown request if the termination event fires more than
    /// once. BeginInvokeShutdown only queues the shutdown and returns without waiting for the
    /// dispatcher to stop.
    /// </summary>
    static void OnTerminate()
    {
      if (!IsTerminating)
      {
        Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        IsTerminating = true;
      }
    }

    public virtual void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
    }

    protected static Dispatcher Dispatcher { get; private set; }
    protected static bool IsTerminating { get; private set; }
  }
}
