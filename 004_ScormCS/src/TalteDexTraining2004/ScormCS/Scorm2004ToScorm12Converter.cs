using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using TalteDex.Core;
using TalteDex.ScormCore;



namespace TalteDex.Scorm2004ToScorm12
{
    /// <summary>
    /// A converter designed to convert ADL SCORM 2004 to ADL SCORM 1.2 manifests and packages
    /// </summary>
    public class Scorm2004ToScorm12Converter : AbstractScormConverter
    {
        protected override void ConvertManifest(ConversionLog log)
        {
            throw new NotImplementedException("Manifest conversion is not yet implemented");

        }
        protected override List<string> ListMetadataFiles(ConversionLog log)
        {
            throw new NotImplementedException("List metadata files operation is not yet implemented");
        }

        protected override void ConvertMetadataFile(string metadatafile, ConversionLog log)
        {
            throw new NotImplementedException("Metadata files conversion is not yet implemented");
        }

        protected override void ApplyWrapper(ConversionLog log)
        {
            throw new NotImplementedException("Api wrapping is not yet implemented");
        }

        public override string ManifestFileName
        {
            get
            {
                return Path.Combine(TempDirectory, "imsmanifest.xml");
            }
        }
        public override string InputFormat
        {
            get { return "ADL SCORM 2004"; }
        }

        public override string OutputFormat
        {
            get { return "ADL SCORM 1.2"; }
        }

        


        public override bool IsValidConverter()
        {

            // First we ensure that the package contains a manifest file
            ConversionLog log = new ConversionLog();

            UnPack(log);

            if (!File.Exists(ManifestFileName))
                return false;

            // Then we open it and ensure that it has a content packaging manifest root
            try
            {
                XmlDocument manifest = new XmlDocument();
                manifest.Load(ManifestFileName);

                // Create a prefix for the content packaging scheme
                XmlNamespaceManager ns = new XmlNamespaceManager(manifest.NameTable);
                ns.AddNamespace("imscp_2004", "http://www.imsglobal.org/xsd/imscp_v1p1");

                // Check if there is a manifest root element
                XmlNode firstOrganization = manifest.SelectSingleNode("/imscp_2004:manifest", ns);

                return (firstOrganization != null);

            }
            catch
            {
                // If anything goes wrong, this is not a manifest
                return false;
            }




        }
    }
}
