/*
 * Writes each entry as an item element holding key and value elements, each wrapping whatever the
 * key or value type's own XmlSerializer emits, and reads that same shape back. ReadXml starts on
 * the dictionary's own element and must consume it through its end tag. WriteXml writes only the
 * content, because XmlSerializer supplies the outer element.
 */
namespace Fenrotor.Collections.Generic
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// A Dictionary that XmlSerializer can write and read (item/key/value elements), and that
    /// stays binary-serializable like its base.
    /// </summary>
    [Serializable]
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        /// <summary>
        /// Lets binary deserialization rebuild the entries through the base Dictionary.
        /// </summary>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // An empty element such as <dictionary/> has no end tag. Returning right after
            // stepping past it keeps ReadEndElement from consuming the next node.
            bool empty = reader.IsEmptyElement;
            reader.Read();
            if (empty) return;

            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            // Stops at the first node that is not an item element, normally the closing tag.
            while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "item")
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // Uses the indexer instead of Add, so a duplicate key keeps its last value instead
                // of throwing.
                this[key] = value;
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
