using System;

namespace AldeVex.Util {
    /// <summary>
    /// A universally-unique identifier.
    /// </summary>
    /// <remarks>
    /// This class is similar to the <code>System.Guid</code> object, however
    /// it uses a string to represent the universally-unique identifier.
    /// While this class could represent a GUID as defined it is more
    /// generalized, providing more capabilities than a GUID.  However,
    /// for generating a default new uid, the GUID format is used.
    /// </remarks>
    [Serializable()]
    public class Uid : IComparable {
        /// <summary>
        /// The maximum length of a UID string.
        /// </summary>
        public const int MaxLength = 40;

        /// <summary>
        /// Holds the UID as a string.
        /// </summary>
        private string mUid;

        #region Construction & Initialization

        /// <summary>
        /// Create a new UID.
        /// </summary>
        /// <remarks>
        /// This constructor will create a Uid using the globally-unique identifier (GUID).
        /// </remarks>
        public Uid()
            : this(Guid.NewGuid()) {
        }

        /// <summary>
        /// Create a new UID.
        /// </summary>
        /// <param name="uid">a non-null string representation of the uid, must not
        ///   be longer than the specified value of MaxLength</param>
        /// <exception cref="ArgumentNullException">if the argument uid is null</exception>
        /// <exception cref="ArgumentException">if the argument uid is greater than
        ///   the maximum length of a UID string</exception>
        public Uid(string uid) {
            Initialize(uid);
        }

        /// <summary>
        /// Create a new UID.
        /// </summary>
        /// <param name="guid">the globally-unique identifier used to create the Uid</param>
        public Uid(Guid guid) {
            // The "D" format is 36 characters, within MaxLength.
            Initialize(guid.ToString("D"));
        }

        /// <summary>
        /// Initialize the class.
        /// </summary>
        /// <param name="uid">non-null string representation of the uid</param>
        /// <exception cref="ArgumentNullException">if <code>uid</code> is null, no work will
        ///   be done and an exception is thrown.</exception>
        private void Initialize(string uid) {
            if (uid == null) {
                throw new ArgumentNullException("uid");
            }
            // The limit is 40 characters. Longer strings throw rather than being cut.
            if (uid.Length > MaxLength) {
                throw new ArgumentException(string.Format("String must be {0} or less characters in length", MaxLength), "uid");
            }

            mUid = uid;
        }

        #endregion

        #region Public Interface

        public override string ToString() {
            return mUid;
        }

        public override bool Equals(object obj) {
            // if obj is string type then compare w/ String else use Equals
            // on UId since it can be considered another instance of same UId
            if (obj == null) {
                return false;
            }

            if (obj is string) {
                // A plain string compares equal by ordinal match, but string.Equals(uid) does not
                // match back, so the equality runs one way only.
                return mUid.Equals(obj);
            }

            return (obj is Uid) && mUid.Equals(((Uid) obj).mUid);            
        }

        public override int GetHashCode() {
            return mUid.GetHashCode();
        }

        /// <summary>
        /// Implicit cast operator for converting Uid to String
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static implicit operator String(Uid uid)
        {
            // A null Uid becomes the text "null", not a null string.
            if (uid == null)
            {
                return "null";
            }

            return uid.mUid;
        }

        /// <summary>
        /// Implicit cast operator for converting String to Uid
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static implicit operator Uid(String uid)
        {
            // Going from null string to Uid throws ArgumentNullException.
            return new Uid(uid);
        }

        public static Uid Empty {
            get {
                return emptyUid;
            }
        }

        /// <summary>
        /// Compares objects for CompareTo and Sortability
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            if (obj is Uid)
            {
                // This is a culture-sensitive string comparison.
                return mUid.CompareTo(((Uid)obj).mUid);
            }

            throw new ArgumentException("object is not a Uid");
        }

        /// <summary>
        /// Built from the all-zero Guid.
        /// </summary>
        private static Uid emptyUid = new Uid(Guid.Empty);

        #endregion
    }
}
