/*
 * Computes the ground footprint of a camera image by placing a 3D camera at the image position in
 * an offscreen terrain viewport and reading where the sensor corners hit the terrain.
 * CalcFootprintCorners drives the sequence under _lock: it rebuilds the viewport periodically,
 * sets the camera pose, sizes the viewport to the sensor, samples the corners and center,
 * validates them, then tests the footprint against the ROI polygons. The camera orientation
 * multiplies the platform's rotation matrix by the camera's installation rotation and converts the
 * product back to Euler angles. ROI polygons sit behind a separate _lockRoi, so ROI edits can
 * proceed while a footprint is rendering. The elevation source setter swaps the terrain layer, and
 * the viewport is created lazily on first access.
 */
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Angle = SolviZa.Angle;

namespace VelvaTo.FlightManagement.TerralensExtension
{
    using SolviZa;

    //https://github.com/midaro/Geospatial-API/blob/master/doc/Examples/getting_irregular_geometries.md
    public class FootPrintCalculator
    {
        #region Singleton

        /// <summary>
        /// Shared instance, created on first Instance access and dropped by DisposeInstance.
        /// </summary>
        private static FootPrintCalculator _instance;
        /// <summary>
        /// Terrain layer built from the elevation source; null until ElevationMapSource is set, and
        /// re-added whenever the viewport is rebuilt.
        /// </summary>
        private SolviZa.MapLayer _terrainMapLayer;
        /// <summary>
        /// ROI polygons, read and written only under _lockRoi; a footprint counts as in the ROI if
        /// it intersects any of them.
        /// </summary>
        private readonly List<GeoPolygon> _roiPolygons;
        private Viewport3D _viewport;
        /// <summary>
        /// Calculations since the viewport was last rebuilt; incremented and reset only under
        /// _lock.
        /// </summary>
        private static int _count;
        /// <summary>
        /// Guards the viewport, its camera, the terrain layer and the counter.
        /// </summary>
        private readonly object _lock = new object();
        private readonly object _lockRoi = new object();
        /// <summary>
        /// Rebuild interval: starting from 0, the 3001st call makes _count 3001, which exceeds
        /// 3000, so the viewport is rebuilt and the count returns to 0.
        /// </summary>
        private readonly int _kRefreshViewportThreshold = 3000;

        /// <summary>
        /// Private, so instances are obtained only through Instance.
        /// </summary>
        private FootPrintCalculator()
        {
            _roiPolygons = new List<GeoPolygon>();
        }

        #endregion



        /// <summary>
        /// Returns the four ground corners in screen order top-left, top-right, bottom-right,
        /// bottom-left, and sets drapeCenter to the terrain point under the screen center. The
        /// incoming drapeCenter is always overwritten, even when null is returned with isInROI
        /// false because a corner failed validation.
        /// </summary>
        public List<GeoPoint> CalcFootprintCorners(Position imagePosition, CameraConfiguration cameraConfiguration, ref GeoPoint drapeCenter, out bool isInROI)
        {
            lock(_lock)
            {
                _count++;

                // release memory
                if (_count > _kRefreshViewportThreshold)
                {
                    // The rebuild re-adds the terrain layer, so elevation data survives the
                    // refresh.
                    InitViewport();
                    _count = 0;
                }

                // A fresh camera is set before sizing and sampling, because the terrain lookups
                // read the camera pose.
                InitViewportCamera(imagePosition, cameraConfiguration);

                (int width, int height) = MatchViewportSizeAndCameraSensor(cameraConfiguration.HwCameraConfiguration);

                // Sampling at x = width and y = height works because the viewport is one pixel
                // larger than these values.
                List<GeoPoint3D> list = ExtractGeoPointsFromViewport(width, height, out drapeCenter);

                if (!ValidatePoints(list, imagePosition))
                {
                    isInROI = false;
                    return null;
                }

                // Altitudes are dropped; both the result and the ROI test use 2D points only.
                var ret = list.Select(p => p.GeoPoint2D).ToList();
                CheckIfIsInRoi(ret, out isInROI);

                return ret;
            }
        }

        /// <summary>
        /// The lock is re-entrant, so calling this from CalcFootprintCorners, which already holds
        /// _lock, does not block.
        /// </summary>
        private void InitViewport()
        {
            lock (_lock)
            {
                // Clears and disposes the old viewport before it is replaced.
                if (_viewport != null)
                {
                    _viewport.clear();
                    _viewport.Dispose();
                }

                _viewport = new Viewport3D(new OpenGLOffscreenRenderer());
                // _viewport is already assigned at this point, so the Viewport getter returns it
                // without recursing into this method. The starting size is replaced by the sensor
                // size in MatchViewportSizeAndCameraSensor.
                Viewport.onSize(100, 100);
                
                // Terrain is attached only once an elevation source has been set.
                if (_terrainMapLayer is not null)
                {
                    Viewport.update();
                    Viewport.add(_terrainMapLayer);
                }

                Viewport.update();
            }
        }

