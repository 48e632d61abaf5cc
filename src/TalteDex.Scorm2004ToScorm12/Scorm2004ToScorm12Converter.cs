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
        /// <summary>
        /// The transform must run first because the patch looks for adlcp elements in the converted
        /// manifest. A failure in either step returns before the schema files are written.
        /// </summary>
        protected override void ConvertManifest(ConversionLog log)
        {
            //1) Convert manifest to 1.2
            try
            {
                XMLUtil.ApplyXslt(ManifestFileName, ManifestFileName, ConversionResources.SCORM2004_SCORM12_Manifest);
            }
            catch (Exception ex)
            {
                ConversionLog.LogError(log, false, "Fatal error in manifest conversion.\nApplying the SCORM2004_SCORM12_Manifest transformation.", ex);
                return;
            }
            //SCORM requirement
            try
            {
                // Inverse of the 1.2-to-2004 mapping: 0.6 becomes 0.6 * 50 + 50 = 80, 0 becomes
                // 50, and -1 becomes 0.
                patchValues(ManifestFileName, "adlcp", "//adlcp:masteryscore/text()", delegate(float oldValue) { return oldValue * 50 + 50; });
            }
            catch (Exception ex)
            {
                ConversionLog.LogError(log, false, "Fatal error in manifest conversion.\nPatching adlcp:masteryscore values.", ex);
                return;
            }

            //2) Add necessary xsd files to the content package
            WriteStringToFile(Path.Combine(TempDirectory, "imscp_rootv1p1p2.xsd"), ConversionResources.imscp_rootv1p1p2);
            WriteStringToFile(Path.Combine(TempDirectory, "adlcp_rootv1p2.xsd"), ConversionResources.adlcp_rootv1p2);
            WriteStringToFile(Path.Combine(TempDirectory, "imsmd_rootv1p2p1.xsd"), ConversionResources.imsmd_rootv1p2p1);
        }

        /// <summary>
        /// Metadata files get no score patch in this direction. A failed transform is only logged,
        /// so ConvertMetadataFiles goes on to the next file, and Convert stops once the loop ends
        /// because the log has errors.
        /// </summary>
        protected override void ConvertMetadataFile(string metadatafile, ConversionLog log)
        {
            try
            {
                XMLUtil.ApplyXslt(metadatafile, metadatafile, ConversionResources.SCORM2004_SCORM12_Metadata);
            }
            catch (Exception ex)
            {
                ConversionLog.LogError(log, false, String.Format("Fatal error in metadata conversion.\nApplying the SCORM2004_SCORM12_Metadata transformation to {0}.", metadatafile), ex);
            }
        }

        protected override void ApplyWrapper(ConversionLog log)
        {
            ApplyWrapper("esas12.htm", ConversionResources.esas12);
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
            get { return SCORM_2004_FORMAT; }
        }

        public override string OutputFormat
        {
            get { return SCORM_12_FORMAT; }
        }

        


        /// <summary>
        /// Unpacks the source itself, replacing any earlier extraction, and keeps its log to
        /// itself. An unpack failure therefore appears only as a missing manifest.
        /// </summary>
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
                // The root must be manifest in this namespace. Any load or parse error gives
                // false.
                ns.AddNamespace("imscp_2004", "http://www.imsglobal.org/xsd/imscp_v1p1");

                // Check if there is a manifest root element
                XmlNode manifestRoot = manifest.SelectSingleNode("/imscp_2004:manifest", ns);

                return (manifestRoot != null);

            }
            catch
            {
                // If anything goes wrong, this is not a manifest
                return false;
            }




        }
    }
}
