using System;
using System.Collections.Generic;
using System.IO;
using iXFlight.UiDevice.DeviceStatusItems;
using P1Infrastructure.Logging;
using AppEngine.Contract;
using iXFlight.UiDevice.Charts;
using iXFlight.EventGroups;
#nullable enable

namespace iXFlight.UiDevice
{
    /// <summary>
    /// Internal class for managing camera temperature values.
    /// </summary>
    /// <remarks>Last Updated: 01/21/2025</remarks>
    internal class CameraTemperatures
    {
        #region Fields
        /// <summary>List of device status items.</summary>
        private readonly List<DeviceStatusItemBase> _items;
        /// <summary>Reference to the camera.</summary>
        private readonly IAppCamera _camera;
        /// <summary>Sensor temp status item.</summary>
        private DeviceStatusItemWithContent? _sensorTemp;
        /// <summary>Lens temp status item.</summary>
        private DeviceStatusItemWithContent? _shutterTemp;
        /// <summary>Sensor temp status item for the slave sensor.</summary>
        private DeviceStatusItemWithContent? _sensorTempSlave;
        /// <summary>Lens temp status item for the slave lens.</summary>
        private DeviceStatusItemWithContent? _shutterTempSlave;
        /// <summary>Chart over time temp status item.</summary>
        private DeviceStatusItemWithContent? _chartItem;
        /// <summary>Chart over time temp status item for the slave camera.</summary>
        private DeviceStatusItemWithContent? _chartItemSlave;
        /// <summary>Reference to the temps chart item.</summary>
        private readonly TemperatureChartViewModel _tempChart;
        /// <summary>Reference to the temps chart item.</summary>
        private readonly TemperatureChartViewModel? _tempChartSlave;
        /// <summary>Reference to the temps log.</summary>
        private ExifApplicationLog? _tempLog;
        /// <summary>Camera settings event group for this camera.</summary>
        private readonly CameraSettingsEventGroup _cameraSettingsEventGroup;
        /// <summary>Reference to the flight view event group.</summary>
        private readonly FlightViewEventGroup _flightViewEventGroup;

        #endregion

        private enum EventId
        {
            kProjectLoaded = 1
        }

        /// <summary>Initializes a new instance of the <see cref="CameraTemperatures"/>.</summary>
        /// <param name="camera">Reference to the camera</param>
        /// <param name="cameraSettingsEventGroup">Camera settings event group for this camera.</param>
        /// <param name="flightViewEventGroup">Reference to the FlightView event group.</param>
        /// <param name="header">Camera header device status item</param>
        /// <param name="sensorTemp">Sensor temp device status item</param>
        /// <param name="sensorTempSlave">Sensor temp device status item for Slave difsson lens</param>
        /// <param name="shutterTemp">Lens temp device status item</param>
        /// <param name="shutterTempSlave">Lens temp device status item for Slave difsson lens</param>
        /// <param name="chartItem">Chart over time temp device status item</param>
        /// <param name="chartItemSlave">Chart over time temp device status item for Slave difsson lens</param>
        /// <param name="tempChart">Reference to the temps chart object</param>
        /// <param name="tempChartSlave">Reference to the temps chart object for Slave difsson lens</param>
        /// <remarks>UPDATED: 12/20/2024</remarks>
        public CameraTemperatures(IAppCamera camera, CameraSettingsEventGroup cameraSettingsEventGroup, FlightViewEventGroup flightViewEventGroup, DeviceStatusItemText header, DeviceStatusItemWithContent sensorTemp,
            DeviceStatusItemWithContent? sensorTempSlave, DeviceStatusItemWithContent shutterTemp, DeviceStatusItemWithContent? shutterTempSlave, DeviceStatusItemWithContent chartItem,
            DeviceStatusItemWithContent? chartItemSlave, TemperatureChartViewModel tempChart, TemperatureChartViewModel? tempChartSlave)
        {
            // The first four items are always present; the right-hand items are only added when
            // they are not null.
            _items = new List<DeviceStatusItemBase>
            {
                header,
                sensorTemp,
                shutterTemp,
                chartItem,
            };
            // this array will allow me to ignore nulls for mono camera slave items.
            var slaveItems = new List<DeviceStatusItemBase?>
            {
                sensorTempSlave,
                shutterTempSlave,
                chartItemSlave,
            };
            foreach (var item in slaveItems)
            {
                if (item != null)
                {
                    _items.Add(item);
                }
            }
            _sensorTemp = sensorTemp;
            _sensorTempSlave = sensorTempSlave;
            _shutterTemp = shutterTemp;
            _shutterTempSlave = shutterTempSlave;
            _chartItem = chartItem;
            _chartItemSlave = chartItemSlave;
            _tempChart = tempChart;
            _tempChartSlave = tempChartSlave;
            _flightViewEventGroup = flightViewEventGroup;
            _cameraSettingsEventGroup = cameraSettingsEventGroup;
            _camera = camera;
            // If the project is loaded, create the temperature log.
            if (flightViewEventGroup.IsProjectLoaded.Data)
            {
                CreateNewTemperaturesLog();
            }
        }