        /// <summary>
        /// Field of view comes from the hardware configuration in degrees. The orientation is the
        /// platform attitude combined with the camera mounting.
        /// </summary>
        private void InitViewportCamera(Position imagePosition, CameraConfiguration cameraConfiguration)
        {
            Camera3D camera = new Camera3D();
            Viewport.Camera = camera;
            camera.ViewPosition = ConvertPositionToGeoPoint3D(imagePosition);
            camera.FieldOfViewX = new DegreeAngle(cameraConfiguration.HwCameraConfiguration.Fov.WidthDegree);
            camera.FieldOfViewY = new DegreeAngle(cameraConfiguration.HwCameraConfiguration.Fov.HeightDegree);
            (Angle yaw, Angle pitch, Angle roll) = GetRotatedYawPitchRoll(imagePosition, cameraConfiguration);
            camera.Orientation = new Orientation3D(yaw, pitch, roll);
        }
        
        /// <summary>
        /// Sensor millimetres are rounded and used directly as pixel counts, so 35.9 x 23.9 becomes
        /// 36 x 24 and the viewport 37 x 25, where pixels 0..36 and 0..24 exist. The viewport is
        /// resized only when its size changes, but it is always updated.
        /// </summary>
        private (int width, int height) MatchViewportSizeAndCameraSensor(HwCameraConfiguration cameraConfiguration)
        {
            int width = (int)Math.Round(cameraConfiguration.Sensor.WidthMm);
            int height = (int)Math.Round(cameraConfiguration.Sensor.HeightMm);

            int viewportWidth = width + 1; // adding 1 to 'fix' missing screen points
            int viewportHeight = height + 1;
            if (Viewport.getWidth() != viewportWidth || Viewport.getHeight() != viewportHeight)
            {
                Viewport.onSize(viewportWidth, viewportHeight);
            }
            Viewport.update();
            // Returns the unpadded size, so the far corners fall on the last pixel row and column.
            return (width, height);
        }

        /// <summary>
        /// Latitude and longitude are read as degrees and altitude as metres.
        /// </summary>
        private GeoPoint3D ConvertPositionToGeoPoint3D(Position position)
        {
            Angle latitude = new DegreeAngle(position.Latitude);
            Angle longitude = new DegreeAngle(position.Longitude);
            WorldDistance altitude = new Meter(position.Altitude);
            return new GeoPoint3D(latitude, longitude, altitude);
        }

        /// <summary>
        /// The vertex order of the list defines the footprint polygon. The center uses integer
        /// division, so a width of 37 gives x = 18.
        /// </summary>
        private List<GeoPoint3D> ExtractGeoPointsFromViewport(int width, int height, out GeoPoint drapeCenter)
        {
            List<GeoPoint3D> list = new List<GeoPoint3D>();

            // drapeCenter is set before the corners are read, even if the corners later fail
            // validation.
            drapeCenter = Viewport.getGeoPointAtTerrain(new ScreenPoint(width / 2, height / 2)).GeoPoint2D;
            list.Add(Viewport.getGeoPointAtTerrain(new ScreenPoint(0, 0)));
            list.Add(Viewport.getGeoPointAtTerrain(new ScreenPoint(width, 0)));
            list.Add(Viewport.getGeoPointAtTerrain(new ScreenPoint(width, height)));
            list.Add(Viewport.getGeoPointAtTerrain(new ScreenPoint(0, height)));
            return list;
        }

        /// <summary>
        /// Platform pitch and roll are negated before the matrix is built; platform yaw and all
        /// installation angles are used as given. The product platform × mounting applies the
        /// camera mounting within the platform frame.
        /// </summary>
        private (Angle yaw, Angle pitch, Angle roll) GetRotatedYawPitchRoll(Position imagePosition, CameraConfiguration cameraConfiguration)
        {
            Helper.RotationMatrix rotationMatrix = Helper.yawPitchRollToMatrix(
                (new DegreeAngle(imagePosition.Yaw)).Radians,
                (new DegreeAngle(-imagePosition.Pitch)).Radians,
                (new DegreeAngle(-imagePosition.Roll)).Radians);
            (Angle cameraYawAngle, Angle cameraPitchAngle, Angle cameraRollAngle) = GetCameraInstallationAngles(cameraConfiguration);
            Helper.RotationMatrix cameraRotationMatrix = Helper.yawPitchRollToMatrix(cameraYawAngle.Radians, cameraPitchAngle.Radians, cameraRollAngle.Radians);
            Helper.RotationMatrix mat = Helper.MultiplyRotationMatrix(rotationMatrix, cameraRotationMatrix);
            return ExtractAnglesFromMatrix(mat, imagePosition);
        }

