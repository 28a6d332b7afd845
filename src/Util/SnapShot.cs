using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;

namespace Util
{
  /// <summary>
  /// This is a wrapper class around System.Drawing.Image to support XML serialization, as
  /// XMLSerializer doesn't handle Images by default.
  /// </summary>
  public class SnapShot : IDisposable
  {
    public DateTime TimeStamp
    {
      get
      {
        return mTimeStamp;
      }
      set
      {
        mTimeStamp = value;
      }
    }

    public Guid ComponentID
    {
      get
      {
        return mComponentID;
      }
      set
      {
        mComponentID = value;
      }
    }    

    /// <summary>
    /// Read only after a bitmap has been set, because the getter calls straight through mBitmap.
    /// The image is encoded in mBitmapFormat.
    /// </summary>
    public string Base64Bitmap
    {
      get
      {
        return mBitmap.ToBase64String(mBitmapFormat);
      }
      set
      {
        // The previous wrapper is freed before it is replaced, as in SetBitmap.
        if (mBitmap != null)
        {
          mBitmap.Dispose();
        }
        mBitmap = SerializableBitmap.FromBase64String(value);
      }
    }

    /// <summary>
    /// Sets the primitive markup data; serialized through PrimitiveMarkupBase64.
    /// </summary>
    /// <param name="data"></param>
    public void SetPrimitiveMarkupData(MarkupData data)
    {
      mPrimitiveMarkupData = data;
    }


    /// <summary>
    /// base64 encoded string representing the markup data for this snapshot; null if no markup data serialized.
    /// </summary>
    public string PrimitiveMarkupBase64
    {
      get
      {
        // Returning null makes XmlSerializer leave the element out. On reading, the setter is then
        // never called and the field stays null.
        if(mPrimitiveMarkupData == null)
        {
          return null;
        }
        return mPrimitiveMarkupData.ToBase64String();
      }
      set
      {
        mPrimitiveMarkupData = MarkupData.FromBase64String(value);
      }
    }

    /// <summary>
    /// Sets the event markup data; serialized through EventMarkupBase64.
    /// </summary>
    /// <param name="data"></param>
    public void SetEventMarkupData(MarkupData data)
    {
      mEventMarkupData = data;
    }

    /// <summary>
    /// base64 encoded string representing the event markup data for this snapshot; null if no markup data serialized.
    /// </summary>
    public string EventMarkupBase64
    {
      get
      {
        if(mEventMarkupData == null)
        {
          return null;
        }
        return mEventMarkupData.ToBase64String();
      }
      set
      {
        mEventMarkupData = MarkupData.FromBase64String(value);
      }
    }

    /// <summary>
    /// Only the Base64Bitmap getter uses this format, so serialized images are JPEG.
    /// </summary>
    private System.Drawing.Imaging.ImageFormat mBitmapFormat=System.Drawing.Imaging.ImageFormat.Jpeg;
    private SerializableBitmap mBitmap=null;
    private DateTime mTimeStamp;
    private Guid mComponentID=Guid.Empty;
    private MarkupData mPrimitiveMarkupData=null;
    private MarkupData mEventMarkupData = null;

    /// <summary>
    /// indicate if the snapshot could have markups
    /// </summary>
    [XmlIgnore()]
    public bool IsMarkable=false;

    /// <summary>
    /// XmlSerializer needs a parameterless constructor to build instances in ReadXMLString.
    /// </summary>
    public SnapShot()
    {}

    public SnapShot(Bitmap bitmap, DateTime timestamp)
    {
      SetBitmap(bitmap);
      TimeStamp=timestamp;
    }

    public SnapShot(Bitmap bitmap, DateTime timestamp, bool markable)
    {
      SetBitmap(bitmap);
      TimeStamp=timestamp;
      IsMarkable=markable;
    }

    #region Bitmap Methods
    
    /// <summary>
    /// Sets internal representative bitmap. If there is already a bitmap, it releases that memory.
    /// </summary>
    /// <param name="bitmap"></param>
    public void SetBitmap(System.Drawing.Bitmap bitmap)
    {
      // free memory... call dispose
      if (mBitmap != null)
      {
        // The previous wrapper is freed before it is replaced, so a SnapShot holds one bitmap
        // wrapper at a time.
        mBitmap.Dispose();
        mBitmap = null;
      }
      mBitmap = new SerializableBitmap(bitmap);
    }

    /// <summary>
    /// Retrieves internal bitmap reference.
    /// </summary>
    /// <returns>System.Drawing.Bitmap object reference if succesfull, else null.</returns>
    public Bitmap GetBitmap()
    {
      if (mBitmap != null)
      {
        return mBitmap.ToBitmap();
      }
      return null;
    }

    #endregion
    
    #region Frame Operations
    
    /// <summary>
    /// This method imports frame into internal repesentation.
    /// </summary>
    public void ImportFrame()
    {
      // nothing to do
    }

    /// <summary>
    /// Call this method to export data to this frame.
    /// </summary>
    public void ExportFrame()
    {
      // nothing to do.
    }

