/*
 * Computes ranges, bearings, offsets, sampled routes, arrival times and closest points of approach
 * between positions on the earth, for three kinds of travel path. getRangeAndBearing (range and
 * bearing from two points) and getOffset (point from an origin, a bearing and a range) do the core
 * work, and the path, ETA and closest-approach methods are built on them. All earth dimensions
 * come from the shared static fields Module1.RTH, Module1.B_axis and Module1.ɑ.
 * setDefaultSpheroidModel writes those fields, so every later range or offset uses the new values,
 * and calls made before it use whatever the fields already hold.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{

	/// <summary>
	/// Every member is static, and instances carry no state, so the class works only as a holder
	/// for its methods.
	/// </summary>
	public class Navigation
	{
		/// <summary>
		/// Selects the formula used by getRangeAndBearing and getOffset. GreatCircle uses a sphere
		/// of radius Module1.RTH, RhumbLine uses a constant-bearing formula corrected with RTH and
		/// B_axis, and Geodesic iterates on an ellipsoid with flattening 1/Module1.ɑ. For any other
		/// value those methods return their default-constructed result.
		/// </summary>
		public enum TravelPath
		{
			GreatCircle = 0,
			RhumbLine = 1,
			Geodesic = 2
		}

		/// <summary>
		/// Determines a geographic path between the positions of two positioned models based on a given
		/// travel path and a given number of points along the route.
		/// </summary>
		/// <param name="origin"> The origin of the geographic path. </param>
		/// <param name="destination"> The destination of the geographic path. </param>
		/// <param name="travelPath"> The path connecting the positions. </param>
		/// <param name="numberOfRoutePoints"> The total number of point along the path (including the departure 
		/// and the arrival points). </param>
		/// <returns>
		/// The set of points representing the geographic path between the positions of both positioned models.
		/// If the number of route points is less than or equal to 2, or if the source and the destination are
		/// equal, then a list containing only the source and destination points is returned.
		/// </returns>
		public static List<GeoPoint3D> getGeographicPath(PositionedModel origin, PositionedModel destination, TravelPath travelPath, uint numberOfRoutePoints)
		{
			// Uses only each model's Position3D, so speed and heading have no effect on the route.
			return getGeographicPath(origin.Position3D, destination.Position3D, travelPath, numberOfRoutePoints);
		}

		/// <summary>
		/// Each interior point is an offset from the origin along the single origin-to-destination
		/// azimuth and elevation, at a growing fraction of the full range. Points are not chained
		/// one from the next. Example: with 5 route points the interior points lie at 0.25, 0.5 and
		/// 0.75 of the range, and the destination object itself is appended last.
		/// </summary>
		public static List<GeoPoint3D> getGeographicPath(GeoPoint3D origin, GeoPoint3D destination, TravelPath travelPath, uint numberOfRoutePoints)
		{
			// The capacity of 1 is only the starting size, and the list grows as points are added.
			List<GeoPoint3D> getGeographicPath = new List<GeoPoint3D>(1);
			getGeographicPath.Add(origin);
			// With 0, 1 or 2 requested points, or when origin == destination, the else branch
			// gives a two-entry list of origin and destination.
			if ((numberOfRoutePoints > 2) && !(origin == destination))
			{
				// Range and bearing are computed once, so every interior point shares one azimuth
				// taken at the origin.
				PolarPoint3D originToDestinationVector = Navigation.getRangeAndBearing(origin, destination, travelPath);
				WorldDistance rangeFactorToDestination = originToDestinationVector.Range;
				Angle azimuth = originToDestinationVector.Azimuth;
				Angle elevation = originToDestinationVector.Elevation;

				// There are numberOfRoutePoints − 1 equal intervals. For 5 points unitRange is
				// 0.25, and for 3 points it is 0.5.
				double unitRange = 1.0 / (numberOfRoutePoints - 1.0);
				// Get the middle points
				for (uint geographicPointCounter = 1; geographicPointCounter <= (numberOfRoutePoints - 1 - 1); geographicPointCounter++)
				{
					// The same PolarPoint3D object is overwritten on each pass, and only its range
					// changes.
					originToDestinationVector.setCoordinates(azimuth, new Meter(rangeFactorToDestination.MeterValue * (geographicPointCounter * unitRange)), elevation);
					GeoPoint3D middlePoint = Navigation.getOffset(origin, originToDestinationVector, travelPath);
					getGeographicPath.Add(middlePoint);
				} // geographicPointCounter
				getGeographicPath.Add(destination);
			}
			else
			{
				getGeographicPath.Add(destination);
			}

			return getGeographicPath;
		}

		/// <summary>
		/// Computes the Estimated Time of Arrival (ETA) of the moving positioned model to the destination position
		/// at the current time given the moving positioned model's horizontal speed.
		/// </summary>
		/// <param name="movingModel">The origin of the geographic path. </param>
		/// <param name="destinationPosition">The destination of the geographic path. </param>
		/// <param name="travelPath">The path connecting the positions. </param>
		/// <returns>
		/// The time of arrival in seconds to the destination position given the speed speed of the moving 
		/// positioned model. 
		/// If both position are egual the 0 is returned as well
		/// </returns>
		public static long getEstimatedTimeOfArrival(PositionedModel movingModel, GeoPoint3D destinationPosition, TravelPath travelPath)
		{
			// The result is the range from getRangeAndBearing divided by the horizontal speed.
			// Example: 10,000 m at 4 m/s gives 2500 s.
			long getEstimatedTimeOfArrival = 0;
			// Identical positions skip the range computation, so the result stays 0.
			if ((movingModel.Position3D != destinationPosition))
			{
				Speed horizontalSpeed = movingModel.HorizontalSpeed;
				PolarPoint3D RangeAndBearing = Navigation.getRangeAndBearing(movingModel.Position3D, destinationPosition, travelPath);
				WorldDistance RangeTo = RangeAndBearing.Range;

				// The result is whole seconds truncated toward zero. A zero horizontal speed
				// leaves the result at 0.
				if (horizontalSpeed.MetersPerSecondValue != 0)
					getEstimatedTimeOfArrival = (int) (RangeTo.MeterValue / horizontalSpeed.MetersPerSecondValue);
			}

			return getEstimatedTimeOfArrival;
		}

		/// <summary>
		/// Returns a CPAData built from the minimum distance, the time to closest approach in
		/// seconds, and the closest point of each model. RhumbLine uses flat north/east components.
		/// Every other path kind, Geodesic included, is worked as GreatCircle. Special cases return
		/// early: both models still, one still on the other's track, or both on the same great
		/// circle. Otherwise the time is found in a gnomonic plane. The shared tail then moves each
		/// model by speed × time along its bearing and measures the distance between the two
		/// results.
		/// </summary>
		public static CPAData getClosestPointOfApproach(GeoPoint3D firstPosition, Speed firstSpeed, Azimuth firstBearing, GeoPoint3D secondPosition, Speed secondSpeed, Azimuth secondBearing, TravelPath travelPath)
		{
			GeoPoint3D closestPoint1 = new GeoPoint3D();
			GeoPoint3D closestPoint2 = new GeoPoint3D();
			WorldDistance minimumDistance = new Meter();
			// Holds the time to closest approach in seconds. Every path that reaches the shared
			// tail assigns it, and a negative value means the approach lies in the past.
			double PH1NdotProductPH1N;

			if (travelPath == TravelPath.RhumbLine)
			{
				// The second model's position relative to the first, as a range and bearing.
				PolarPoint3D firstSecondVector = Navigation.getRangeAndBearing(firstPosition, secondPosition, travelPath);
				WorldDistance firstToSecondDistance = firstSecondVector.Range;
				Angle firstToSecondBearing = firstSecondVector.Azimuth;

				double firstToSecondDistanceX = firstToSecondDistance.MeterValue * System.Math.Cos(firstToSecondBearing.Radians);
				double firstToSecondDistanceY = firstToSecondDistance.MeterValue * System.Math.Sin(firstToSecondBearing.Radians);

				// The relative velocity is second minus first, matching the first-to-second
				// position vector, so their dot product is negative while the gap is closing.
				double relativeSpeedX = (secondSpeed.MetersPerSecondValue * System.Math.Cos(secondBearing.AngleValue.Radians)) - (firstSpeed.MetersPerSecondValue * System.Math.Cos(firstBearing.AngleValue.Radians));
				double relativeSpeedY = (secondSpeed.MetersPerSecondValue * System.Math.Sin(secondBearing.AngleValue.Radians)) - (firstSpeed.MetersPerSecondValue * System.Math.Sin(firstBearing.AngleValue.Radians));

				// This is the squared length of the relative velocity, used as the denominator of
				// the time.
				double relativeSpeedDotProduct = (relativeSpeedY * relativeSpeedY) + (relativeSpeedX * relativeSpeedX);

				// If the relative speed is null then the relative positions don't change
				if (relativeSpeedDotProduct <= Module1.epsilon)
				{
					PH1NdotProductPH1N = 0;
				}
				else
				{
					// The factors of 2 cancel, leaving t = −(d·v)/(v·v). Example: the second model
					// 1000 m along X and moving at −10 m/s in X, with the first model still, gives
					// t = −(−10000)/100 = 100 s.
					PH1NdotProductPH1N = -(((relativeSpeedY * firstToSecondDistanceY) + (relativeSpeedX * firstToSecondDistanceX)) * 2) / (relativeSpeedDotProduct * 2);
				}
			}
			else
			{
				// Reassigning travelPath matters because the shared tail uses it for the final
				// offsets and distance, so a Geodesic request finishes on great circles.
				travelPath = TravelPath.GreatCircle;

				PolarPoint3D firstSecondVector = Navigation.getRangeAndBearing(firstPosition, secondPosition, TravelPath.GreatCircle);
				WorldDistance firstToSecondDistance = firstSecondVector.Range;

				// When both models are still the distance never changes, so the current distance
				// is returned with a time of 0.
				if ((firstSpeed.MetersPerSecondValue <= Module1.epsilon) && (secondSpeed.MetersPerSecondValue <= Module1.epsilon))
					return new CPAData(firstToSecondDistance, 0, firstPosition, secondPosition);

				// Moving each model along its bearing for 5000 s gives a second point that defines
				// its track's great circle. A zero speed gives a zero range, and getOffset then
				// returns the start position.
				WorldDistance firstRange = new Meter(firstSpeed.MetersPerSecondValue * 5000.0);
				Angle firstAngle = firstBearing.AngleValue;
				GeoPoint3D firstPoint = Navigation.getOffset(firstPosition, new PolarPoint3D(firstAngle, firstRange, new Angle()), TravelPath.GreatCircle);
				WorldDistance secondRange = new Meter(secondSpeed.MetersPerSecondValue * 5000.0);
				Angle secondAngle = secondBearing.AngleValue;
				GeoPoint3D secondPoint = Navigation.getOffset(secondPosition, new PolarPoint3D(secondAngle, secondRange, new Angle()), TravelPath.GreatCircle);

				//Get the normals of the 0 heightCoordinate plane for both mobile models
				WorldPoint3D firstSpeedPlaneNormalVector = Module1.crossProduct(firstPosition.GeoPoint2D, firstPoint.GeoPoint2D);
				WorldPoint3D secondSpeedPlaneNormalVector = Module1.crossProduct(secondPosition.GeoPoint2D, secondPoint.GeoPoint2D);
				// Both normals are scaled to unit length so that their dot products can be
				// compared with ±1.
				firstSpeedPlaneNormalVector = Module1.normalize(firstSpeedPlaneNormalVector, Module1.vectorLength(firstSpeedPlaneNormalVector));
				secondSpeedPlaneNormalVector = Module1.normalize(secondSpeedPlaneNormalVector, Module1.vectorLength(secondSpeedPlaneNormalVector));

				// When the first model is still, a dot product near +1 means the great circle from
				// the second model to the first matches the second's track in direction, so the
				// second reaches the first. A dot product near −1 means the second is heading
				// directly away. In any other case the code falls through to the general method.
				if (firstSpeed.MetersPerSecondValue <= Module1.epsilon)
				{
					WorldPoint3D secondToFirstNormalVector = Module1.crossProduct(secondPosition.GeoPoint2D, firstPosition.GeoPoint2D);
					secondToFirstNormalVector = Module1.normalize(secondToFirstNormalVector, Module1.vectorLength(secondToFirstNormalVector));

					double secondToFirstNormalDotProductFirstPlaneNormal = Module1.dotProduct(secondToFirstNormalVector, secondSpeedPlaneNormalVector);

					if ((secondToFirstNormalDotProductFirstPlaneNormal <= (Module1.epsilon + 1.0)) && (secondToFirstNormalDotProductFirstPlaneNormal >= (1.0 - Module1.epsilon)))
					{
						minimumDistance = new Meter();
						// The contact point is the still model's latitude and longitude at the
						// moving model's altitude. Example for the time: 9000 m at 3 m/s gives
						// 3000 s.
						firstPoint = new GeoPoint3D(firstPosition.GeoPoint2D, secondPosition.Altitude);
						// As the first model is still the distance to CPA is really the distance between it and the second model
						double firstTimeToCPA = firstToSecondDistance.MeterValue / System.Math.Abs(secondSpeed.MetersPerSecondValue);

						return new CPAData(minimumDistance, (long) firstTimeToCPA, firstPosition, firstPoint);
					}
					else if ((secondToFirstNormalDotProductFirstPlaneNormal <= (Module1.epsilon - 1.0)) && (secondToFirstNormalDotProductFirstPlaneNormal >= (-1.0 - Module1.epsilon)))
					{
						// The moving model is heading away, so the closest approach is the present
						// distance.
						return new CPAData(firstToSecondDistance, 0, firstPosition, secondPosition);
					}
				}

				// Mirror of the still-first case, with the roles of the two models swapped.
				if (secondSpeed.MetersPerSecondValue <= Module1.epsilon)
				{
					WorldPoint3D firstToSecondNormalVector = Module1.crossProduct(firstPosition.GeoPoint2D, secondPosition.GeoPoint2D);
					firstToSecondNormalVector = Module1.normalize(firstToSecondNormalVector, Module1.vectorLength(firstToSecondNormalVector));

					double firstToSecondNormalDotProductFirstPlaneNormal = Module1.dotProduct(firstToSecondNormalVector, firstSpeedPlaneNormalVector);

					if ((firstToSecondNormalDotProductFirstPlaneNormal <= (Module1.epsilon + 1.0)) && (firstToSecondNormalDotProductFirstPlaneNormal >= (1.0 - Module1.epsilon)))
					{
						minimumDistance = new Meter();
						secondPoint = new GeoPoint3D(secondPosition.GeoPoint2D, firstPosition.Altitude);
						// As the second model is still the distance to CPA is really the distance between it and the first model
						double secondTimeToCPA = firstToSecondDistance.MeterValue / System.Math.Abs(firstSpeed.MetersPerSecondValue);

						return new CPAData(minimumDistance, (long) secondTimeToCPA, secondPoint, secondPosition);
					}
					else if ((firstToSecondNormalDotProductFirstPlaneNormal <= (Module1.epsilon - 1.0)) && (firstToSecondNormalDotProductFirstPlaneNormal >= (-1.0 - Module1.epsilon)))
					{
						return new CPAData(firstToSecondDistance, 0, firstPosition, secondPosition);
					}
				}

				// Track normals with a dot product near ±1 lie in the same plane through the
				// centre, so both models travel on one great circle.
				double firstPlaneNormalDotProductSecondPlaneNormal = Module1.dotProduct(firstSpeedPlaneNormalVector, secondSpeedPlaneNormalVector);

				//*****
				//   With a normal dot product of 1 the speed vector are parallel.
				//   With a normal dot product of -1 the speed vector are antiparallel
				//*****
				bool areSpeedVectorsParallel = (firstPlaneNormalDotProductSecondPlaneNormal <= (Module1.epsilon + 1.0)) && (firstPlaneNormalDotProductSecondPlaneNormal >= (1.0 - Module1.epsilon));
				// Antiparallel is tested only when parallel is false, so at most one flag is set.
				bool areSpeedVectorsAntiparallel = !areSpeedVectorsParallel && (firstPlaneNormalDotProductSecondPlaneNormal <= (Module1.epsilon - 1.0)) && (firstPlaneNormalDotProductSecondPlaneNormal >= (-1.0 - Module1.epsilon));

				// Both models are on one great circle. If the distance after 2 s of travel is not
				// smaller than the distance now, within epsilon, they are not closing and the
				// present distance is returned. Otherwise they meet, and the time is the distance
				// divided by the closing speed.
				if (areSpeedVectorsParallel || areSpeedVectorsAntiparallel)
				{
					// See what the distance between both models would be once they have travelled along
					// their speed vectors for two seconds.
					WorldDistance largeFirstRange;
					largeFirstRange = new Meter(firstSpeed.MetersPerSecondValue * 2.0);

					WorldDistance largeSecondRange;
					largeSecondRange = new Meter(secondSpeed.MetersPerSecondValue * 2.0);

					GeoPoint3D largeFirstPoint = Navigation.getOffset(firstPosition, new PolarPoint3D(firstBearing.AngleValue, largeFirstRange, new Angle()), TravelPath.GreatCircle);
					GeoPoint3D largeSecondPoint = Navigation.getOffset(secondPosition, new PolarPoint3D(secondBearing.AngleValue, largeSecondRange, new Angle()), TravelPath.GreatCircle);

					WorldDistance largeFirstToSecondDistance = Navigation.getRangeAndBearing(largeFirstPoint, largeSecondPoint, TravelPath.GreatCircle).Range;

					if (firstToSecondDistance.MeterValue <= (largeFirstToSecondDistance.MeterValue + Module1.epsilon))
					{
						/*
						 * In that case the CPA = the initial distance
						 */
						return new CPAData(firstToSecondDistance, 0, firstPosition, secondPosition);
					}

					minimumDistance = new Meter();

					/*
					 * The relative speed times the time to CPA must be equal to the distance between both 
					 * models
					 */

					double closestPointFirstOffsetDistance;
					double closestPointSecondOffsetDistance;

					if (areSpeedVectorsAntiparallel)
					{
						// Models moving in opposite directions close at the sum of their speeds.
						// Example: 1000 m apart at 6 and 4 m/s gives 100 s, with the first model
						// moving 600 m and the second 400 m.
						PH1NdotProductPH1N = firstToSecondDistance.MeterValue / System.Math.Abs(firstSpeed.MetersPerSecondValue + secondSpeed.MetersPerSecondValue);
					}
					else
					{
						// Models moving the same way close at the difference of their speeds.
						// Example: 1000 m apart at 6 and 4 m/s gives 500 s.
						PH1NdotProductPH1N = firstToSecondDistance.MeterValue / System.Math.Abs(firstSpeed.MetersPerSecondValue - secondSpeed.MetersPerSecondValue);
					}

					closestPointSecondOffsetDistance = secondSpeed.MetersPerSecondValue * PH1NdotProductPH1N;
					closestPointFirstOffsetDistance = firstSpeed.MetersPerSecondValue * PH1NdotProductPH1N;

					WorldDistance firstDistance2 = new Meter(closestPointFirstOffsetDistance);
					WorldPoint3D closestPointOffset;

					WorldPoint3D closestPointOffset2;
					closestPointOffset2 = new WorldPoint3D(new PolarPoint(firstBearing.AngleValue, firstDistance2), new Meter());

					// Each closest point is the model's start moved along its own bearing by speed
					// × time on a great circle.
					closestPoint1 = Navigation.getOffset(firstPosition, closestPointOffset2, TravelPath.GreatCircle);

					WorldDistance secondDistance2 = new Meter(closestPointSecondOffsetDistance);
					closestPointOffset = new WorldPoint3D(new PolarPoint(secondBearing.AngleValue, secondDistance2), new Meter());

					closestPoint2 = Navigation.getOffset(secondPosition, closestPointOffset, TravelPath.GreatCircle);

					// The cast truncates the time toward zero, and the minimum distance is
					// reported as exactly zero.
					return new CPAData(minimumDistance, (long) PH1NdotProductPH1N, closestPoint1, closestPoint2);
				}

				// The track great circles meet at two antipodal points. A null result means a
				// track had coincident points, and the projection is then centred on that model.
				GeoPoint[] intersectionOfGreatCircles = getGreatCircleIntersection(firstPosition.GeoPoint2D, firstPoint.GeoPoint2D, secondPosition.GeoPoint2D, secondPoint.GeoPoint2D);

				if (intersectionOfGreatCircles == null)
				{
					GeoPoint stillPosition = (firstPosition.GeoPoint2D == firstPoint.GeoPoint2D) ? firstPosition.GeoPoint2D : secondPosition.GeoPoint2D;
					intersectionOfGreatCircles = new GeoPoint[] { stillPosition, stillPosition };
				}

				// Index 0 is chosen when the first model's clairautDistance to intersection 0 is
				// smaller than the second model's clairautDistance to intersection 1. Otherwise
				// index 1 is used.
				double distancetoIntersection1 = Module1.clairautDistance(firstPosition.GeoPoint2D, intersectionOfGreatCircles[0]);

				GeoPoint intersection;
				if (distancetoIntersection1 < Module1.clairautDistance(secondPosition.GeoPoint2D, intersectionOfGreatCircles[1]))
					intersection = intersectionOfGreatCircles[0];
				else
					intersection = intersectionOfGreatCircles[1];

				//Let's go back to a plane
				double[] firstGnomonicPosition = Module1.gnomonicProject(firstPosition.GeoPoint2D, intersection, Module1.RTH);
				double[] secondGnomonicPosition = Module1.gnomonicProject(secondPosition.GeoPoint2D, intersection, Module1.RTH);

				double[] firstSpeedVector = new double[2];

				// Need to add π/2 radians to the bearings to simulate a counter clockwise angle
				double bearingPlusHalfPi = Module1.HalfPi - firstBearing.AngleValue.Radians;
				double firstCosBearingPlusHalfPi = System.Math.Cos(bearingPlusHalfPi);
				double firstDistanceX = firstSpeed.MetersPerSecondValue * firstCosBearingPlusHalfPi;
				firstSpeedVector[0] = firstDistanceX;
				double firstSinBearingPlusHalfPi = System.Math.Sin(bearingPlusHalfPi);
				double firstDistanceY = firstSpeed.MetersPerSecondValue * firstSinBearingPlusHalfPi;
				firstSpeedVector[1] = firstDistanceY;

				double[] secondSpeedVector = new double[2];
				double secondCosBearingPlusHalfPi = System.Math.Cos(Module1.HalfPi - secondBearing.AngleValue.Radians);
				double secondDistanceX2 = secondSpeed.MetersPerSecondValue * secondCosBearingPlusHalfPi;
				secondSpeedVector[0] = secondDistanceX2;
				double secondSinBearingPlusHalfPi = System.Math.Sin(Module1.HalfPi - secondBearing.AngleValue.Radians);
				double secondDistanceY2 = secondSpeed.MetersPerSecondValue * secondSinBearingPlusHalfPi;
				secondSpeedVector[1] = secondDistanceY2;

				double[] relativeSpeedGnomonicVector = new double[2];
				relativeSpeedGnomonicVector[0] = firstSpeedVector[0] - secondSpeedVector[0];
				relativeSpeedGnomonicVector[1] = firstSpeedVector[1] - secondSpeedVector[1];

				double relativeSpeedDotProduct = Module1.dotProduct(relativeSpeedGnomonicVector, relativeSpeedGnomonicVector);

				//If the relative speed vector is the null vector then the relative positions don't change, i.e. CPA = 0 
				if (relativeSpeedDotProduct <= Module1.epsilon)
				{
					PH1NdotProductPH1N = 0;
				}
				else
				{
					double[] positionVector = new double[]
					{
						firstGnomonicPosition[0] - secondGnomonicPosition[0],
						firstGnomonicPosition[1] - secondGnomonicPosition[1]
					};

					// Now compute the time to CPA in the gnomonic projection
					PH1NdotProductPH1N = -Module1.dotProduct(positionVector, relativeSpeedGnomonicVector) / relativeSpeedDotProduct;
				}
			}

			// The speed-distance interation is the multiplication of the speed vector by the time to CPA
			if (System.Math.Abs(PH1NdotProductPH1N) <= Module1.epsilon)
			{
				closestPoint1 = firstPosition;
				closestPoint2 = secondPosition;
			}
			else
			{
				// A negative time gives a negative offset, meaning the closest approach happened
				// earlier along the track.
				double firstOffsetDistance = firstSpeed.MetersPerSecondValue * PH1NdotProductPH1N;
				WorldDistance firstDistance;
				if (firstOffsetDistance >= 0)
				{
					firstDistance = new Meter(firstOffsetDistance);
					WorldPoint3D closestPointOffset = new WorldPoint3D(new PolarPoint(firstBearing.AngleValue, firstDistance), new Meter());
					closestPoint1 = Navigation.getOffset(firstPosition, closestPointOffset, travelPath);
				}
				else
				{
					// To go backward, the model moves the positive distance along its bearing
					// reversed by π.
					WorldDistance firstTravelDistance = new Meter(-firstOffsetDistance);
					Angle reverseFirstBearing = new Angle(firstBearing.AngleValue.Radians - Module1.Pi);
					closestPoint1 = Navigation.getOffset(firstPosition, new PolarPoint3D(reverseFirstBearing, firstTravelDistance, new Angle()), travelPath);
				}

				double secondOffsetDistance = secondSpeed.MetersPerSecondValue * PH1NdotProductPH1N;
				WorldDistance secondDistance;
				if (secondOffsetDistance >= 0)
				{
					secondDistance = new Meter(secondOffsetDistance);
					WorldPoint3D closestPointOffset = new WorldPoint3D(new PolarPoint(secondBearing.AngleValue, secondDistance), new Meter());
					closestPoint2 = Navigation.getOffset(secondPosition, closestPointOffset, travelPath);
				}
				else
				{
					// Same backward step for the second model, built through a PolarPoint and a
					// WorldPoint3D with a zero vertical part.
					WorldDistance reverseSecondDistance = new Meter(-secondOffsetDistance);
					Angle reverseSecondBearing = new Angle(secondBearing.AngleValue.Radians - Module1.Pi);
					PolarPoint reverseSecondOffset = new PolarPoint(reverseSecondBearing, reverseSecondDistance);
					WorldPoint3D reverseSecondPolarOffset3D = new WorldPoint3D(reverseSecondOffset, new Meter());
					closestPoint2 = Navigation.getOffset(secondPosition, reverseSecondPolarOffset3D, travelPath);
				}
			}

			//Now compute the minimum distance given the point reached at CPA.
			minimumDistance = Navigation.getRangeAndBearing(closestPoint1, closestPoint2, travelPath).Range;

			// The cast truncates the time toward zero. A negative value means the closest approach
			// is in the past.
			return new CPAData(minimumDistance, (long) PH1NdotProductPH1N, closestPoint1, closestPoint2);
		}

		public static CPAData getClosestPointOfApproach(PositionedModel firstModel, PositionedModel secondModel, TravelPath travelPath)
		{
			// Each model's Heading serves as its bearing and its HorizontalSpeed as its speed.
			return getClosestPointOfApproach(firstModel.Position3D, firstModel.HorizontalSpeed, firstModel.Heading, secondModel.Position3D, secondModel.HorizontalSpeed, secondModel.Heading, travelPath);
		}

		public static PolarPoint3D getRangeAndBearing(GeoPoint origin, GeoPoint destination, TravelPath travelPath)
		{
			// Both points get a zero altitude, so the vertical part of the result is zero.
			return Navigation.getRangeAndBearing(new GeoPoint3D(origin, new Meter()), new GeoPoint3D(destination, new Meter()), travelPath);
		  
		}

		/// <summary>
		/// The result is built from a WorldPoint3D holding the bearing in radians, the horizontal
		/// range in metres, and hgt2 − hgt1 as its vertical part. GreatCircle and RhumbLine give
		/// bearings in [0, 2π). Geodesic gives the raw atan2 value in (−π, π].
		/// </summary>
		public static PolarPoint3D getRangeAndBearing(GeoPoint3D origin, GeoPoint3D destination, TravelPath travelPath)
		{
			PolarPoint3D getRangeAndBearing = new PolarPoint3D();

			Angle lat1 = origin.Latitude;
			Angle lon1 = origin.Longitude;
			WorldDistance hgt1 = origin.Altitude;
			Angle lat2 = destination.Latitude;
			Angle lon2 = destination.Longitude;
			WorldDistance hgt2 = destination.Altitude;
			double φ1 = lat1.Radians;
			double λ1 = lon1.Radians;
			double φ2 = lat2.Radians;
			double λ2 = lon2.Radians;

			// When latitude and longitude match exactly, the range is zero. If the heights differ,
			// only the height difference is kept.
			if ((φ1 == φ2) && (λ1 == λ2))
			{
				if (hgt1 == hgt2)
				{
					getRangeAndBearing.setCoordinates(new Angle(), new Meter(), new Angle());
				}
				else
				{
					getRangeAndBearing = new PolarPoint3D(new WorldPoint3D(new PolarPoint(new Angle(), new Meter()), new Meter(hgt2.MeterValue-hgt1.MeterValue)));
				}
			}
			else
			{
				double cosφ2 = System.Math.Cos(φ2);
				double cosφ1 = System.Math.Cos(φ1);
				double cosφ1cosφ2 = cosφ1 * cosφ2;
				double sinφ1 = System.Math.Sin(φ1);
				double sinφ2 = System.Math.Sin(φ2);
				double Δλ = λ2 - λ1;
				double Δλ0 = Δλ;
				double Δφ0 = φ2 - φ1;

				if (travelPath == TravelPath.GreatCircle)
				{
					// Wraps the longitude difference into (−π, π] so the shorter way around is
					// used. Example: from 170° to −170° the difference of −340° becomes +20°.
					if (Δλ0 > Module1.Pi)
					{
						Δλ0 -= Module1.TwoPi;
					}
					if (Δλ0 <= (-Module1.Pi))
					{
						Δλ0 += Module1.TwoPi;
					}

					// To improve floating-point accuracy for small distances (the law of cosine might be instable since it
					// requires substracting quantities that might be much close)
					double distance;
					// The haversine form is used while |Δφ| + |Δλ| is below π/4 (45°). Larger
					// separations use the spherical law of cosines.
					if ((System.Math.Abs(Δφ0) + System.Math.Abs(Δλ0)) < (Module1.Pi * 0.25d))
					{
						double sinHalfΔφ = System.Math.Sin(0.5 * Δφ0);
						double sinHalfΔλ = System.Math.Sin(0.5 * Δλ0);
						distance = System.Math.Asin(System.Math.Sqrt((sinHalfΔλ * sinHalfΔλ * cosφ1cosφ2) + (sinHalfΔφ * sinHalfΔφ))) * 2.0;
					}
					else
					{
						distance = System.Math.Acos(System.Math.Cos(Δλ0) * cosφ1cosφ2 + sinφ2 * sinφ1);
					}

					// This is the initial bearing from the origin. atan2 returns values in (−π,
					// π], and negative values are moved into [0, 2π). Example: −π/2 becomes 3π/2.
					double αt = System.Math.Atan2(System.Math.Sin(Δλ0) * cosφ2, sinφ2 * cosφ1 - System.Math.Cos(Δλ0) * (cosφ2 * sinφ1));
					if (αt < 0)
					{
						αt = Module1.TwoPi + αt;
					}

					// Converts the angular distance in radians to metres on a sphere of radius
					// RTH.
					distance *= Module1.RTH;

					getRangeAndBearing = new PolarPoint3D(new WorldPoint3D(new PolarPoint(new Angle(αt), new Meter(distance)), new Meter(hgt2.MeterValue-hgt1.MeterValue)));
				}
				else if (travelPath == TravelPath.RhumbLine)
				{
					double f = 1 - System.Math.Pow(Module1.RTH / Module1.B_axis, 2);
					double f4 = f * 0.5;
					// L is the difference, destination minus origin, of ln tan(π/4 + φ/2) plus a
					// correction scaled by f/2, where f is derived from RTH and B_axis.
					double L = System.Math.Log(System.Math.Tan((Module1.HalfPi + φ2) * 0.5)) + (System.Math.Log((1 - sinφ2 * f) / (1 + sinφ2 * f)) * f4) - (System.Math.Log(System.Math.Tan((Module1.HalfPi + φ1) * 0.5)) + (System.Math.Log((1 - sinφ1 * f) / (1 + sinφ1 * f)) * f4));

					// These loops bring Δλ into [−π, π] even after several full turns. Unlike the
					// great-circle branch, −π itself is left unchanged.
					if (Δλ0 > Module1.Pi)
					{
						do
						{
							Δλ0 -= Module1.TwoPi;
						}
						while (Δλ0 > Module1.Pi);
					}
					double minusPi = -Module1.Pi;
					if (Δλ0 < minusPi)
					{
						do
						{
							Δλ0 += Module1.TwoPi;
						}
						while (Δλ0 < minusPi);
					}

					double αt;
					// Avoids atan2(0, 0) when there is no change in either coordinate.
					if (Δλ0 == 0 && L == 0)
					{
						αt = 0;
					}
					else
					{
						αt = System.Math.Atan2(Δλ0, L);
					}

					double distance;
					// When L is near zero the track runs east–west and cos(αt) is near zero. The
					// length of the parallel arc, |Δλ|·RTH·cos φ1, is used instead. Example: on
					// the equator, Δλ = 0.01 rad gives 0.01·RTH.
					if (System.Math.Abs(L) > Module1.epsilon)
					{
						// Range is the meridian change divided by the cosine of the constant
						// bearing. Example: due north (αt = 0) with Δφ = 0.01 rad gives 0.01·RTH.
						distance = Module1.RTH * Δφ0 / System.Math.Cos(αt);
					}
					else
					{
						distance = System.Math.Abs(Δλ0) * Module1.RTH * cosφ1;
					}

					if (αt < 0)
					{
						αt = Module1.TwoPi + αt;
					}

					getRangeAndBearing = new PolarPoint3D(new WorldPoint3D(new PolarPoint(new Angle(αt), new Meter(distance)), new Meter(hgt2.MeterValue-hgt1.MeterValue)));
				}
				else if (travelPath == TravelPath.Geodesic)
				{
					// For exactly antipodal pairs (opposite latitudes, longitudes π apart), the
					// origin latitude is moved by 0.00001 rad before iterating.
					if ((φ2 + φ1) == 0 && System.Math.Abs(λ1 - λ2) == Module1.Pi)
					{
						φ1 += 0.00001;
					}

					if (φ1 == φ2)
					{
						// Same parallels
						if ((λ1 == λ2) || (System.Math.Abs(System.Math.Abs(λ1 - λ2) - (2.0 * Module1.Pi)) < Module1.epsilon))
						{
							getRangeAndBearing.setCoordinates(new Angle(), new Meter(), new Angle());
						}
					}

					// setDefaultSpheroidModel sets ɑ = a/(a − b), so this equals (a − b)/a.
					double flattening = 1.0 / Module1.ɑ;
					double oneMinusFlattening = 1.0 - flattening;

					// Reduced latitudes for the ellipsoid
					double tanU1 = System.Math.Sin(φ1) * oneMinusFlattening / System.Math.Cos(φ1);
					double tanU2 = sinφ2 * oneMinusFlattening / cosφ2;

					double cosU1 = 1.0 / System.Math.Sqrt((tanU1 * tanU1) + 1.0);
					double cosU2 = 1.0 / System.Math.Sqrt((tanU2 * tanU2) + 1.0);
					double sinU1 = cosU1 * tanU1;
					double cosU1CosU2 = cosU2 * cosU1;
					double cosU1SinU2 = cosU1CosU2 * tanU2;
					double sinU1SinU2 = cosU1SinU2 * tanU1;
					double sinU1CosU2 = sinU1 * cosU2;
					double twoSinU1SinU2 = sinU1SinU2 + sinU1SinU2;

					// λ starts from the unwrapped longitude difference and is refined until two
					// passes differ by at most epsilon, or 100 passes have run. The values from
					// the last pass feed the distance formula below.
					double λ = Δλ;
					int iterationCounter = 0;
					double sinλ, cosλ;
					double azimuthY, azimuthX;
					double sinσ, cosσ, σ;
					double sinα, cosSquaredα;
					double cos2σm, cos2σmTerm;
					double C;
					double previousλ;
					do
					{
						sinλ = System.Math.Sin(λ);
						cosλ = System.Math.Cos(λ);
						azimuthY = sinλ * cosU2;
						azimuthX = cosU1SinU2 - (sinU1CosU2 * cosλ);
						sinσ = System.Math.Sqrt((azimuthX * azimuthX) + (azimuthY * azimuthY));
						cosσ = (cosλ * cosU1CosU2) + sinU1SinU2;
						σ = System.Math.Atan2(sinσ, cosσ);
						sinα = sinλ * cosU1CosU2 / sinσ;
						cosSquaredα = 1.0 - (sinα * sinα);
						cos2σm = twoSinU1SinU2;
						// When cos²α is 0 the division is skipped and cos2σm keeps 2·sinU1·sinU2.
						if (cosSquaredα > 0.0)
						{
							cos2σm = cosσ - (cos2σm / cosSquaredα);
						}
						cos2σmTerm = (cos2σm * cos2σm * 2.0) - 1.0;
						C = (((4.0 - (cosSquaredα * 3.0)) * flattening) + 4.0) * cosSquaredα * flattening * 0.0625;
						previousλ = λ;
						λ = ((((cos2σmTerm * cosσ * C) + cos2σm) * sinσ * C) + σ) * sinα * (1.0 - C) * flattening + λ2 - λ1;

						if (System.Math.Abs(previousλ - λ) <= Module1.epsilon)
						{
							break; // Iteration converged
						}
						iterationCounter += 1;
					}
					while (iterationCounter < 100);

					// k1 and B are series terms in cos²α. s12 scales the corrected angular
					// distance σ by (1 − f)·RTH to give metres.
					double k1 = System.Math.Sqrt(((1.0 / (oneMinusFlattening * oneMinusFlattening)) - 1.0) * cosSquaredα + 1.0) + 1.0;
					k1 = (k1 - 2.0) / k1;
					double B = (k1 * 0.375 * k1 - 1.0) * k1;
					double s12 = (((((1.0 - (cos2σmTerm * 2.0)) * ((sinσ * sinσ * 4.0) - 3.0) * cos2σm * B / 6.0) - (cos2σmTerm * cosσ)) * B * 0.25 + cos2σm) * sinσ * B + σ) * ((k1 * k1 * 0.25 + 1.0) / (1.0 - k1)) * oneMinusFlattening * Module1.RTH;
					// The bearing comes from the final pass and is not shifted into [0, 2π).
					getRangeAndBearing = new PolarPoint3D(new WorldPoint3D(new PolarPoint(new Angle(System.Math.Atan2(azimuthY, azimuthX)), new Meter(s12)), new Meter(hgt2.MeterValue-hgt1.MeterValue)));
				}
			}
			return getRangeAndBearing;
		}

		public static GeoPoint3D getOffset(GeoPoint3D origin, WorldPoint offset, TravelPath travelPath)
		{
			// The 2D offset gets a zero vertical part before the 3D overload runs.
			WorldPoint3D offset3
				= new WorldPoint3D(offset, new Meter());

			return getOffset(origin, offset3, travelPath);

		}

		/// <summary>
		/// Converts the offset into a bearing and a range, then moves the origin that far along the
		/// chosen path. The result's altitude is the origin's altitude plus offset.Y, for every
		/// path.
		/// </summary>
		public static GeoPoint3D getOffset(GeoPoint3D origin, WorldPoint3D offset, TravelPath travelPath)
		{
			bool isAntiPodality;
			double hgt2;
			GeoPoint3D getOffset = new GeoPoint3D();

			PolarPoint offsetCoordinates = new PolarPoint(offset);
			Angle lat1 = origin.Latitude;
			Angle lon1 = origin.Longitude;
			WorldDistance hgt1 = origin.Altitude;
			Angle azimuth = offsetCoordinates.Azimuth;
			WorldDistance range = offsetCoordinates.Range;
			hgt1 = new Meter(offset.Y.MeterValue + hgt1.MeterValue);

			// A range under epsilon returns the origin's latitude and longitude with the adjusted
			// altitude.
			if (System.Math.Abs(range.MeterValue) < Module1.epsilon)
			{
				getOffset.Latitude = lat1;
				getOffset.Longitude = lon1;
				getOffset.Altitude = hgt1;
			}
			else
			{
				double φ2, λ2;
				double φ1 = lat1.Radians;
				double λ1 = lon1.Radians;
				double cosφ1 = System.Math.Cos(φ1);
				double sinφ1 = System.Math.Sin(φ1);
				double distance2 = range.MeterValue;
				// hgt2 is reused to hold the range as an angle in radians (range / RTH), and δr is
				// its cosine.
				hgt2 = distance2 / Module1.RTH;
				double αt = azimuth.Radians;
				double δr = System.Math.Cos(hgt2);
				double sinδr = System.Math.Sin(hgt2);
				double cosαt = System.Math.Cos(αt);
				double sinαt = System.Math.Sin(αt);

				if (travelPath == TravelPath.GreatCircle)
				{
					// Singularity at poles
					if (!(φ1 > (Module1.HalfPi - Module1.epsilon)) && !(φ1 < (Module1.epsilon - Module1.HalfPi)))
					{
						φ2 = System.Math.Asin((sinδr * cosφ1 * cosαt) + (δr * sinφ1));
						// A destination at a pole keeps the origin longitude. The longitude is not
						// wrapped, so it can fall outside (−π, π].
						if (System.Math.Abs(System.Math.Cos(φ2)) < Module1.epsilon)
						{
							λ2 = λ1;
						}
						else
						{
							λ2 = λ1 + System.Math.Atan2(sinαt * sinδr, (δr * cosφ1) - (sinδr * sinφ1 * cosαt));
						}
						getOffset.Latitude = new Angle(φ2);
						getOffset.Longitude = new Angle(λ2);
						getOffset.Altitude = hgt1;
					}
					else
					{
						getOffset.Latitude = lat1;
						getOffset.Longitude = lon1;
						getOffset.Altitude = hgt1;
					}
				}
				else if (travelPath == TravelPath.RhumbLine)
				{
					if (αt < 0)
					{
						αt = αt + Module1.TwoPi;
						cosαt = System.Math.Cos(αt);
					}

					if (φ1 > (Module1.HalfPi - Module1.epsilon))
					{
						if ((αt <= Module1.HalfPi) || (αt >= (Module1.HalfPi * 3.0)))
						{
							getOffset.Latitude = lat1;
							getOffset.Longitude = lon1;
							getOffset.Altitude = hgt1;
							return getOffset;
						}
					}

					if ((φ1 < (Module1.epsilon - Module1.HalfPi)) && (αt >= Module1.HalfPi) && (αt <= (Module1.HalfPi * 3.0)))
					{
						getOffset.Latitude = lat1;
						getOffset.Longitude = lon1;
						getOffset.Altitude = hgt1;
					}
					else
					{
						double φ, λ;
						φ2 = φ1;
						λ2 = lon1.Radians;
						isAntiPodality = false;

						// On a due east or west heading the latitude stays fixed and the longitude
						// changes by the angle divided by cos φ. Example: at 60°, an angle of 0.01
						// rad east adds 0.02 rad.
						if ((cosαt > (-Module1.epsilon)) && (cosαt < Module1.epsilon))
						{
							φ = φ2;
							if (αt < Module1.Pi)
							{
								λ = (hgt2 / System.Math.Cos(φ2)) + λ2;
							}
							else
							{
								λ = λ2 - (hgt2 / System.Math.Cos(φ2));
							}
						}
						else
						{
							// The latitude moves by cos(α) × angle, is wrapped into (−π, π], then
							// folded back past a pole. Example: 100° becomes 80°, and the flag
							// later adds π to the longitude.
							φ = (cosαt * hgt2) + φ2;
							if (φ > Module1.Pi)
							{
								do
								{
									φ -= Module1.TwoPi;
								}
								while (φ > Module1.Pi);
							}
							double minusPi = -Module1.Pi;
							double lowerBound = minusPi;
							if (φ <= lowerBound)
							{
								do
								{
									φ += Module1.TwoPi;
								}
								while (φ <= lowerBound);
							}
							if (φ > Module1.HalfPi)
							{
								φ = Module1.Pi - φ;
								isAntiPodality = true;
							}
							if (φ < -Module1.HalfPi)
							{
								φ = minusPi - φ;
								isAntiPodality = true;
							}

							double f = 1 - System.Math.Pow(Module1.RTH / Module1.B_axis, 2);
							double r_f = System.Math.Sin(φ) * f;
							double f4 = f * 0.5;
							double r_f1 = System.Math.Sin(φ2) * f;
							double L = System.Math.Log(System.Math.Tan((Module1.HalfPi + φ) * 0.5)) + (System.Math.Log((1 - r_f) / (r_f + 1)) * f4) - (System.Math.Log(System.Math.Tan((Module1.HalfPi + φ2) * 0.5)) + (System.Math.Log((1 - r_f1) / (r_f1 + 1)) * f4));
							// The longitude change is tan(α) times the same stretched-latitude
							// difference L used in getRangeAndBearing.
							λ = System.Math.Tan(αt) * L + λ2;

							if (isAntiPodality)
							{
								λ = Module1.Pi + λ;
							}
						}

						getOffset.Latitude = new Angle(φ);
						getOffset.Longitude = new Angle(λ);
						getOffset.Altitude = hgt1;
					}
				}
				else if (travelPath == TravelPath.Geodesic)
				{
					// σ starts at the range divided by b·A, where b = (1 − f)·RTH, and is refined
					// until two passes differ by at most epsilon. Unlike the inverse loop, this
					// loop has no pass limit.
					double s12 = range.MeterValue;

					double flattening = 1.0 / Module1.ɑ;
					double oneMinusFlattening = 1.0 - flattening;
					double majorAxis = Module1.RTH;
					double tanU1 = System.Math.Tan(φ1) * oneMinusFlattening;

					double twoσ1;
					// With cos αt exactly zero, 2σ1 is set to 0 rather than taken from atan2Pi.
					if (cosαt == 0)
					{
						twoσ1 = 0;
					}
					else
					{
						twoσ1 = Module1.atan2Pi(tanU1, cosαt) * 2.0;
					}

					double cosU1 = 1.0 / System.Math.Sqrt((tanU1 * tanU1) + 1.0);
					double sinU1 = cosU1 * tanU1;
					double sinα = cosU1 * sinαt;
					double sinSquaredα = sinα * sinα;
					double cosSquaredα = 1.0 - sinSquaredα;
					double k1 = System.Math.Sqrt(((1.0 / (oneMinusFlattening * oneMinusFlattening)) - 1.0) * cosSquaredα + 1.0) + 1.0;
					k1 = (k1 - 2.0) / k1;
					double B = (k1 * 0.375 * k1 - 1.0) * k1;

					double firstσ = s12 / (((k1 * k1 * 0.25 + 1.0) / (1.0 - k1)) * (oneMinusFlattening * majorAxis));
					double σ = firstσ;

					double sinσ = 0;
					double cosσ = 0;
					double cos2σm = 0;
					double cos2σmTerm = 0;

					if (System.Math.Abs(firstσ - (firstσ + 1.0)) > Module1.epsilon)
					{
						double previousσ;
						do
						{
							sinσ = System.Math.Sin(σ);
							cosσ = System.Math.Cos(σ);
							cos2σm = System.Math.Cos(σ + twoσ1);
							cos2σmTerm = (cos2σm * 2.0 * cos2σm) - 1.0;
							previousσ = σ;
							σ = (((((cos2σmTerm + cos2σmTerm - 1.0) * ((sinσ * sinσ * 4.0) - 3.0) * cos2σm * B / 6.0) + (cos2σmTerm * cosσ)) * B * 0.25) - cos2σm) * sinσ * B + firstσ;
						}
						while (System.Math.Abs(σ - previousσ) > Module1.epsilon);
					}

					double cosσCosU1 = cosσ * cosU1;
					double sinσSinU1 = sinσ * sinU1;
					double latitudeTerm = (cosσCosU1 * cosαt) - sinσSinU1;
					double C = (((4.0 - (cosSquaredα * 3.0)) * flattening) + 4.0) * cosSquaredα * flattening * 0.0625;

					// The longitude is the spherical longitude change minus an ellipsoid
					// correction that uses C and the final σ. The latitude is recovered from the
					// reduced-latitude terms scaled by (1 − f).
					λ2 = λ1 + System.Math.Atan2(sinσ * sinαt, cosσCosU1 - (sinσSinU1 * cosαt)) - ((((cos2σmTerm * cosσ * C) + cos2σm) * sinσ * C) + σ) * sinα * (1.0 - C) * flattening;
					φ2 = System.Math.Atan2((sinσ * cosU1 * cosαt) + (cosσ * sinU1), System.Math.Sqrt((latitudeTerm * latitudeTerm) + sinSquaredα) * oneMinusFlattening);

					getOffset.Latitude = new Angle(φ2);
					getOffset.Longitude = new Angle(λ2);
					getOffset.Altitude = hgt1;
				}
			}
			return getOffset;
		}

		/// <summary>
		/// Returns the two antipodal points where the great circles through each pair of points
		/// cross. Returns null when either pair's points are equal by ==.
		/// </summary>
		public static GeoPoint[] getGreatCircleIntersection(GeoPoint greatCircle1Point1, GeoPoint greatCircle1Point2, GeoPoint greatCircle2Point1, GeoPoint greatCircle2Point2)
		{
			if (greatCircle1Point1 == greatCircle1Point2)
				return null;

			if (greatCircle2Point1 == greatCircle2Point2)
				return null;

			WorldPoint3D normal1 = Module1.crossProduct(greatCircle1Point1, greatCircle1Point2);
			WorldPoint3D normal2 = Module1.crossProduct(greatCircle2Point1, greatCircle2Point2);

			normal1 = Module1.normalize(normal1, Module1.vectorLength(normal1));
			normal2 = Module1.normalize(normal2, Module1.vectorLength(normal2));

			// The cross product of the two plane normals lies along the line where the planes
			// meet. Index 0 is used as latitude and index 1 as longitude.
			double[] vector = Module1.convertCartesianToGeo(Module1.crossProduct(normal1, normal2));

			GeoPoint[] pointsArray = new GeoPoint[2];
			pointsArray[0] = new LatLongPoint(new Angle(vector[0]), new Angle(vector[1]));
			// The antipode has the negated latitude and the longitude plus π, without wrapping.
			pointsArray[1] = new LatLongPoint(new Angle(-vector[0]), new Angle(vector[1] + Module1.Pi));

			return pointsArray;

		}

		/// <summary>
		/// Sets the shared major axis, minor axis and ɑ = a/(a − b), which every later range and
		/// offset reads. Example: a = 100 and b = 99 give ɑ = 100, so the flattening is 0.01.
		/// </summary>
		public static void setDefaultSpheroidModel(SpheroidModel spheroidModel)
		{
			Module1.RTH = SpheroidModel.getMajorAxis(spheroidModel.TypeOfSpheroidModel);
			Module1.B_axis = SpheroidModel.getMinorAxis(spheroidModel.TypeOfSpheroidModel);
			double majorAxis = Module1.RTH;
			Module1.ɑ = majorAxis / (majorAxis - Module1.B_axis);
		}

		/// <summary>
		/// The constructor sets nothing, and the static methods never need an instance.
		/// </summary>
		public Navigation()
		{
		}
	}

}
