/*
 * Exercises SerializableBitmap three ways and writes each result out as an image file so the
 * copies can be compared by eye: a Base64 round trip through PNG, an XmlSerializer round trip of a
 * bare SerializableBitmap, and the same XML round trip with the bitmap nested inside another
 * class. The first two images go to the working directory, and the XML files and their decoded
 * images go next to the given file name. Any exception in the nested case is printed and then
 * rethrown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Serialization;

namespace Util
{
    /// <summary>
    /// Round-trip test for SerializableBitmap serialization.
    /// </summary>
    public class TestSerializableBitmap
    {
        /// <summary>
        /// A class with a SerializableBitmap as a member.
        /// </summary>
        public class BitmapContainer
        {
            /// <summary>
            /// These public fields are written by XmlSerializer next to the Bitmap element, so the
            /// nested case checks SerializableBitmap as one member among ordinary values.
            /// </summary>
            public DateTime TestTime = DateTime.Now;
            public string Name = "Some Container Class";
            public SerializableBitmap Bitmap = new SerializableBitmap(TestImagery.GetTestBitmap(
                "Contained",
                48,
                new System.Drawing.Size(320,240), 
                System.Drawing.Imaging.PixelFormat.Format24bppRgb));
        }

        /// <summary>
        /// Test an actual serialization.
        /// </summary>
        /// <param name="filename">File to serialize to and deserialize from</param>
        public static void Test(string filename)
        {
            // SerializableBitmap test first
            string outputFileName = "original.bmp";
            Console.WriteLine("Preparing test image...");
            Bitmap bitmap = TestImagery.GetTestBitmap(
                "Original",
                48,
                new System.Drawing.Size(320,240), 
                PixelFormat.Format24bppRgb);
            
            bitmap.Save(outputFileName);
            Console.WriteLine("Saved test image to " + outputFileName);
            
            SerializableBitmap serializableBitmap = new SerializableBitmap(bitmap);
            
            // PNG is lossless, so this copy should match the original pixel for pixel;
            // FromBase64String rejects strings shorter than 4 characters, which a 320×240 image
            // never produces.
            string base64String = serializableBitmap.ToBase64String(ImageFormat.Png);
            SerializableBitmap newSerializable = SerializableBitmap.FromBase64String(base64String);

            // re-write the image to verify we can reconstructs correctly from string
            newSerializable.ToBitmap().Save("reconstructed.bmp");
            
            TextWriter writer = new StreamWriter(filename);
            Console.WriteLine("Serializing " + serializableBitmap.ToString() + " to " + filename);

            // create the serializer and serialize the object
            XmlSerializer serializer = new XmlSerializer(serializableBitmap.GetType(), "");
            // XmlSerializer writes the public Data and ImageURI properties; with
            // GlobalSerializeAsURIFlag clear, Data carries the image re-encoded as JPEG and
            // ImageURI is empty, so this copy is lossy, unlike the PNG round trip above.
            serializer.Serialize(writer, serializableBitmap);
            writer.Close();

            Console.WriteLine("Done serializing " + serializableBitmap.ToString());
            Console.WriteLine("Deserializing from " + filename);
            
            TextReader reader = new StreamReader(filename);
            XmlSerializer deserializer = new XmlSerializer(typeof(SerializableBitmap), "");
            
            // Reading the XML sets Data, which decodes the bytes into a new Bitmap; the ImageURI
            // setter ignores its value.
            SerializableBitmap deserializedBitmap = (SerializableBitmap)deserializer.Deserialize(reader);
            reader.Close();

            Console.WriteLine("Done deserializing from " + filename);

            string outputFilename = filename + ".bmp";
            Console.WriteLine("Writing deserialized image to " + outputFilename);
            deserializedBitmap.ToBitmap().Save(filename + ".bmp");

            // Keeps the second XML file in the same folder as the first, e.g. "out/test.xml" gives
            // "out/contained_test.xml".
            string containedFilename = Path.Combine(Path.GetDirectoryName(filename), "contained_" + Path.GetFileName(filename));
            TextWriter containedWriter = new StreamWriter(containedFilename);
            
            BitmapContainer container = new BitmapContainer();
            Console.WriteLine("Serializing " + container.ToString() + " to " + containedFilename);

            // create the serializer and serialize the object
            XmlSerializer containedSerializer;
            // The catch prints the full exception and rethrows it unchanged with throw; the
            // finally closes the writer so the file is released whether or not serialization
            // succeeded.
            try
            {
                containedSerializer = new XmlSerializer(typeof(BitmapContainer));
                containedSerializer.Serialize(containedWriter, container);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
            finally
            {
                containedWriter.Close();
            }

            Console.WriteLine("Done serializing " + container.ToString());
            Console.WriteLine("Deserializing from " + containedFilename);
            
            TextReader containedReader = new StreamReader(containedFilename);
            BitmapContainer containedDeserialized = null;
            XmlSerializer containedDeserializer;
            try
            {
                containedDeserializer = new XmlSerializer(typeof(BitmapContainer));
                // The deserializer builds the container through its parameterless constructor, so
                // the field initializers run and draw a test image before the XML values are read.
                containedDeserialized = (BitmapContainer)containedDeserializer.Deserialize(containedReader);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
            finally
            {
                containedReader.Close();
            }

            Console.WriteLine("Done deserializing from " + containedFilename);

            string containedOutputFilename = containedFilename + ".bmp";
            Console.WriteLine("Writing deserialized contained bitmap to " + containedOutputFilename);
            // Failures above are rethrown, so this line runs only after Deserialize has returned;
            // the image is saved beside its XML file with .bmp appended.
            containedDeserialized.Bitmap.ToBitmap().Save(containedOutputFilename);

        }
    }
}
