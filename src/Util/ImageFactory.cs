using System.Drawing;

namespace Util
{
	/// <summary>
	/// Creates the bitmaps that markup images are drawn on.
	/// </summary>
	public class ImageFactory
	{
		private static Size mImageSize = new Size(352, 288);

		/// <summary>
		/// The size of the bitmaps made from markup data.
		/// </summary>
		public static Size ImageSize
		{
			get { return mImageSize; }
			set { mImageSize = value; }
		}

		public static Bitmap CreateBitmap()
		{
			return new Bitmap(ImageSize.Width, ImageSize.Height);
		}
	}
}