        /// <summary>
        /// Inverts yawPitchRollToMatrix, where r31 = -sin(pitch): r31 = -0.5 gives pitch =
        /// asin(0.5) = 30°. Because asin returns a value in (-90°, 90°), cos_theta1 is positive, so
        /// dividing by it keeps the atan2 quadrants unchanged.
        /// </summary>
        private (Angle yaw, Angle pitch, Angle roll) ExtractAnglesFromMatrix(Helper.RotationMatrix mat, Position imagePosition)
        {
            Angle yawAngle, pitchAngle, rollAngle;
            // https://en.wikipedia.org/wiki/Euler_angles
            if (mat.r31 != 1 && mat.r31 != -1)
            {
                double theta1 = -Math.Asin(mat.r31);
                double cos_theta1 = Math.Cos(theta1);
                rollAngle = new Angle(Math.Atan2(mat.r32 / cos_theta1, mat.r33 / cos_theta1));
                pitchAngle = new Angle(theta1);
                yawAngle = new Angle(Math.Atan2(mat.r21 / cos_theta1, mat.r11 / cos_theta1));
            }
            else
            {
                // At r31 = ±1 the cosine of pitch is 0, and yaw and roll cannot be separated. Yaw
                // is pinned to the platform yaw and roll takes the remaining rotation, with pitch
                // set to +90° when r31 = -1 and -90° otherwise.
                if (mat.r31 == -1)
                {
                    // Yaw is converted from degrees to radians, as elsewhere.
                    double  yaw = new DegreeAngle(imagePosition.Yaw).Radians;
                    yawAngle = new Angle(yaw);
                    pitchAngle = new Angle(Math.PI / 2);
                    rollAngle = new Angle(yaw + Math.Atan2(mat.r12, mat.r13));
                }
                else
                {
                    double  yaw = new DegreeAngle(imagePosition.Yaw).Radians;
                    yawAngle = new Angle(yaw);
                    pitchAngle = new Angle(-Math.PI / 2);
                    rollAngle = new Angle(-yaw + Math.Atan2(-mat.r12, -mat.r13));
                }
            }

            return (yawAngle, pitchAngle, rollAngle);
        }

        /// <summary>
        /// Installation angles are read in degrees and returned in yaw, pitch, roll order.
        /// </summary>
        private (Angle yaw, Angle pitch, Angle roll) GetCameraInstallationAngles(CameraConfiguration cameraConfiguration)
        {
            Angle pitch = new DegreeAngle(cameraConfiguration.Pitch);
            Angle yaw = new DegreeAngle(cameraConfiguration.Yaw);
            Angle roll = new DegreeAngle(cameraConfiguration.Roll);

            return (yaw, pitch, roll);
        }


