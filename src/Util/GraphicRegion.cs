namespace Util
{
	//---------------------------------------------------------------------
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Xml.Serialization;

    /// <summary>
    /// An intentionally meaningless class that's only raison d'etre is to make
    /// XmlSerializable subclasses of GraphicsPath.
    /// </summary>
    public class XmlSerializableGraphicsPath
    {
        private PathData pathData = null;
        private FillMode fillMode = FillMode.Alternate;

        public PathData PathData
        {
            get { return pathData; }
            set { pathData = value; }
        }

        public FillMode FillMode
        {
            get { return fillMode; }
            set { fillMode = value; }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gp">The GraphicsPath from which this instance will be constructed</param>
        public XmlSerializableGraphicsPath(GraphicsPath gp)
        {
            if (gp != null)
            {
                this.PathData = gp.PathData;
                this.FillMode = gp.FillMode;
            }
        }

        /// <summary>
        /// The parameterless constructor is what XmlSerializer needs to create instances.
        /// </summary>
        public XmlSerializableGraphicsPath() : this(null)
        {
        }

        /// <summary>
        /// Implicitly convert an XmlSerializableGraphicsPath to a GraphicsPath
        /// </summary>
        /// <param name="from">An instance of XmlSerializableGraphicsPath</param>
        /// <returns>A clone of the contained GraphicsPath data</returns>
        public static implicit operator GraphicsPath(XmlSerializableGraphicsPath from)
        {
            // if no data, return an empty object
            if (from.PathData == null)
            {
                // With no data the result is an empty path that still keeps the fill mode.
                return new GraphicsPath(from.fillMode);
            }
            // else construct new object from the data that we're holding
            else
            {
                return new GraphicsPath(from.PathData.Points, from.PathData.Types, from.FillMode);
            }
        }

        /// <summary>
        /// Implicitly convert a GraphicsPath to an XmlSerializableGraphicsPath
        /// </summary>
        /// <param name="from">An instance of GraphicsPath</param>
        /// <returns>An instance of XmlSerializableGraphicsPath containing
        /// a copy of the data in the incoming GraphicsPath</returns>
        public static implicit operator XmlSerializableGraphicsPath(GraphicsPath from)
        {
            return new XmlSerializableGraphicsPath(from);
        }

        /// <summary>
        /// Checks to see if two XmlSerializableGraphicsPath objects are equal..
        /// </summary>
        /// <param name="obj">The XmlSerializableGraphicsPath against which this instance
        /// will be checked.</param>
        /// <returns>True if the incoming object and this one are equal.</returns>
        public override bool Equals(object obj)
        {
            // return false if incoming object is null
            if (obj == null)
                return false;

            // return false if this object is not of a compatible time
            if (!obj.GetType().Equals(this.GetType()))
                return false;

            // cast the input arg to our object type
            XmlSerializableGraphicsPath castInst = (XmlSerializableGraphicsPath)obj;

            // return false if the fill modes are different
            if (!this.FillMode.Equals(castInst.FillMode))
                return false;

            // without path data on either side, they are equal only if neither has any
            if (this.PathData == null || castInst.PathData == null)
                return this.PathData == castInst.PathData;

            // return false if the points arrays are different
            if (!CollectionComparer.ContentsEqual(this.PathData.Points, castInst.PathData.Points))
                return false;
            
            // return false if the type arrays are different
            if (!CollectionComparer.ContentsEqual(this.PathData.Types, castInst.PathData.Types))
                return false;

            // if we got here, then they are equal
            return true;
        }

        /// <summary>
        /// Returns the hash code for this instance
        /// </summary>
        /// <returns>The hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // built from the points, as Equals compares them, so equal instances hash alike
            int hash = 0;
            // Only points feed the hash. FillMode and Types are left out, which still keeps equal
            // instances hashing alike.
            if (pathData != null && pathData.Points != null)
                foreach (PointF point in pathData.Points)
                    hash = hash * 31 + point.GetHashCode();
            return hash;
        }
    }

	/// <summary>
	/// A class to encapsulate a graphic region.  
	/// </summary>
	public class GraphicRegion 
	{
        // NOTE: in order to make dynamic property setting and Serializability work nicely
        // together, the member variable is @public and the accessor must be explicit.

        // make a static pen for use by all GraphicRegions that has minimum width (1) once it
        // is scaled by ScaleFactor
        private static Pen NormalizedUnitPen = new Pen (Color.Black, 1 / ScaleFactor);
		
        // scale transform for scaling unit coordinates to pixel coords
        private static System.Drawing.Drawing2D.Matrix scaleUp = 
                       new System.Drawing.Drawing2D.Matrix();

        // factor for scaling unit coordinates to pixel coords
        private const float ScaleFactor = 1000F;

        // graphicsPath describing the region; GraphicsPath is sealed, so it is serialized
        // through SerializableGraphicsPath
        [XmlIgnore]
        public System.Drawing.Drawing2D.GraphicsPath GraphicsPath 
        {
            get { return graphicsPath; }
            set 
            {
                graphicsPath = value;
                // Assigning null throws, because MakeScaledGraphicsPath clones the path.
                MakeScaledGraphicsPath();
            }
        }
        /// <summary>
        /// Writing this field directly skips the rebuild of the scaled copy, so ContainsPoint keeps
        /// testing the previous path.
        /// </summary>
        public System.Drawing.Drawing2D.GraphicsPath graphicsPath = null;

        [XmlElement("GraphicsPath")]
        public XmlSerializableGraphicsPath SerializableGraphicsPath
        {
            // The cast runs the implicit operator, which copies points, types and fill mode. A
            // null path stays null, so the element is left out.
            get { return graphicsPath == null ? null : (XmlSerializableGraphicsPath) graphicsPath; }
            // Deserialized values pass through the GraphicsPath setter, so the scaled copy is
            // built for them too.
            set { GraphicsPath = value; }
        }

        // graphicsPath describing the region scaled to pixel coords
        private GraphicsPath scaledGraphicsPath = null;
        
        public GraphicRegion () 
		{
            // put values into the scale transform
            scaleUp.Reset ();
            // scaleUp is static and shared. Every constructor resets it to the same 1000 scale,
            // and the static area methods read it, so it stays identity until some GraphicRegion
            // is constructed.
            scaleUp.Scale (ScaleFactor, ScaleFactor);
        }

        public GraphicRegion(System.Drawing.Drawing2D.GraphicsPath gp) : this()
        {
            this.GraphicsPath = gp;
        }

        public GraphicRegion(params PointF[] points) : this()
        {
            // At least one point is required, since types[0] is written below.
            byte[] types = new byte[points.Length];
            int i = 0;
            while (i < types.Length)
            {
                types[i++] = (byte)PathPointType.Line;
            }
            // The first point starts the figure and the rest are line points. The figure is left
            // open.
            types[0] = (byte)PathPointType.Start;
            this.GraphicsPath = new GraphicsPath(points, types); 	  		
        }
	
        /// <summary>
        /// Build a scaled version of the object
        /// </summary>
        private void MakeScaledGraphicsPath ()
        {
            scaledGraphicsPath = null;				
            // Cloned so that scaling does not alter the unit-coordinate path returned by
            // GraphicsPath.
            scaledGraphicsPath = (GraphicsPath) GraphicsPath.Clone ();
            scaledGraphicsPath.Transform (scaleUp);
        }
	
        /// <summary>
        /// Returns true if the specified point (s) falls within the region.
        /// </summary>
        public bool ContainsPoint (PointF pf) 
		{
            // Paths are held in unit coordinates and tested at 1000 times scale, so (0.5, 0.25) is
            // checked at (500, 250).
            PointF checkPoint = new PointF (pf.X * ScaleFactor, pf.Y * ScaleFactor);
	
            // The outline test also counts points lying on the boundary as inside.
            return scaledGraphicsPath.IsVisible(checkPoint) || 
                   scaledGraphicsPath.IsOutlineVisible(checkPoint, NormalizedUnitPen);
        }

        /// <summary>
        /// Returns the area in pixels of the specified region on the image
        /// to the power of 2.
        /// NOTE: it is not valid to simply call region.GetBounds(Graphics) since it relies
        /// on Graphics.Transform, which I found to only be nominally implemented by GDI+.
        /// For multiple-point paths, it will return a huge value because either the
        /// passed graphics object is null or Graphics.Transform is ignored.  For a single-point
        /// path, it will look okay, but it really is doing something wrong since it will
        /// not increase as the size of the path increases.
        /// </summary>
        /// <param name="region">A GDI+ region for which are will be determined.</param>
        /// <param name="preTransform">A matrix that will be applied to each point in
        /// the region in turn.  This allows transformation of the coordinates when
        /// transform lies outside of the region.</param>
        public static float GetArea(Region region, Matrix preTransform)
        {
            // Region scans do not overlap, so summing them adds no area twice. Units follow
            // preTransform: a unit square under scaleUp gives 1,000,000.
            float retval = 0;

            // get the list of scans from the region; these will
            // all be rectangles that sum to the region when OR'ed together
            RectangleF[] scans = region.GetRegionScans (preTransform);

            // add the area of each rectangle to the total area
            foreach (RectangleF rect in scans)
            {
                retval += rect.Width * rect.Height;
            }

            return retval;
        }

        /// <summary>
        /// Returns the percentage of pathA that intersects pathB as a [0.0 ... 1.0]
        /// percentage.
        /// </summary>
        /// <param name="pathA">A graphics path for which the percentage of intersection
        /// will be determined.</param>
        /// <param name="pathB">A graphics path against which pathA will be compared.</param>
        private static float GetIntersectPercentage(GraphicsPath pathA, GraphicsPath pathB)
        {
            // create a region out of the first path
            Region region = new Region(pathA);

            // determine the area of the first path
            float startArea = GetArea(region, scaleUp);

            // intersect the path with the second path
            region.Intersect(pathB);

            // determine the new area
            float endArea = GetArea(region, scaleUp);
            // Disposed once both areas are read, releasing the GDI+ region.
            region.Dispose();

            // A fraction of pathA's area. 250,000 shared out of 1,000,000 gives 0.25.
            return endArea / startArea;
        }

        private static bool Overlaps(GraphicsPath a, GraphicsPath b)
        {
            // Any shared area at all, however small, counts as an overlap.
            return GetIntersectPercentage(a, b) != 0.0f;
        }

        public bool Overlaps (GraphicsPath gp)
        {
            return Overlaps (this.GraphicsPath, gp);
        }

        public bool Overlaps (GraphicRegion gr)
        {
            // gr must not be null.
            return Overlaps (this.GraphicsPath, gr.GraphicsPath);
        }
	}
}
