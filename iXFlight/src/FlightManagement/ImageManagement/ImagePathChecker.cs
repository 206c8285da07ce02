/*
 * Warns through popups when a configured image capture folder is missing or looks unsuitable. It
 * subscribes to changes of the master and slave base capture folders. At construction it checks
 * the master folder, and the slave only for a multi-head camera. Afterwards it rechecks a folder
 * whenever its event fires. The checks only show messages and change no setting. Dispose removes
 * both subscriptions using the keys returned by Subscribe.
 */
using System;
using System.IO;
using System.Windows.Threading;
using System.Text;
using P1Infrastructure.Logging;
using P1Infrastructure.DataEvents;

namespace iXFlight.FlightManagement.ImageManagement
{
	internal class ImagePathChecker : IDisposable, IDataEventHandler
	{
		/// <summary>
		/// Values start at 0 and serve as the client ids of the two subscriptions.
		/// </summary>
		private enum EventId
		{
			kMasterFolderEvent,
			kSlaveFolderEvent
		}

		private EventGroups.CameraSettingsEventGroup _cameraSettingsEventGroup;
		private DataEventDispatcher _dataEventDispatcher;

		private int _masterSubscriptionKey;
		private int _slaveSubscriptionKey;

		public ImagePathChecker(EventGroups.CameraSettingsEventGroup cameraSettingsEventGroup)
		{
			_cameraSettingsEventGroup = cameraSettingsEventGroup;
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Send);

			_masterSubscriptionKey = _cameraSettingsEventGroup.BaseCaptureFolder.Subscribe(_dataEventDispatcher, (int)EventId.kMasterFolderEvent);
			_slaveSubscriptionKey = _cameraSettingsEventGroup.BaseCaptureFolderSlave.Subscribe(_dataEventDispatcher, (int)EventId.kSlaveFolderEvent);

			FolderChanged(EventId.kMasterFolderEvent);

			// After construction, slave folder events are checked whatever IsMultiHeadCamera
			// holds.
			if (_cameraSettingsEventGroup.IsMultiHeadCamera.Data)
			{
				FolderChanged(EventId.kSlaveFolderEvent);
			}
		}

		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			switch ((EventId)clientId)
			{
				case EventId.kMasterFolderEvent:
					FolderChanged(EventId.kMasterFolderEvent);
					break;

				case EventId.kSlaveFolderEvent:
					FolderChanged(EventId.kSlaveFolderEvent);
					break;
			}
		}

		private void FolderChanged(EventId eventId)
		{
			string imageFilePath = "";

			switch (eventId)
			{
				case EventId.kMasterFolderEvent:
					// When a flight plan name is set, the path comes from FullCaptureFolder for
					// that base folder. Otherwise the base folder is checked as it is.
					if (_cameraSettingsEventGroup.FlightPlanName.Data != "")
					{
						imageFilePath = _cameraSettingsEventGroup.FullCaptureFolder(_cameraSettingsEventGroup.BaseCaptureFolder);
					} else
					{
						imageFilePath = _cameraSettingsEventGroup.BaseCaptureFolder.Data;
					}
					break;

				case EventId.kSlaveFolderEvent:
					if (_cameraSettingsEventGroup.FlightPlanName.Data != "")
					{
						imageFilePath = _cameraSettingsEventGroup.FullCaptureFolder(_cameraSettingsEventGroup.BaseCaptureFolderSlave);
					} else
					{
						imageFilePath = _cameraSettingsEventGroup.BaseCaptureFolderSlave.Data;
					}
					break;
			}

			// A missing folder does not stop the later checks, so one path can produce several
			// popups in a row.
			if (!Directory.Exists(imageFilePath))
			{
				StringBuilder errorMsgBuilder = new StringBuilder();
				errorMsgBuilder.AppendLine("Folder does not exist:");
				errorMsgBuilder.AppendLine();
				errorMsgBuilder.AppendLine(imageFilePath);
				errorMsgBuilder.AppendLine();
				PopupMessage.Show("Warning - Invalid Folder Name", errorMsgBuilder.ToString());
			}
			CheckImagePath(imageFilePath);
		}

		public void CheckImagePath(string folderName)
		{
			// ToUpper makes "c:\images" match as well as "C:\images".
			if (folderName.ToUpper().StartsWith("C:"))
			{
				StringBuilder errorMsgBuilder1 = new StringBuilder();
				errorMsgBuilder1.AppendLine("Folder for saving images should not be:");
				errorMsgBuilder1.AppendLine();
				errorMsgBuilder1.AppendLine(folderName);
				errorMsgBuilder1.AppendLine();
				errorMsgBuilder1.AppendLine("When the 'C'-drive is filled up,");
				errorMsgBuilder1.AppendLine("Windows stops working and could even crash.");
				PopupMessage.Show("Warning - Invalid Folder Name", errorMsgBuilder1.ToString());
			}

			// Test folder for invalid characters
			if ((folderName == null) || (folderName.Length <= 0) || (folderName.IndexOfAny(Path.GetInvalidPathChars()) >= 0))
			{
				// An empty path also reaches this popup. It has already failed Directory.Exists in
				// FolderChanged and will fail the drive test below, so it produces three popups.
				StringBuilder errorMsgBuilder2 = new StringBuilder();
				errorMsgBuilder2.AppendLine("Folder for saving images contains invalid characters:");
				errorMsgBuilder2.AppendLine();
				errorMsgBuilder2.AppendLine(folderName);
				errorMsgBuilder2.AppendLine();
				PopupMessage.Show("Warning - Invalid Folder Name", errorMsgBuilder2.ToString());
			}

			// Test folder for valid drive
			if (!Path.IsPathFullyQualified(folderName))
			{
				// IsPathFullyQualified rejects relative paths such as "Images\Run1" and
				// drive-relative ones such as "D:Images". "D:\Images" passes.
				StringBuilder errorMsgBuilder3 = new StringBuilder();
				errorMsgBuilder3.AppendLine("Folder for saving images should have a drive:");
				errorMsgBuilder3.AppendLine();
				errorMsgBuilder3.AppendLine(folderName);
				errorMsgBuilder3.AppendLine();
				PopupMessage.Show("Warning - Invalid Folder Name", errorMsgBuilder3.ToString());
			}
		}

		public void Dispose()
		{
			// The keys are the ones Subscribe returned in the constructor. After this, folder
			// changes no longer trigger checks.
			_cameraSettingsEventGroup.BaseCaptureFolder.Unsubscribe(_masterSubscriptionKey);
			_cameraSettingsEventGroup.BaseCaptureFolderSlave.Unsubscribe(_slaveSubscriptionKey);
		}
	}
}
