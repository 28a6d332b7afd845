namespace Util
{
  /// <summary>
  /// Sumbolic Constants used in working with XML
  /// </summary>
  public class XmlStringConstants
  {
    /// <summary>
    /// Protected, so the constants class cannot be created directly but may be subclassed.
    /// </summary>
    protected XmlStringConstants()
    {}

    public static readonly string BEGIN_TAG_BEGIN = "<";
    public static readonly string BEGIN_TAG_END = ">";
    /// <summary>
    /// This marker's length is assumed when offsets are computed from tag names.
    /// </summary>
    public static readonly string END_TAG_BEGIN = "</";
    public static readonly string END_TAG_END = ">";
    public static readonly string EMPTY_TAG_END = "/>";
  }
}