    /// <summary>
    /// makes a deep copy of the image, timestamp, component id and markups...
    /// </summary>
    public SnapShot Clone()
    {
      SnapShot newfe=null;

      Bitmap nb= this.GetBitmap();

      // The copy gives the clone pixel data separate from whatever ToBitmap returned, so disposing
      // one snapshot leaves the other intact.
      if (nb!=null)
        nb=new System.Drawing.Bitmap(nb);

      newfe=new SnapShot(nb, TimeStamp, IsMarkable);
      newfe.ComponentID=this.ComponentID;
      // Markups are copied by encoding and decoding rather than by assigning the same MarkupData
      // reference. IsMarkable is passed through the constructor because XML leaves it out.
      newfe.EventMarkupBase64=this.EventMarkupBase64;
      newfe.PrimitiveMarkupBase64=this.PrimitiveMarkupBase64;
      
      return newfe;
    }


    /// <summary>
    /// Given an arraylist of SnapShots, call Dispose for each one and then clear the array
    /// </summary>
    /// <param name="snapshots"></param>
    public static void DisposeSnapShotArray(ArrayList snapshots)
    {
      // A null or empty list is left untouched. Clearing after disposal keeps disposed snapshots
      // from staying in the list.
      if (snapshots != null && snapshots.Count > 0)
      {
        foreach (SnapShot snap in snapshots)
        {
          snap.Dispose();
        }
        snapshots.Clear();
      }
    }
    #endregion

    /// <summary>
    /// creates a new ArrayList with a duplicate of all snapshots (and therefore all bitmaps) in the given arraylist.
    /// </summary>
    /// <param name="snapshots"></param>
    /// <returns></returns>
    public static ArrayList CloneSnapShotArray(ArrayList snapshots)
    {
      ArrayList newlist = new ArrayList();
      // The result is always a new list, empty for null or empty input.
      if (snapshots != null && snapshots.Count > 0)
      {
        foreach (SnapShot snap in snapshots)
        {
          SnapShot newsnap = snap.Clone();
          if (newsnap != null)
          {
            newlist.Add(newsnap);
          }
        }
      }
      return newlist;
    }

    /// <summary>
    /// saves all the snapshots in the given array to hard-disk under SnapShot#.jpg within the user-specified path or "C:\\temp\\" if not specified
    /// </summary>
    /// <param name="snapshots"></param>
    /// <returns></returns>
    public static void SaveSnapShots(ArrayList snapshots, string user_path)
    {
      // A null or empty user_path falls back to this folder. Files are numbered by list position,
      // so the third snapshot becomes SnapShot2.jpg in that folder.
      string path = "C:\\temp";
      if (user_path != null && user_path != "")
      {
        path = user_path;
      }
      long co = 0;
      foreach (SnapShot snap in snapshots)
      {
        string outs = System.IO.Path.Combine(path, "SnapShot" + co.ToString() + ".jpg");
        // An existing file with the same name is deleted first, so each run replaces the earlier
        // output.
        if (System.IO.File.Exists(outs))
        {
          System.IO.File.Delete(outs);
        }
        snap.GetBitmap().Save(outs);
        co++;
      }
    }


    /// <summary>
    /// dispose the snapshot class...
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private bool disposed = false;

    /// <summary>
    /// for use with Dispose pattern
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      // The flag makes repeated Dispose calls harmless. The finalizer path (disposing false)
      // touches no managed members.
      if (!this.disposed)
      {
        if (disposing)
        {
          if (mBitmap != null)
          {
            mBitmap.Dispose();
          }
          if (mPrimitiveMarkupData != null)
          {
            mPrimitiveMarkupData.Dispose();
          }
          if (mEventMarkupData != null)
          {
            mEventMarkupData.Dispose();
          }
        }
      }
      this.disposed = true;
    }

    // finalize w disposable pattern...
    ~SnapShot()
    {
      Dispose(false);
    }

    public string WriteXMLString()
    {
      XmlSerializer serializer = new XmlSerializer(typeof(SnapShot));
      StringWriter writer = new StringWriter();
      serializer.Serialize(writer, this);
      writer.Close();
      return writer.ToString();
    }

    public void ReadXMLString(string xml)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(SnapShot));
      StringReader rdr = new StringReader(xml);
      // XmlSerializer only creates new objects, so the result is read into a temporary snapshot
      // and its values are copied onto this one. IsMarkable is not carried over.
      SnapShot snap = (SnapShot)serializer.Deserialize(rdr);
      rdr.Close();
      
      // copy over values into this object...
      this.Base64Bitmap = snap.Base64Bitmap;
      this.EventMarkupBase64 = snap.EventMarkupBase64;
      this.PrimitiveMarkupBase64 = snap.PrimitiveMarkupBase64;
      this.TimeStamp = snap.TimeStamp;
      this.ComponentID = snap.ComponentID;
      snap.Dispose();
    }

    public override string ToString()
    {
      // The string includes the whole encoded image, so it can be very long.
      string[] strings = {Base64Bitmap, ComponentID.ToString(), EventMarkupBase64, PrimitiveMarkupBase64, TimeStamp.ToString()};
      return String.Join(", ", strings);
    }
  }
}
