using System;
using System.IO;
using System.Reflection;
using Util;

namespace Util
{
  /// <summary>
  /// Class designed to read XML
  /// </summary>
  public class SimpleObjectDeserializer
  {
    /// <summary>
    /// Set once by the constructor and used both to create the instance and to look up its fields.
    /// </summary>
    private Type mType= null;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="objType"></param>
    public SimpleObjectDeserializer(Type objType)
    {
      if(null == objType)
      {
        throw new ArgumentNullException("objType cannot be null");
      }

      mType = objType;
    }

    /// <summary>
    /// Deserializes an object from a file
    /// </summary>
    /// <param name="fileStream"></param>
    /// <returns></returns>
    public object Deserialize(FileStream fileStream)
    {
      // Create the instance of the object
      Object obj = Activator.CreateInstance(mType);
      
      string xml = LoadXML(fileStream);

      if(xml == null || String.Empty.Equals(xml))
      {
        // An empty or missing document still yields a new instance with its fields left at their
        // defaults.
        return obj;
      }

      FieldInfo[] fieldInfoArray = mType.GetFields();
      foreach(FieldInfo fInfo in fieldInfoArray)
      {
        // Values are always strings, so every public field whose tag is found must accept a
        // string.
        if(fInfo.IsPublic)
        {
          string name = fInfo.Name;
          string val = ParseTag(xml, name);
          if(null != val)
          {
            // A null result means the tag is absent, so that field keeps its default value.
            mType.GetField(name).SetValue(obj, val);
          }
        }
      }

      return obj;
    }

    /// <summary>
    /// Returns the contents of a tag 
    /// </summary>
    /// <param name="xml"></param>
    /// <param name="tagName"></param>
    /// <returns></returns>
    private string ParseTag(string xml, string tagName)
    {
      string retVal = null;

      // Only the first occurrence of the opening tag is used.
      int beginIndex = xml.IndexOf(XmlStringConstants.BEGIN_TAG_BEGIN + tagName + XmlStringConstants.BEGIN_TAG_END);
      if(-1 != beginIndex)  // If beginIndex is -1, then the tag was not found
      {
        int endIndex = xml.IndexOf(XmlStringConstants.END_TAG_BEGIN + tagName + XmlStringConstants.END_TAG_END);
        
        if(-1 == endIndex)
        {
          // An opening tag without a matching close is treated as malformed input rather than
          // ignored.
          throw new ApplicationException("Invalid XML: Missing end tag for " + tagName);
        }
        
        // The content starts after the "<" + name + ">" markers, so the offset is the name length
        // plus 2. For example, "<Name>Bob</Name>" gives 0 + 4 + 2 = 6, and the length is 9 - 6 =
        // 3, so the result is "Bob".
        retVal = xml.Substring(beginIndex + tagName.Length + 2, (endIndex - (beginIndex + tagName.Length + 2)));
      }
      else
      {
        // Check for empty tag specified in format <tagname/>
        beginIndex = xml.IndexOf(XmlStringConstants.BEGIN_TAG_BEGIN + tagName + XmlStringConstants.EMPTY_TAG_END);
        if(-1 != beginIndex)  // If beginIndex is -1, then the tag was not found
        {
          // The self-closing form is checked only when no opening tag exists, and it yields an
          // empty string, not null.
          retVal = String.Empty;
        }
      }

      return retVal;
    }

    /// <summary>
    /// Loads the entity of the file into a string.
    /// </summary>
    /// <param name="fileStream"></param>
    /// <returns></returns>
    private string LoadXML(FileStream fileStream)
    {
      if(null == fileStream)
      {
        throw new ArgumentNullException("fileStream cannot be null");
      }

      // Create a reader for the stream
      StreamReader streamReader = new StreamReader(fileStream);

      // Read the stream to the end, returning the entity of the file.
      string xml = streamReader.ReadToEnd();

      // close the stream
      streamReader.Close();

      // Closing the reader also closes the caller's stream, so the stream cannot be read again
      // afterwards.
      return CleanupXml(xml);
    }

    /// <summary>
    /// Removes extra spaces from the xml.
    /// </summary>
    /// <param name="xml"></param>
    /// <returns></returns>
    private string CleanupXml(string xml)
    {
      // Indicates that the index is inside an xml tag
      bool insideTag = false;

      // Loop through the characters looking for extra spaces
      for(int index = xml.Length - 1; index > 0; index--)
      {
        // The scan runs backward, so reaching ">" means the following characters up to "<" lie
        // inside a tag. Removing a character never shifts the indexes still to be visited.
        char c =  xml[index];

        if(c.Equals(XmlStringConstants.BEGIN_TAG_END[0]))
        {
          insideTag = true;
        }
        else if(c.Equals(XmlStringConstants.BEGIN_TAG_BEGIN[0]))
        {
          insideTag = false;
        }
        else if(c.Equals(' '))
        {
          // If in tag, remove the extra whitespace
          if(insideTag)
          {
            // Spaces in text content between tags are kept. Only spaces inside the tag markers are
            // removed.
            xml = xml.Substring(0, index) + xml.Substring(index + 1);
          }
        }
      }

      System.Console.WriteLine(xml);
      return xml;
    }
  }
}
