/*
 * Map layer that keeps its source information and, when built from a map, that map, and disposes
 * both under a viewport lock when the layer is disposed.
 */
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using SolviZa;

namespace iXFlight.FlightManagement.Common.TerralensExtended
{
    sealed class IXMapLayer : MapLayer
    {
        private bool _disposed;

        public IXMapLayer(MapSource mapSource) : base(mapSource)
        {
            SourceInformation = mapSource.SourceInformation;
        }
        /// <summary>
        /// Only this constructor sets Map; with the source constructor Map stays null and Dispose
        /// skips it.
        /// </summary>
        public IXMapLayer(Map map)
        {
            add(map);
            SourceInformation = map.Source.SourceInformation;
            this.Map = map;
        }

        public MapSourceInfo SourceInformation { get; }
        public Map Map { get; }
        public bool IsActive { get; set; }
        protected override void Dispose(bool disposing)
        {
            if (_disposed) { return; }
            if (disposing)
            {
                using (new IXViewPortLock())
                {
                    SourceInformation?.Dispose();
                    Map?.Dispose();
                }
            }
            _disposed = true;

            base.Dispose(disposing); // Call base class implementation.
        }
    }
}
