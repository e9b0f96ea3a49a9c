/*
 * Converts data contract objects to and from strings. The Json pair writes and reads UTF-8 bytes
 * in a MemoryStream with DataContractJsonSerializer, and the XML pair goes through StringWriter
 * and StringReader with DataContractSerializer. Each call builds a new serializer for the static
 * type T. Text made by one pair is read back only by the matching pair, called with the same T.
 */
namespace Fenrotor.Runtime.Serialization
{
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Data contract objects to and from JSON (DataContractJsonSerializer) and XML
    /// (DataContractSerializer) text.
    /// </summary>
    public static class DataContractSerializerUtil
    {
        public static string JsonSerialize<T>(T obj)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                // ToArray copies only the bytes written, not the stream's unused capacity, before
                // they are decoded as UTF-8.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T JsonDeserialize<T>(string json)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            // A null json throws in GetBytes before any reading starts. Text that does not fit T's
            // contract throws from ReadObject.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)serializer.ReadObject(stream);
            }
        }

        public static string Serialize<T>(T obj)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                // OmitXmlDeclaration leaves out the "<?xml ...?>" header, which over a
                // StringWriter would name UTF-16 as its encoding.
                using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    serializer.WriteObject(xmlWriter, obj);
                }
                // This runs only after the inner using has disposed the XmlWriter, which flushes
                // its buffer into the StringWriter. Reading any earlier could give partial or
                // empty text.
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)serializer.ReadObject(reader);
            }
        }
    }
}
