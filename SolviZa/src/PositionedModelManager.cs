/*
 * Adds spatial queries over the keyed model table: the model nearest a point, all models within a
 * distance, and all models inside an extent. Each query scans the table linearly, fetching models
 * by the integer keys 0 through Count minus 1, so models are expected to be stored under those
 * keys. Distances are ground ranges from getRangeAndBearing, with altitude ignored.
 */
using System;
using System.Collections.Generic;
namespace SolviZa
{
	public class PositionedModelManager : KeyedModelManager
	{
		public PositionedModel findNearest(PositionedModel geoModel)
		{
			PositionedModel result;
			// Delegates to the GeoPoint3D overload using the model's full position.
			result = findNearest(geoModel.Position3D);
			GC.KeepAlive(this);
			return result;
		}

		public PositionedModel findNearest(GeoPoint3D geoPoint3D)
		{
			int i;
			int num;
			PositionedModel ret;
			WorldDistance range;
			WorldDistance smallestRange;
			PositionedModel geoModel;
			smallestRange = new Meter(0.0);
			ret = (PositionedModel)null;
			i = 0;
			// An empty table returns null.
			if (0 < objects.Count)
			{
				num = i;
				do
				{
					{
						geoModel = (PositionedModel)(objects[num]);
						// Only the 2D part of the query point is used, so altitude does not affect
						// the result.
						range = new PolarPoint(geoModel.Position.getRangeAndBearing(geoPoint3D.GeoPoint2D)).Range;
						// The null check forces the first model to be taken even though
						// smallestRange starts at zero. Because the test uses <=, the last one
						// scanned wins among equally distant models: for ranges of 30, 10 and 10
						// metres the third model is returned.
						if ((range.MeterValue <= smallestRange.MeterValue) || (ret == null))
						{
							ret = geoModel;
							smallestRange = range;
						}

						num = num + 1;
					}
				}
				while (num < objects.Count);
			}

			GC.KeepAlive(this);
			return ret;
		}

		public PositionedModel findNearest(GeoPoint geoPoint)
		{
			int i;
			int num;
			PositionedModel ret;
			WorldDistance range;
			WorldDistance smallestRange;
			PositionedModel geoModel;
			smallestRange = new Meter(0.0);
			ret = (PositionedModel)null;
			i = 0;
			if (0 < objects.Count)
			{
				num = i;
				do
				{
					{
						geoModel = (PositionedModel)(objects[num]);
						range = new PolarPoint(geoModel.Position.getRangeAndBearing(geoPoint)).Range;
						if ((range.MeterValue <= smallestRange.MeterValue) || (ret == null))
						{
							ret = geoModel;
							smallestRange = range;
						}

						num = num + 1;
					}
				}
				while (num < objects.Count);
			}

			GC.KeepAlive(this);
			return ret;
		}

		public List<PositionedModel> findInRange(PositionedModel geoModel, WorldDistance range)
		{
			List<PositionedModel> ret;
			ret = findInRange(geoModel.Position3D, range);
			GC.KeepAlive(this);
			return ret;
		}

		public List<PositionedModel> findInRange(GeoPoint3D geoPoint3D, WorldDistance range)
		{
			int i;
			int num;
			List<PositionedModel> ret;
			PositionedModel geoModel;
			ret = new List<PositionedModel>();
			i = 0;
			if (0 < objects.Count)
			{
				num = i;
				do
				{
					{
						geoModel = (PositionedModel)(objects[num]);
						// The range test is inclusive, so a model exactly at the given distance is
						// included.
						if (new PolarPoint(geoModel.Position.getRangeAndBearing(geoPoint3D.GeoPoint2D)).Range.MeterValue <=
						    range.MeterValue)
							ret.Add(geoModel);
						num = num + 1;
					}
				}
				while (num < objects.Count);
			}

			GC.KeepAlive(this);
			return ret;
		}

		public List<PositionedModel> findInRange(GeoPoint geoPoint, WorldDistance range)
		{
			int i;
			int num;
			List<PositionedModel> ret;
			PositionedModel geoModel;
			ret = new List<PositionedModel>();
			i = 0;
			if (0 < objects.Count)
			{
				num = i;
				do
				{
					{
						geoModel = (PositionedModel)(objects[num]);
						if (new PolarPoint(geoModel.Position.getRangeAndBearing(geoPoint)).Range.MeterValue <= range
						    .MeterValue)
							ret.Add(geoModel);
						num = num + 1;
					}
				}
				while (num < objects.Count);
			}

			GC.KeepAlive(this);
			return ret;
		}

		public List<PositionedModel> findInExtent(GeoExtent extent)
		{
			int i;
			int num;
			List<PositionedModel> ret;
			PositionedModel geoModel;
			ret = new List<PositionedModel>();
			i = 0;
			if (0 < objects.Count)
			{
				num = i;
				do
				{
					{
						geoModel = (PositionedModel)(objects[num]);
						// Containment is tested on the model's 2D position; an empty table gives
						// an empty list.
						if (extent.isPointContained(geoModel.Position3D.GeoPoint2D))
							ret.Add(geoModel);
						num = num + 1;
					}
				}
				while (num < objects.Count);
			}

			GC.KeepAlive(this);
			return ret;
		}
	}
}