        /// <summary>
        /// A single corner whose latitude or longitude equals exactly -1.0 radians rejects the
        /// whole footprint.
        /// </summary>
        private bool ValidatePoints(IList<GeoPoint3D> list, Position imagePosition)
        {
            foreach (var item in list)
            {
                if (item.Latitude.Radians == -1.0 || item.Longitude.Radians == -1.0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// isInROI stays false when there are no ROIs or no ROI intersects. The loop stops at the
        /// first intersecting ROI. An exception for one ROI is logged, and the remaining ROIs are
        /// still tested.
        /// </summary>
        public void CheckIfIsInRoi(List<GeoPoint> points, out bool isInROI)
        {
            // Takes _lockRoi so the ROI list cannot change while this loop runs.
            lock(_lockRoi)
            {
                isInROI = false;

                if(_roiPolygons == null || !_roiPolygons.Any())
                    return;

                foreach(GeoPolygon geoPolygon in _roiPolygons)
                {
                    try
                    {
                        if(PrimitiveIntersection.isIntersecting(geoPolygon, new GeoPolygon(points)))
                        {
                            isInROI = true;
                            return;
                        }
                    }
                    catch(Exception e)
                    {
                        Logger.LogWarning($"FootPrintCalculator error: {e.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Duplicates are allowed, and the same polygon may be added twice.
        /// </summary>
        public void AddRoiPolygon(GeoPolygon geoPolygon)
        {
            lock (_lockRoi)
            {
                _roiPolygons.Add(geoPolygon);
            }
        }

        /// <summary>
        /// Removes only the first equal entry; an absent polygon leaves the list unchanged.
        /// </summary>
        public void RemoveRoiPolygon(GeoPolygon geoPolygon)
        {
            lock (_lockRoi)
            {
                try
                {
                    _roiPolygons.Remove(geoPolygon);
                }
                catch (Exception e)
                {
                    Logger.LogDebug("FootprintCalculator: failed removing ROi from list. " + e.Message);
                }
            }
        }

        /// <summary>
        /// Afterwards every footprint reports isInROI false.
        /// </summary>
        public void ClearRoiPolygons()
        {
            lock (_lockRoi)
            {
                _roiPolygons.Clear();
            }
        }

        /// <summary>
        /// After DisposeInstance, the next access builds a new calculator with no ROIs, no terrain
        /// layer and a new viewport.
        /// </summary>
        public static FootPrintCalculator Instance => _instance ??= new FootPrintCalculator();

        public static void DisposeInstance()
        {
            _instance = null;
        }

        #region Helper Class

        private static class Helper
        {
            /// <summary>
            /// Builds Rz(yaw)·Ry(pitch)·Rx(roll) from radians; all-zero angles give the identity
            /// matrix.
            /// </summary>
            public static RotationMatrix yawPitchRollToMatrix(double yawRadians, double pitchRadians, double rollRadians)
            {
                // https://en.wikipedia.org/wiki/Rotation_matrix#Conversion_from_and_to_axis–angle
                double sin_r = Math.Sin(rollRadians);
                double cos_r = Math.Cos(rollRadians);
                double sin_p = Math.Sin(pitchRadians);
                double cos_p = Math.Cos(pitchRadians);
                double sin_y = Math.Sin(yawRadians);
                double cos_y = Math.Cos(yawRadians);

                return new RotationMatrix()
                {
                    r11 = cos_p * cos_y,
                    r12 = sin_r * sin_p * cos_y - cos_r * sin_y,
                    r13 = sin_r * sin_y + cos_r * sin_p * cos_y,
                    r21 = cos_p * sin_y,
                    r22 = cos_r * cos_y + sin_r * sin_p * sin_y,
                    r23 = cos_r * sin_p * sin_y - sin_r * cos_y,
                    r31 = -sin_p,
                    r32 = sin_r * cos_p,
                    r33 = cos_r * cos_p
                };
            }

            

            /// <summary>
            /// Standard 3x3 product mat1·mat2; swapping the arguments generally gives a different
            /// rotation.
            /// </summary>
            public static RotationMatrix MultiplyRotationMatrix(RotationMatrix mat1, RotationMatrix mat2)
            {
                return new RotationMatrix()
                {
                    r11 = mat1.r11 * mat2.r11 + mat1.r12 * mat2.r21 + mat1.r13 * mat2.r31,
                    r12 = mat1.r11 * mat2.r12 + mat1.r12 * mat2.r22 + mat1.r13 * mat2.r32,
                    r13 = mat1.r11 * mat2.r13 + mat1.r12 * mat2.r23 + mat1.r13 * mat2.r33,
                    r21 = mat1.r21 * mat2.r11 + mat1.r22 * mat2.r21 + mat1.r23 * mat2.r31,
                    r22 = mat1.r21 * mat2.r12 + mat1.r22 * mat2.r22 + mat1.r23 * mat2.r32,
                    r23 = mat1.r21 * mat2.r13 + mat1.r22 * mat2.r23 + mat1.r23 * mat2.r33,
                    r31 = mat1.r31 * mat2.r11 + mat1.r32 * mat2.r21 + mat1.r33 * mat2.r31,
                    r32 = mat1.r31 * mat2.r12 + mat1.r32 * mat2.r22 + mat1.r33 * mat2.r32,
                    r33 = mat1.r31 * mat2.r13 + mat1.r32 * mat2.r23 + mat1.r33 * mat2.r33
                };
            }

            /// <summary>
            /// Field rRC holds the entry at row R, column C.
            /// </summary>
            public sealed class RotationMatrix
            {
                public double r11;
                public double r12;
                public double r13;
                public double r21;
                public double r22;
                public double r23;
                public double r31;
                public double r32;
                public double r33;
            }
        }

        #endregion

        /// <summary>
        /// Write-only. A null value is ignored, so the current terrain stays in place. Otherwise
        /// the old layer is removed and disposed, and a new terrain layer on the given source is
        /// added, all under _lock so a calculation never sees a half-swapped layer.
        /// </summary>
        public MapSource ElevationMapSource
        {
            set
            {
                if(value is not null)
                {
                    lock (_lock)
                    {
                        if (_terrainMapLayer is not null)
                        {
                            Viewport.remove(_terrainMapLayer);
                            _terrainMapLayer.Dispose();
                        }
                        var terrain = new Terrain();
                        terrain.Source = value;
                        _terrainMapLayer = new MapLayer();
                        _terrainMapLayer.add(terrain);
                        Viewport.update();
                        Viewport.add(_terrainMapLayer);
                        Logger.LogDebug("FootPrintCalculator: using " + value.SourceInformation.Title + " for elevation data");
                        Viewport.update();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the viewport on first use, including before any elevation source is set.
        /// </summary>
        private Viewport3D Viewport
        {
            get
            {
                if (_viewport == null)
                {
                    InitViewport();
                }
                return _viewport;
            }
        }
    }
}
