/*
 * Turns values of T into XML text and back with one XmlSerializer per helper. Also copies an
 * XElement into an XmlElement.
 */
namespace ProjectBase.Utils
{
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Turns objects of type T into XML text and back with the XmlSerializer.
    /// </summary>
    public class XmlHelper<T>
    {
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));

        public string Serialize(T value, bool withXmlDeclaration)
        {
            // With a StringWriter target the Encoding setting is not used; a declaration, when
            // written, names the StringWriter's UTF-16.
            var settings = new XmlWriterSettings { OmitXmlDeclaration = !withXmlDeclaration, Encoding = new UTF8Encoding(false) };
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer adding xsi and
            // xsd declarations to the root.
            namespaces.Add(string.Empty, string.Empty);
            using (var text = new StringWriter())
            {
                // The writer is disposed before ToString, so all it buffered is flushed into the
                // text.
                using (XmlWriter writer = XmlWriter.Create(text, settings))
                {
                    _serializer.Serialize(writer, value, namespaces);
                }

                return text.ToString();
            }
        }

        public T Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)_serializer.Deserialize(reader);
            }
        }
    }

    public static class XElementExtensions
    {
        public static XmlElement ToXmlElement(this XElement element)
        {
            // The element is copied through a reader into a new XmlDocument, so the result belongs
            // to that document and not to the element's tree.
            var document = new XmlDocument();
            using (XmlReader reader = element.CreateReader())
            {
                document.Load(reader);
            }

            return document.DocumentElement;
        }
    }
}
