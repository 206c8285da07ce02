/*
 * Keeps one message listener per open camera and raises a popup for each non-empty camera message.
 * The capture engine calls OnCameraOpened and OnCameraClosed, which add or remove a listener keyed
 * by the camera serial. Each listener follows its camera's message property and gives the popup a
 * callback that selects index 0 on the camera's Acknowledge property unless that property is
 * read-only.
 */
using AppEngine.Contract;
using CaptureEngine.Contract;
using EngineUtils;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace iXFlight.CamerasMessages
{
	internal class CamerasMessagesListener : IOpenCameraObserver, IDisposable
	{
		private Dictionary<string, CameraMessegeListener> _listeners;

		public CamerasMessagesListener(EventGroups.CaptureEngineEvents captureEngineEvents)
		{
			_listeners = new Dictionary<string, CameraMessegeListener>();
			// Both callbacks are assigned before subscribing, so they exist once the event source
			// can call them. A second open for the same serial makes Dictionary.Add throw, while
			// closing an unknown serial does nothing.
			OnCameraOpened = (camera) =>
			{
				_listeners.Add(camera.Serial.Value.Raw, new CameraMessegeListener(camera));
			};
			OnCameraClosed = (camera, wasRemoved) =>
			{
				_listeners.Remove(camera.Serial.Value.Raw);
			};
			captureEngineEvents.SubscribeForCameraOpened(this);
		}

		public Action<IAppCamera> OnCameraOpened
		{
			get;
		}

		public Action<IAppCamera, bool> OnCameraClosed
		{
			get;
		}

		public void Dispose()
		{
			_listeners.Clear();
		}
		internal class CameraMessegeListener
		{
			private readonly WeakReference<IAppCamera> _camera;

			public CameraMessegeListener(IAppCamera camera)
			{
				void OnMessage(ICameraProperty<string> message, CameraMessegeListener b, PropertyChangedEventArgs args)
				{
					if (message.IsEnabled && args.PropertyName == "Value")
					{
						b.OnNewCameraMessage(message.Value.Raw);
					}
				}

				Logger.LogDebug($"CameraMessegeListener: new listener for {camera.Serial.Value.Raw}");
				_camera = new WeakReference<IAppCamera>(camera);
				WeakEventHandler.PropertyChanged<ICameraProperty<string>, CameraMessegeListener>(camera.Message, this,
					OnMessage);
				// Runs once by hand so that a message already present when the camera opens is
				// handled straight away.
				OnMessage(camera.Message, this, new PropertyChangedEventArgs("Value"));
			}

			private void OnNewCameraMessage(string message)
			{
				if (_camera.TryGetTarget(out var cam))
				{
					Logger.LogInformation($"CameraMessage: {cam.Serial.Value.Raw} - {(message == "" ? "Empty Message - No popup" : message)}");
					if (message != "")
					{
						PopupMessage.ShowOK(cam.Serial.Value.Raw ?? "", message, () =>
						{
							if (cam.Acknowledge.IsReadOnly) return;
							cam.Acknowledge.Select(0);
						});
					}
				}
			}
		}
	}
}
