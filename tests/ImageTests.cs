/*
 * Round-trips the image and data carriers through base64, XML, files and temporary directories:
 * SerializableBitmap as inline data or as a file URI, SerializableDataFile, MarkupData, SnapShot
 * with its clone and save, and ComponentSnapShot. SerializableBitmap's URI mode runs on static
 * settings shared by the whole process, so the test that sets them puts each one back in a finally
 * block. The tests that write files make a fresh directory under the temp path and delete it
 * afterwards.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Serialization;
using AldeVex.IO;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// Wraps a data file with a field after it, so the XML test shows that reading the file's
        /// element leaves the following element to be read.
        /// </summary>
        public class Holder
        {
            public SerializableDataFile File;
            public string After;
        }

        private static Bitmap TestBitmap()
        {
            return TestImagery.GetTestBitmap("Test", 12, new Size(64, 48), PixelFormat.Format24bppRgb);
        }

        private static string TempDir()
        {
            // A Guid in the name keeps tests from sharing a directory; each caller deletes it in a
            // finally block.
            string dir = Path.Combine(Path.GetTempPath(), "i9-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void SerializableBitmapKeepsImageAsDataOrAsUri()
        {
            SerializableBitmap original = new SerializableBitmap(TestBitmap());
            SerializableBitmap decoded = SerializableBitmap.FromBase64String(original.ToBase64String());
            Assert.Equal(new Size(64, 48), decoded.ToBitmap().Size);
            // A two-character string is refused with an ArgumentException naming the data
            // parameter.
            ArgumentException ex = Assert.Throws<ArgumentException>(() => SerializableBitmap.FromBase64String("AA"));
            Assert.Equal("data", ex.ParamName);

            string dir = TempDir();
            TemporaryFileManager files = new TemporaryFileManager();
            files.LocalStorageDirectory = dir;
            try
            {
                SerializableBitmap.GlobalSerializeAsURIFlag = true;
                // With the flag set but no temporary file manager, asking for the URI fails.
                Assert.Throws<ApplicationException>(() => original.ImageURI);
                SerializableBitmap.GlobalSerializeAsURITemporaryFileManager = files;
                SerializableBitmap.GlobalSerializeAsURIPrefix = "snap";
                // With a manager and prefix, the URI names a file under the manager's directory
                // that holds the full 64-by-48 image, and Data comes back empty.
                string uri = original.ImageURI;
                Assert.StartsWith("file://" + dir, uri);
                Assert.Equal(new Size(64, 48), new Bitmap(TemporaryFileManager.ExtractFilenameFromURI(uri)).Size);
                Assert.Empty(original.Data);
                // Empty Data, as written while the flag is set, reads back as no bitmap.
                XmlSerializer xs = new XmlSerializer(typeof(SerializableBitmap));
                StringWriter w = new StringWriter();
                xs.Serialize(w, original);
                Assert.Null(((SerializableBitmap)xs.Deserialize(new StringReader(w.ToString()))).ToBitmap());
            }
            finally
            {
                // These settings are static, so leaving them set would change how every later
                // SerializableBitmap serializes.
                SerializableBitmap.DeactivateSerializationAsURI();
                SerializableBitmap.GlobalSerializeAsURITemporaryFileManager = null;
                SerializableBitmap.GlobalSerializeAsURIPrefix = null;
                Directory.Delete(dir, true);
            }
            // Once deactivated, ImageURI is an empty string rather than a written file.
            Assert.Equal(string.Empty, original.ImageURI);
        }

        [Fact]
        public void SerializableDataFileCarriesBytesThroughFilesBase64AndXml()
        {
            string dir = TempDir();
            try
            {
                string path = Path.Combine(dir, "data.bin");
                // The value 250 checks that a byte above 127 survives the trip through a file.
                new SerializableDataFile(new byte[] { 1, 2, 3, 250 }).ToFile(path);
                SerializableDataFile file = new SerializableDataFile(path);
                Assert.Equal(new byte[] { 1, 2, 3, 250 }, file.FileData);

                SerializableDataFile copy = new SerializableDataFile();
                copy.FromBase64String(file.ToBase64String());
                Assert.Equal(file.FileData, copy.FileData);
                ArgumentException ex = Assert.Throws<ArgumentException>(() => copy.FromBase64String("AA"));
                Assert.Equal("data", ex.ParamName);

                SerializableDataFile read = new SerializableDataFile();
                read.ReadXMLString(file.WriteXMLString());
                Assert.Equal(file.FileData, read.FileData);

                XmlSerializer xs = new XmlSerializer(typeof(Holder));
                StringWriter w = new StringWriter();
                xs.Serialize(w, new Holder { File = file, After = "kept" });
                Holder back = (Holder)xs.Deserialize(new StringReader(w.ToString()));
                Assert.Equal(file.FileData, back.File.FileData);
                Assert.Equal("kept", back.After);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void MarkupDataDecodesToStretchedBitmapAndImage()
        {
            MemoryStream png = new MemoryStream();
            TestBitmap().Save(png, ImageFormat.Png);
            MarkupData markup = MarkupData.FromBase64String(Convert.ToBase64String(png.ToArray()));
            Assert.Equal(png.ToArray(), markup.Data);
            Assert.Equal(Convert.ToBase64String(png.ToArray()), markup.ToBase64String());
            // ToBitmap returns a bitmap at ImageFactory.ImageSize whatever the source size, while
            // ToMetafile keeps the PNG's own 64 by 48.
            Assert.Equal(ImageFactory.ImageSize, markup.ToBitmap().Size);
            Assert.Equal(new Size(64, 48), markup.ToMetafile().Size);
            // Instances built from the same bytes are equal and hash alike.
            MarkupData same = MarkupData.FromBase64String(markup.ToBase64String());
            Assert.Equal(markup, same);
            Assert.Equal(markup.GetHashCode(), same.GetHashCode());

            // Three bytes that are no image yield null from ToBase64String, and the two-character
            // string is refused.
            Assert.Null(new MarkupData(new MemoryStream(new byte[] { 1, 2, 3 })).ToBase64String());
            Assert.Throws<ArgumentException>(() => MarkupData.FromBase64String("AA"));
        }

        [Fact]
        public void SnapShotsRoundTripCloneAndSave()
        {
            SnapShot snap = new SnapShot(TestBitmap(), new DateTime(2020, 1, 2, 3, 4, 5), true);
            snap.ComponentID = Guid.NewGuid();
            snap.SetEventMarkupData(new MarkupData(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 })));

            SnapShot read = new SnapShot();
            // The XML round trip keeps ID, time stamp and event markup; the primitive markup,
            // never set, reads back as null.
            read.ReadXMLString(snap.WriteXMLString());
            Assert.Equal(snap.ComponentID, read.ComponentID);
            Assert.Equal(snap.TimeStamp, read.TimeStamp);
            Assert.Equal(snap.EventMarkupBase64, read.EventMarkupBase64);
            Assert.Null(read.PrimitiveMarkupBase64);
            Assert.Equal(new Size(64, 48), read.GetBitmap().Size);

            SnapShot clone = snap.Clone();
            // Clone gives the copy its own bitmap object rather than sharing one.
            Assert.NotSame(snap.GetBitmap(), clone.GetBitmap());
            Assert.True(clone.IsMarkable);
            Assert.Equal(snap.EventMarkupBase64, clone.EventMarkupBase64);

            ComponentSnapShot component = new ComponentSnapShot { ImageUrl = "file:///tmp/a.jpg", TimeStamp = snap.TimeStamp, ComponentID = snap.ComponentID };
            ComponentSnapShot copy = new ComponentSnapShot();
            copy.ReadXMLString(component.WriteXMLString());
            Assert.Equal(component.ToString(), copy.ToString());

            string dir = TempDir();
            try
            {
                Bitmap small = TestImagery.GetTestBitmap("Small", 12, new Size(32, 24), PixelFormat.Format24bppRgb);
                // Each snapshot goes to SnapShot followed by its list index and .jpg, which the
                // two different sizes tell apart.
                SnapShot.SaveSnapShots(new ArrayList { snap, new SnapShot(small, snap.TimeStamp, false) }, dir);
                Assert.Equal(new Size(64, 48), new Bitmap(Path.Combine(dir, "SnapShot0.jpg")).Size);
                Assert.Equal(new Size(32, 24), new Bitmap(Path.Combine(dir, "SnapShot1.jpg")).Size);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TestSerializableBitmapWritesItsRoundTripFiles()
        {
            string dir = TempDir();
            string cwd = Environment.CurrentDirectory;
            try
            {
                // TestSerializableBitmap.Test writes its files into the current directory, a
                // process-wide setting, so it is pointed at the temp directory and restored in
                // finally.
                Environment.CurrentDirectory = dir;
                TestSerializableBitmap.Test("bitmap.xml");
                Assert.Equal(new Size(320, 240), new Bitmap(Path.Combine(dir, "contained_bitmap.xml.bmp")).Size);
                Assert.True(File.Exists(Path.Combine(dir, "reconstructed.bmp")));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }
    }
}
