using System;
using System.Drawing;

namespace Util
{
	/// <summary>
	/// Operations on <see cref="Rectangle"/>s.
	/// </summary>
	public class RectangleOperations
	{
		/// <summary>
		/// Returns the area of overlap of two rectangles divided by
		/// the area of their union.  If the rectangles don't
		/// overlap, 0 is returned.
		/// </summary>
		public static float RelativeOverlap( RectangleF rect1, RectangleF rect2 )
		{
			// RectangleF.Intersect returns an empty rectangle when there is no overlap, so the
			// overlap area becomes 0 and so does the result.
			RectangleF intersect = RectangleF.Intersect( rect1, rect2 );
			float overlap = intersect.Width * intersect.Height;
			float unionArea = ( rect1.Width * rect1.Height ) +
				( rect2.Width * rect2.Height ) - overlap;
			// Two 10x10 squares offset by 5 horizontally overlap by 5x10 = 50, and their union is
			// 100 + 100 - 50 = 150, giving 50 / 150 ≈ 0.33.
			return overlap / unionArea;
		}
		/// <summary>
		/// Returns the gap between the nearest edges, not between centres. Each axis contributes 0
		/// when the rectangles overlap on that axis, so touching or intersecting rectangles are at
		/// distance 0.
		/// </summary>
		public static double Distance( RectangleF rect1, RectangleF rect2 )
		{
			// compute the horizontal and vertical displacements from the edges of r1 to r2
			PointF r1TopLeft = rect1.Location;
			PointF r1BottomRight = new PointF(rect1.Right, rect1.Bottom);
			PointF r2TopLeft = rect2.Location;
			PointF r2BottomRight = new PointF(rect2.Right, rect2.Bottom);
			
			// For r1 (0,0,10,10) and r2 (13,14,5,5), the displacement is (13-10, 14-10) = (3,4).
			PointF displacement = new PointF(
					// horizontal
					r1TopLeft.X > r2BottomRight.X ? r1TopLeft.X - r2BottomRight.X
					: r1BottomRight.X < r2TopLeft.X ? r2TopLeft.X - r1BottomRight.X
					: 0,
					// vertical
					r1TopLeft.Y > r2BottomRight.Y ? r1TopLeft.Y - r2BottomRight.Y
					: r1BottomRight.Y < r2TopLeft.Y ? r2TopLeft.Y - r1BottomRight.Y
					: 0
				);
			
			// return distance
			return PointOperations.Length(displacement);
		}
		/// <summary>
		/// Given the existing rect, return a new one containing the
		/// same points as rect plus the new point
		/// </summary>
		public static RectangleF Add( RectangleF rect, PointF pt )
		{
			// The point only widens the bounds, so a point already inside leaves the rectangle
			// unchanged. For (0,0,2,2) plus (5,-1), the result is (0,-1,5,3).
			float left = Math.Min( rect.Left, pt.X );
			float right = Math.Max( rect.Right, pt.X );
			float top = Math.Min( rect.Top, pt.Y );
			float bottom = Math.Max( rect.Bottom, pt.Y );

			return new RectangleF( left, top, right-left, bottom-top );
		}
		/// <summary>
		/// Given the existing rect, return a new one containing the
		/// same points as rect plus the new point
		/// </summary>
		public static Rectangle Add( Rectangle rect, Point pt )
		{
			// Right and Bottom are Left+Width and Top+Height, so a point on the far edge counts as
			// contained.
			int left = Math.Min( rect.Left, pt.X );
			int right = Math.Max( rect.Right, pt.X );
			int top = Math.Min( rect.Top, pt.Y );
			int bottom = Math.Max( rect.Bottom, pt.Y );

			return new Rectangle( left, top, right-left, bottom-top );
		}

	}
}
