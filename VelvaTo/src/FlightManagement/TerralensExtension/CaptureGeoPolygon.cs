/*
 * Extends a geo polygon with per-image data: an image ID fixed at construction, plus settable
 * flags for a bad mark and ROI membership, and the camera configuration used.
 */
using System.Collections.Generic;
using SolviZa;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;

namespace VelvaTo.FlightManagement.TerralensExtension
{
    public sealed class CaptureGeoPolygon : GeoPolygon
    {
        public CaptureGeoPolygon(List<GeoPoint> points, ulong imageID)
            : base(points)
        {
            ImageID = imageID;
        }

        public bool MarkedBad { get; set; }

        public CameraConfiguration CameraConfiguration { get; set; }

        public ulong ImageID { get; }

        public bool IsInROI { get; set; }
    }
}
