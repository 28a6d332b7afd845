/*
 * Geometry helpers on RectangleF that measure how much two rectangles overlap and how far apart
 * they lie.
 */
using System.Drawing;

namespace Util
{
    public class Utils
    {
        /// <summary>
        /// Returns intersection area over union area. Two 10x10 squares offset by 5 horizontally
        /// overlap by 50 over a union of 150, giving about 0.33. Disjoint rectangles give 0, and
        /// two zero-area ones give NaN.
        /// </summary>
        public static float RelativeRectangleOverlap(RectangleF rect1, RectangleF rect2)
        {
            // find and calculate overlapped area
            RectangleF overlapRect = rect1;
            overlapRect.Intersect(rect2);
            float overlapArea = overlapRect.Width * overlapRect.Height;

            // calculate union area of the 2 rectangles
            float area = rect1.Width * rect1.Height + rect2.Width * rect2.Height - overlapArea;

            return overlapArea / area;  // < 0.5 is hardly considered overlap
        }

        /// <summary>
        /// Each axis gap is zero where the projections overlap, and otherwise the space between the
        /// near edges. Rectangles (0,0,2,2) and (5,6,1,1) give gaps 3 and 4, which are passed to
        /// PointOperations.Length.
        /// </summary>
        public static double RectangleDistance(RectangleF rect1, RectangleF rect2)
        {
            PointF r1top = rect1.Location;
            PointF r1bot = new PointF(rect1.Right, rect1.Bottom);
            PointF r2top = rect2.Location;
            PointF r2bot = new PointF(rect2.Right, rect2.Bottom);

            // find x and y distances
            PointF diff = new PointF(r1top.X > r2bot.X ? r1top.X - r2bot.X : r1bot.X < r2top.X ? r2top.X - r1bot.X : 0,
                r1top.Y > r2bot.Y ? r1top.Y - r2bot.Y : r1bot.Y < r2top.Y ? r2top.Y - r1bot.Y : 0);

            return PointOperations.Length(diff);
        }

    }
}
