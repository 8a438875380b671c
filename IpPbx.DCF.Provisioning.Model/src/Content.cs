/*
 * Describes a vendor package (id, version, vendor, assembly, and lists of template, image,
 * language and issuer file names) and converts it to and from XML. A single shared XmlSerializer
 * backs all four methods: Serialize and SerializeToFile write indented XML, and Deserialize and
 * DeserializeFromFile read it back from a string or a file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace IpPbx.DCF.Provisioning.Model
{
    public class Content
    {
        /// <summary>
        /// Built once for the Content type and reused by every serialize and deserialize call
        /// below.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof (Content));

        public Content()
        {
            // Only Issuer starts as an empty list; Templates, Images and LanguageFiles stay null
            // until assigned or filled by deserialization.
            Issuer = new List<string>();
        }

        [XmlAttribute]
        public string PackageId { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        public string VendorName { get; set; }

        public string AssemblyFileName { get; set; }

        /// <summary>
        /// Each list is written as a wrapper element named after the property, with one Filename
        /// child per entry, e.g.
        /// &lt;Templates&gt;&lt;Filename&gt;a.tpl&lt;/Filename&gt;&lt;/Templates&gt;.
        /// </summary>
        [XmlArrayItem(typeof (string), ElementName = "Filename")]
        public List<string> Templates { get; set; }

        [XmlArrayItem(typeof (string), ElementName = "Filename")]
        public List<string> Images { get; set; }

        [XmlArrayItem(typeof (string), ElementName = "Filename")]
        public List<string> LanguageFiles { get; set; }

        [XmlArrayItem(typeof (string), ElementName = "Filename")]
        public List<string> Issuer { get; set; }

        public string Serialize()
        {
            using (var sw = new StringWriter())
            {
                // Newlines inside values are written as character entities, so they come back
                // unchanged when the XML is read again.
                var ws = new XmlWriterSettings {NewLineHandling = NewLineHandling.Entitize, NewLineOnAttributes = false, Indent = true, Encoding = Encoding.UTF8};
                var xmlWriter = XmlWriter.Create(sw, ws);
                Serializer.Serialize(xmlWriter, this);
                // Close flushes the XmlWriter's buffered output into sw; reading sw before this
                // would return incomplete XML.
                xmlWriter.Close();
                return sw.ToString();
            }
        }

        public void SerializeToFile(string fileName)
        {
            var ws = new XmlWriterSettings {NewLineHandling = NewLineHandling.Entitize, NewLineOnAttributes = false, Indent = true, Encoding = Encoding.UTF8};
            var fi = new FileInfo(fileName);
            if (fi.Exists)
            {
                fi.Delete();
            }
            using (var xmlWriter = XmlWriter.Create(fileName, ws))
            {
                Serializer.Serialize(xmlWriter, this);
            }
        }

        public static Content Deserialize(string xmlDoc)
        {
            using (var xmlReader = XmlReader.Create(new StringReader(xmlDoc)))
            {
                // Malformed XML, or a root element other than Content, makes XmlSerializer throw
                // InvalidOperationException rather than return null.
                return Serializer.Deserialize(xmlReader) as Content;
            }
        }

        public static Content DeserializeFromFile(string filename)
        {
            using (var xmlReader = XmlReader.Create(filename))
            {
                return Serializer.Deserialize(xmlReader) as Content;
            }
        }
    }
}
