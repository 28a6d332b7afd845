/*
 * Draws a labelled test image: a Bitmap of the requested size and pixel format, filled with a
 * diagonal gradient and overlaid with bold, hatched text centred in the image.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
namespace Util
{
    /// <summary>
    /// Summary description for TestImagery.
    /// </summary>
    public class TestImagery
    {
        /// <summary>
        /// Construct a simple bitmap to test
        /// </summary>
        /// <param name="bitmapText">Text to place in image</param>
        /// <param name="fontSize">Size of font</param>
        /// <param name="bitmapSize">Size of bitmap</param>
        /// <param name="format">PixelFormat</param>
        /// <returns>New Bitmap</returns>
        public static Bitmap GetTestBitmap(string bitmapText, int fontSize, Size bitmapSize, PixelFormat format)
        {
            Bitmap bitmap = new Bitmap(bitmapSize.Width, bitmapSize.Height, format);
            Graphics bitmapGraphics = Graphics.FromImage(bitmap);

            Rectangle r = new Rectangle(0, 0, bitmapSize.Width, bitmapSize.Height);
            // The gradient spans the whole bitmap from WhiteSmoke to LightBlue at 45 degrees; the
            // final true lets the angle scale with the rectangle's shape.
            LinearGradientBrush lgb = new LinearGradientBrush(r, Color.WhiteSmoke, Color.LightBlue, (float)45.0, true);
            bitmapGraphics.FillRectangle(lgb, r);
            
            StringFormat strFormat = StringFormat.GenericTypographic;
            strFormat.Alignment = StringAlignment.Center;
            strFormat.LineAlignment = StringAlignment.Center;

            // Both alignments are Center, so the text is centred on this point rather than
            // starting at it; integer division places it at the middle, e.g. 320/2 = 160 and 240/2
            // = 120.
            bitmapGraphics.DrawString(bitmapText, new Font(FontFamily.GenericSansSerif, 
                fontSize, 
                FontStyle.Bold), 
                new HatchBrush(
                HatchStyle.LightDownwardDiagonal, 
                Color.WhiteSmoke,
                Color.Navy),
                new PointF(bitmapSize.Width / 2, bitmapSize.Height / 2),
                strFormat);

            bitmapGraphics.Save();
            return bitmap;
        }
    }
}
