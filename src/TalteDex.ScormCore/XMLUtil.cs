/*
 * Shared XML helpers: running an XSLT stylesheet with pretty-printed output, re-indenting an XML
 * file, and building a namespace manager from a document's own declarations so XPath queries can
 * use its prefixes.
 */
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Text;


namespace TalteDex.ScormCore
{
    public static class XMLUtil
    {

        /// <summary>
        /// The xslt argument is the stylesheet text itself; the result is buffered in memory, then
        /// re-parsed and written indented to target by Beautify.
        /// </summary>
        public static void ApplyXslt(string source, string target, string xslt)
        {
            XsltArgumentList xslArg = new XsltArgumentList();
            XslCompiledTransform xslCompiledTransform = new XslCompiledTransform();
            StringReader stringReader = new StringReader(xslt);
            xslCompiledTransform.Load(new XmlTextReader(stringReader));

            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, XmlWriterSettings))
                {
                    xslCompiledTransform.Transform(source, xslArg, writer);
                    // Flushing before Beautify makes sure the whole result is in the stream it
                    // rewinds and reads.
                    writer.Flush();
                }
                Beautify(stream, target);
            }
        }

        public static void Beautify(string source, string target)
        {
            // FileShare.ReadWrite allows opening a file that other handles still hold open for
            // writing.
            using (FileStream stream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Beautify(stream, target);
            }
        }

        public static void Beautify(Stream source, string target)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            // Rewinding lets a stream that was just written be read from its start.
            source.Position = 0;
            xmlDocument.Load(source);
            using (XmlWriter writer = XmlWriter.Create(target, XmlWriterSettings))
            {
                xmlDocument.Save(writer);
            }
        }

        /// <summary>
        /// Scans every element, keeping the first declaration seen for each prefix. The first
        /// default namespace is registered under both the empty prefix and "ns", because XPath
        /// needs a prefix to match names in a default namespace.
        /// </summary>
        public static XmlNamespaceManager getXmlNamespaceManager(XmlDocument document)
        {
            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(document.NameTable);
            XmlNodeList xmlNodeList = document.SelectNodes("//*");
            foreach (XmlNode node in xmlNodeList)
            {
                XmlAttributeCollection attributes = node.Attributes;
                foreach (XmlAttribute attrib in attributes)
                {
                    if ("http://www.w3.org/2000/xmlns/" == attrib.NamespaceURI)
                    {
                        if (attrib.LocalName == "xmlns")
                        {
                            if (!xmlnsManager.HasNamespace("ns"))
                            {
                                xmlnsManager.AddNamespace(string.Empty, attrib.Value);
                                xmlnsManager.AddNamespace("ns", attrib.Value);
                            }
                        }
                        else if (!xmlnsManager.HasNamespace(attrib.LocalName))
                        {
                            xmlnsManager.AddNamespace(attrib.LocalName, attrib.Value);
                        }
                    }
                }
            }
            return xmlnsManager;
        }

        /// <summary>
        /// Each access builds a new settings object, so callers may change it without affecting
        /// other writers; attributes go on separate indented lines.
        /// </summary>
        public static XmlWriterSettings XmlWriterSettings
        {
            get
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "  ";
                settings.ConformanceLevel = ConformanceLevel.Document;
                settings.Encoding = Encoding.UTF8;
                settings.NewLineOnAttributes = true;
                settings.OmitXmlDeclaration = false;
                return settings;
            }
        }
    }
}
