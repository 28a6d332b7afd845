/*
 * Checks the geometry helpers against hand-worked figures: LineSegment measures, rectangle overlap
 * and gap through both RectangleOperations and the matching Utils methods, and GraphicRegion point
 * tests, overlaps, area and XML round trip. Each fact builds its own shapes, so no state is
 * shared.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Xml.Serialization;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void LineSegmentMeasuresItsLineAndOtherSegments()
        {
            // A 6-by-8 segment from the origin has centre (3, 4), length sqrt(36 + 64) = 10 and
            // direction atan2(8, 6), about 53.13 degrees.
            LineSegment s = new LineSegment(new Point(0, 0), new Point(6, 8));
            Assert.Equal(new PointF(3, 4), s.Center);
            Assert.Equal(10, s.Length, 6);
            Assert.Equal(Math.Atan2(8, 6) * 180 / Math.PI, s.DirectionInDegree, 6);
            // (9, 12) lies on the extended line, so its distance is 0; (8, -6) is perpendicular to
            // (6, 8), as 48 - 48 = 0, so it is 10 off, compared as absolute so the sign for the
            // side isn't pinned.
            Assert.Equal(0, s.GetLineDistance(new Point(9, 12)), 6);
            Assert.Equal(10, Math.Abs(s.GetLineDistance(new PointF(8, -6))), 6);
            Assert.Equal(5, s.GetCenterDistance(new Point(0, 0)), 6);

            LineSegment parallel = new LineSegment(new Point(8, -6), new Point(14, 2));
            Assert.Equal(10, s.GetMatchingDistance(parallel), 4);
            // The other segment starts at (7, 8), one unit past this one's end at (6, 8).
            Assert.Equal(1, s.GetDistance(new LineSegment(new Point(7, 8), new Point(20, 8))), 6);
            // A perpendicular segment centred 5 away: the cosine is confined to 0.001.
            Assert.Equal(5000, s.GetMatchingDistance(new LineSegment(new Point(3, 4), new Point(-5, 10))), 3);
        }

        [Fact]
        public void RectangleOperationsAndUtilsMeasureOverlapAndGap()
        {
            RectangleF a = new RectangleF(0, 0, 10, 10);
            RectangleF shifted = new RectangleF(5, 0, 10, 10);
            RectangleF apart = new RectangleF(13, 14, 5, 5);

            // The shared 5-by-10 strip is 50 of the 150 units the pair covers, giving 1/3.
            Assert.Equal(1f / 3, RectangleOperations.RelativeOverlap(a, shifted), 5);
            Assert.Equal(0f, RectangleOperations.RelativeOverlap(a, apart));
            // The gap to apart is 3 across and 4 down, hence 5 in either order.
            Assert.Equal(5, RectangleOperations.Distance(a, apart), 6);
            Assert.Equal(5, RectangleOperations.Distance(apart, a), 6);
            Assert.Equal(0, RectangleOperations.Distance(a, shifted));
            // Add widens the rectangle to take in the point: x 0..5 and y -1..2 give (0, -1, 5,
            // 3).
            Assert.Equal(new RectangleF(0, -1, 5, 3), RectangleOperations.Add(new RectangleF(0, 0, 2, 2), new PointF(5, -1)));
            Assert.Equal(new Rectangle(-3, 0, 5, 4), RectangleOperations.Add(new Rectangle(0, 0, 2, 2), new Point(-3, 4)));

            Assert.Equal(1f / 3, Utils.RelativeRectangleOverlap(a, shifted), 5);
            Assert.Equal(0f, Utils.RelativeRectangleOverlap(a, apart));
            Assert.Equal(5, Utils.RectangleDistance(apart, a), 6);
            Assert.Equal(0, Utils.RectangleDistance(a, shifted));
        }

        private static GraphicsPath Polygon(params float[] xy)
        {
            PointF[] points = new PointF[xy.Length / 2];
            for (int i = 0; i < points.Length; i++)
                points[i] = new PointF(xy[2 * i], xy[2 * i + 1]);
            GraphicsPath path = new GraphicsPath();
            path.AddPolygon(points);
            return path;
        }

        [Fact]
        public void GraphicRegionTestsPointsOverlapsAreaAndSurvivesXml()
        {
            // libgdiplus gives an open figure no area, so the regions compared are closed paths.
            GraphicRegion square = new GraphicRegion(Polygon(0, 0, 0.5f, 0, 0.5f, 0.5f, 0, 0.5f));
            // The triangle lies at or below y = x, so (0.8, 0.5) is inside and (0.5, 0.8) outside.
            GraphicRegion triangle = new GraphicRegion(new PointF(0.4f, 0.4f), new PointF(0.9f, 0.4f), new PointF(0.9f, 0.9f));
            Assert.True(triangle.ContainsPoint(new PointF(0.8f, 0.5f)));
            Assert.False(triangle.ContainsPoint(new PointF(0.5f, 0.8f)));
            Assert.True(square.Overlaps(new GraphicRegion(Polygon(0.4f, 0.4f, 0.9f, 0.4f, 0.9f, 0.9f))));
            Assert.False(square.Overlaps(Polygon(0.6f, 0.6f, 0.9f, 0.6f, 0.9f, 0.9f)));
            Assert.Equal(12f, GraphicRegion.GetArea(new Region(new Rectangle(1, 1, 3, 4)), new Matrix()));

            XmlSerializer xs = new XmlSerializer(typeof(GraphicRegion));
            StringWriter w = new StringWriter();
            xs.Serialize(w, square);
            GraphicRegion back = (GraphicRegion)xs.Deserialize(new StringReader(w.ToString()));
            Assert.True(back.ContainsPoint(new PointF(0.25f, 0.25f)));
            Assert.False(back.ContainsPoint(new PointF(0.7f, 0.25f)));
            Assert.Equal(square.GraphicsPath.PathTypes, back.GraphicsPath.PathTypes);
        }
    }
}
