using System;
using System.Drawing;

namespace Util
{
	/// <summary>
	/// Distances between points and lengths of displacements.
	/// </summary>
	public class PointOperations
	{
		public static double Distance(PointF a, PointF b)
		{
			return Length(new PointF(b.X - a.X, b.Y - a.Y));
		}

		public static double Length(PointF displacement)
		{
			return Math.Sqrt((double)displacement.X * displacement.X + (double)displacement.Y * displacement.Y);
		}
	}
}
