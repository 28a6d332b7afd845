using System.Drawing;

namespace Util
{
	/// <summary>
	/// Creates the bitmaps that markup images are drawn on.
	/// </summary>
	public class ImageFactory
	{
		/// <summary>
		/// The size of the bitmaps made from markup data.
		/// </summary>
		public static readonly Size ImageSize = new Size(352, 288);

		public static Bitmap CreateBitmap()
		{
			return new Bitmap(ImageSize.Width, ImageSize.Height);
		}
	}
}
