/*
 * Models a segment between two integer points. On construction it caches the midpoint, length,
 * direction in degrees and a normalized line equation. Nothing changes them afterwards, so the
 * values stay consistent. Point distances, midpoint distances and segment-to-segment comparisons
 * are all computed from these cached values.
 */
namespace Util
{
	//---------------------------------------------------------------------
	using System;
	using System.Drawing;

	/// <summary>
	/// Models a single LineSegment.
	/// </summary>
	public class LineSegment
	{
		private Point   mStartPoint;		 // start point
		private Point   mEndPoint;           // end point
		private PointF  mCenter;             // center
		private double  mDirectionInDegree;  // direction 
		private double  mLength;             // length
		
		// parameters of lineEquation ax+by+c=0;
		private double  mA;
		private double  mB;
		private double  mC;

		public LineSegment(Point startPoint, Point endPoint)
		{
			mStartPoint = startPoint;
			mEndPoint   = endPoint;

			Initialize();
		}

		private void Initialize()
		{
			double dx = mEndPoint.X - mStartPoint.X;
			double dy = mEndPoint.Y - mStartPoint.Y;

			mCenter            = new PointF((mStartPoint.X + mEndPoint.X) / 2f, (mStartPoint.Y + mEndPoint.Y) / 2f);
			// If both points coincide the length is 0, so mA and mB become NaN (0/0) and every
			// GetLineDistance result is NaN.
			mLength            = PointOperations.Distance(mStartPoint, mEndPoint);
			// Atan2 yields -180..180 degrees; for example, (0,0) to (0,5) gives dx=0, dy=5 and a
			// direction of 90.
			mDirectionInDegree = Math.Atan2(dy, dx) * 180 / Math.PI;

			// normalized so that ax+by+c is the signed distance from the line
			mA = -dy / mLength;
			mB = dx / mLength;
			// This makes the start point give 0. For (0,0)-(3,4): the length is 5, mA=-0.8, mB=0.6
			// and mC=0, so point (4,0) gives -3.2.
			mC = -(mA * mStartPoint.X + mB * mStartPoint.Y);
		}

		public double GetLineDistance(PointF point)
		{
			// The sign tells which side of the line the point is on. The magnitude is the distance
			// to the infinite line, not to the segment's ends.
			return mA * point.X + mB * point.Y + mC;
		}

		public double GetLineDistance(Point point)
		{
			return mA * point.X + mB * point.Y + mC;
		}

		public double GetCenterDistance(PointF point)
		{
			return PointOperations.Distance(mCenter, point);
		}

		public double GetCenterDistance(Point point)
		{
			return GetCenterDistance(new PointF(point.X, point.Y));
		}

		// calculate the minimum distance.
		public double GetDistance(LineSegment lineSegment)
		{			
			PointF[] a = new PointF [] { mStartPoint, mCenter, mEndPoint};
			PointF[] b = new PointF [] {lineSegment.StartPoint, lineSegment.Center, lineSegment.EndPoint};

			// The starting value caps the result: if all nine pairs are 10000 or farther apart,
			// 10000 is returned. Only start, center and end are compared, not the points between
			// them.
			double minDist = 10000;

			for (int i=0; i<3; i++)
			{
				for (int j=0; j<3; j++)
				{
					double dist = PointOperations.Distance(a[i], b[j]);

					if (dist < minDist)
					{
						minDist = dist;
					}
				}
			}

			return minDist;
		}

		// calculate the matching distance
		public double GetMatchingDistance(LineSegment lineSegment)
		{
			// center distance
			double centerDist = GetCenterDistance(lineSegment.Center);

			// direction distance
			double dirDist    = mDirectionInDegree - lineSegment.DirectionInDegree;

			double absCos     = Math.Abs(Math.Cos(dirDist * Math.PI / 180));

			// confine the denominator
			absCos            = absCos < 0.001 ? 0.001 : absCos;
			
			// Parallel or opposite segments give a cosine of 1; perpendicular ones are clamped to
			// 0.001, which multiplies the distance by 1000. Centers 10 apart at a 60-degree
			// difference give 10/0.5=20.
			double matchingDist = centerDist / absCos;

			return matchingDist;
		}

		public Point StartPoint
		{
			get { return mStartPoint; }
		}

		public Point    EndPoint
		{
			get { return mEndPoint; }
		}
		
		public PointF Center
		{
			get { return mCenter; }
		}

		public double   DirectionInDegree
		{
			get { return mDirectionInDegree; }
		}

		public double Length
		{
			get { return mLength; }
		}

		public double A
		{
			get { return mA; }
		}

		public double B
		{
			get { return mB; }
		}

		public double C
		{
			get { return mC; }
		}
	}
}
