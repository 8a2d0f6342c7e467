/*
 * A string-to-string dictionary whose XML form is one Item element per pair, with the key in its
 * Key attribute and the value as text. ReadXml reads back what WriteXml writes.
 */
namespace ProjectBase.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// A string to string dictionary that can be copied, cloned and written as XML
    /// (<c>&lt;Dictionary&gt;&lt;Item Key="k"&gt;value&lt;/Item&gt;&lt;/Dictionary&gt;</c>).
    /// </summary>
    [Serializable]
    public class Dictionary : Dictionary<string, string>, ICloneable, IXmlSerializable
    {
        public Dictionary()
        {
        }

        public Dictionary(IDictionary<string, string> dictionary)
            : base(dictionary)
        {
        }

        public object Clone()
        {
            return new Dictionary(this);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Clear first, so reading replaces the contents instead of merging into them.
            Clear();
            // An empty element such as <Dictionary/> has no end tag, so this is noted before
            // ReadStartElement consumes it; ReadEndElement would fail on it.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            // MoveToContent skips whitespace and ends the loop at the end tag. Every child element
            // is read as a pair whatever its name, and a repeated Key keeps the last value.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                string key = reader.GetAttribute("Key");
                this[key] = reader.ReadElementContentAsString();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<string, string> item in this)
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Key", item.Key);
                writer.WriteString(item.Value);
                writer.WriteEndElement();
            }
        }
    }
}
