/*
 * Holds a value plus a flag telling whether it was set; any set, even to null, raises the flag
 * until Reset.
 */
namespace Util
{
	public class FlaggedQuantity
	{
		public FlaggedQuantity()
		{
		}

		bool mFlag = false;
		public bool Flag
		{
			get { return mFlag; }
		}

		object mQuantity = null;
		public object Quantity
		{
			get { return mQuantity; }
			set 
			{ 
				mQuantity = value;
				mFlag     = true;
			}
		}

		public void Reset()
		{
			mFlag     = false;
			mQuantity = null;
		}
	}
}