        /// <summary>Creates a new temperature log using the capture settings.</summary>
        /// <remarks>UPDATED: 01/21/2025</remarks>
        private void CreateNewTemperaturesLog()
        {
            //! Make sure any time or orientation changes (GP/Custom) are performed before generating the log path
            _ = _cameraSettingsEventGroup.FullCaptureFolder(_cameraSettingsEventGroup.BaseCaptureFolder);
            var orientation = _cameraSettingsEventGroup.UniqueOrientationName;
            // The resulting path is MissionFolder\Cameras\<orientation>, and it is created if it
            // does not already exist.
            var cameraMissionPath = Path.Combine(((App)System.Windows.Application.Current).MissionFolder,
                "Cameras", orientation);
            Directory.CreateDirectory(cameraMissionPath);
            // Log the temperatures to file.
            var cameraKey = _camera.Serial.Value.Raw;
            // The serial becomes part of a file name, so every character that is invalid in a file
            // name is replaced with an underscore.
            var invalidChars = Path.GetInvalidFileNameChars();
            foreach (var invalidChar in invalidChars)
                cameraKey = cameraKey.Replace(invalidChar, '_');

            _tempLog = new ExifApplicationLog($"TemperatureLog-{orientation}", cameraMissionPath,
                $"{cameraKey}_TemperaturesLog.csv",
                "Current Time,Sensor Temp,Shutter Temp,Altitude (meters),Reason");
        }

        /// <summary>
        /// Handles a change in the project loaded state.
        /// </summary>
        /// <remarks>CREATED: 10/17/2024</remarks>
        public void OnProjectLoaded()
        {
            if (_flightViewEventGroup.IsProjectLoaded.Data)
            {
                CreateNewTemperaturesLog();
            }
            else // Project is closed
            {
                // This assumes a log exists; closing a project while none was ever created throws
                // a NullReferenceException here.
                ExifApplicationLog.Terminate(_tempLog!.LogFilePath);
                _tempLog = null;
            }
        }

        /// <summary>Updates the temperature values and logs the outcome.</summary>
        /// <param name="reason">Reason why we've performed the temperature read.</param>
        /// <remarks>UPDATED 01/21/2025</remarks>
        public void UpdateTemps(string reason)
        {
            try
            {
                // If either read throws, nothing is updated for this tick and the error is only
                // logged.
                var sensorTemp = _camera.SensorTemperature.Value.Raw;
                var shutterTemp = _camera.ShutterTemperature.Value.Raw;

                // Update the device status text items.
                var sensorLegend = _sensorTemp?.Content as ChartLegendViewModel;
                var shutterLegend= _shutterTemp?.Content as ChartLegendViewModel;
                // The display shows one decimal place, while the CSV logs two.
                sensorLegend!.Text = $"{sensorTemp:F1}°";
                shutterLegend!.Text = $"{shutterTemp:F1}°";

                // Update the chart item.
                _tempChart.UpdateTemps(sensorTemp,shutterTemp);

                // Log it.
                var time = DateTime.Now.ToString("HH:mm:ss.fff");
                // The same time and altitude are passed on to the right-hand row, so both heads
                // share one timestamp in the log.
                var alt = _flightViewEventGroup.OwnShipElevation.Data;
                // While no project is loaded, the readings are still displayed and charted but are
                // not written to any file.
                _tempLog?.LogInformation($"{time},{sensorTemp:F2},{shutterTemp:F2},{alt},{reason}");

                // Multihead update.
                if (_camera.TryGetMultiHeadCamera(out var multiheadCamera))
                {
                    // The "(Slave)" suffix in the Reason column separates the right-hand row from
                    // the main row.
                    UpdateSlaveTemps($"{reason} (Slave)", multiheadCamera, time, alt);
                }
            }
            catch (Exception error)
            {
                // Catching here keeps a single bad camera from stopping the update loop for the
                // other cameras.
                Logger.LogError($"CameraTemperatures: failed updating temperatures. {error.Message}");
            }
        }

        /// <summary>Updates the Slave sensor temps and logs the outcome</summary>
        /// <param name="reason">Reason why we've performed the temperature read.</param>
        /// <param name="multiheadCamera">multiheadCamera slave.</param>
        /// <param name="time">Time string</param>
        /// <param name="alt">elevation</param>
        /// <remarks>UPDATED: 06/09/2020</remarks>
        private void UpdateSlaveTemps(string reason, IMultiHeadCamera multiheadCamera, string time, double alt)
        {
            // This is only reached for multihead cameras, whose right-hand items were created when
            // the camera opened.
            var sensorTemp = multiheadCamera.SensorTemperatureSlave.Value.Raw;
            var shutterTemp = multiheadCamera.ShutterTemperatureSlave.Value.Raw;

            // Update the device status text items.
            var sensorLegend = _sensorTempSlave!.Content as ChartLegendViewModel;
            var shutterLegend = _shutterTempSlave!.Content as ChartLegendViewModel;
            sensorLegend!.Text = $"{sensorTemp:F1}°";
            shutterLegend!.Text = $"{shutterTemp:F1}°";

            // Update the chart item.
            _tempChartSlave?.UpdateTemps(sensorTemp, shutterTemp);

            // Log it.
            _tempLog?.LogInformation($"{time},{sensorTemp:F2},{shutterTemp:F2},{alt},{reason}");
        }

        /// <summary>Updates the chart to show a flight line start.</summary>
        /// <remarks>CREATED: 07/12/2019</remarks>
        public void UpdateLineStart()
        {
            // Only the main chart gets the line-start marker; the right-hand chart gets none.
            _tempChart.AddLineStart();
        }

        /// <summary>Removes all the device status text objects from the provided list.</summary>
        public void RemoveAllLines(Action<DeviceStatusItemBase> runBeforeRemove)
        {
            // The callback runs for each item before the references are cleared, so the caller can
            // remove them from the UI.
            foreach (var item in _items)
            {
                runBeforeRemove.Invoke(item);
            }

            _sensorTemp = null;
            _sensorTempSlave = null;
            _shutterTemp = null;
            _shutterTempSlave = null;
            _chartItem = null;
            _chartItemSlave = null;
            // After this the object holds no items, and a later UpdateTemps throws inside its try
            // block and only logs an error.
            _items.Clear();
        }
    }
}
