/*
 * Holds one closest-point-of-approach result: a separation distance, a time value, and the point
 * reached by each of two models. All four values are set once in the constructor and are exposed
 * only through getters, with no setters.
 */
using System.Security.Cryptography;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Security;

namespace SolviZa
{
    public class CPAData
    {
		private long time;
		private WorldDistance distance;
		private GeoPoint3D closestPointOfApproachFirstModel;
		private GeoPoint3D closestPointOfApproachSecondModel;
		public CPAData(WorldDistance distance, long time, GeoPoint3D cpaFirst, GeoPoint3D cpaSecond)
		{
			this.time = time;
			this.distance = distance;
			closestPointOfApproachFirstModel = cpaFirst;
			closestPointOfApproachSecondModel = cpaSecond;
		}
        
		public long getTime()
		{
			return time;
		}
		public WorldDistance getDistance()
		{
			return distance;
		}
		public GeoPoint3D getFirstModelCPA()
		{
			return closestPointOfApproachFirstModel;
		}
		public GeoPoint3D getSecondModelCPA()
		{
			return closestPointOfApproachSecondModel;
		}
	}
}
