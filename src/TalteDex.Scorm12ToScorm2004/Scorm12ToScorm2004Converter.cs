/*
 * Converts an unpacked SCORM 1.2 package into SCORM 2004 inside TempDirectory. The manifest and
 * each metadata file are rewritten in place by an XSLT, then their imsss:minNormalizedMeasure
 * values are rescaled. After a successful manifest conversion, four schema files are written
 * beside it. IsValidConverter unpacks the input and accepts it only when imsmanifest.xml has a
 * manifest root in the IMS 1.1.2 content-packaging namespace.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using TalteDex.ScormCore;
using TalteDex.Core;
namespace TalteDex.Scorm12ToScorm2004
{
    public class Scorm12ToScorm2004Converter : AbstractScormConverter
    {
        #region AbstractScormConverter Members

        protected override void ConvertManifest(ConversionLog log) 
        {
            //1) Convert manifest to 2004
            try
            {
                XMLUtil.ApplyXslt(ManifestFileName, ManifestFileName, ConversionResources.SCORM12_SCORM2004_Manifest);
            }
            catch (Exception ex)
            {
                ConversionLog.LogError(log, false, "Fatal error in manifest conversion.\\nApplying the SCORM12_SCORM2004_Manifest transformation.", ex);
                // Returning here skips the rescaling and the schema files, so a failed transform
                // leaves only the logged error.
                return;
            } 
            //SCORM requirement
            try
            {
                // Runs after the XSLT, so it patches the transformed file rather than the SCORM
                // 1.2 input.
                patchMasteryScoreValue(ManifestFileName, log);
            }
            catch (Exception ex)
            {
                ConversionLog.LogError(log, false, "Fatal error in manifest conversion.\\nPatching imsss:minNormalizedMeasure attributes value.", ex);
                return;
            }

            //2) Add necessary xsd files to the content package
            WriteStringToFile(Path.Combine(TempDirectory, "adlcp_v1p3.xsd"), ConversionResources.adlcp_v1p3);
            // The schemas go into TempDirectory, the same folder that ManifestFileName points
            // into.
            WriteStringToFile(Path.Combine(TempDirectory, "imscp_v1p1.xsd"), ConversionResources.imscp_v1p1);
            WriteStringToFile(Path.Combine(TempDirectory, "imsss_v1p0.xsd"), ConversionResources.imsss_v1p0);
            WriteStringToFile(Path.Combine(TempDirectory, "lomStrict.xsd"), ConversionResources.lomStrict);
        }

        protected override void ConvertMetadataFile(string metadatafile, ConversionLog log)
        {
            try{
                XMLUtil.ApplyXslt(metadatafile, metadatafile, ConversionResources.SCORM12_SCORM2004_Metadata);
            }
            catch (Exception ex)
            {
                ConversionLog.LogError(log, false, String.Format("Fatal error in metadata conversion.\\nApplying the SCORM12_SCORM2004_Metadata transformation to {0}.", metadatafile), ex);
                // On failure the mastery patch is skipped for this file. On success, exceptions
                // from the patch are not caught here and reach the caller.
                return;
            } 

            //SCORM requirement
            patchMasteryScoreValue(metadatafile, log);
        }

        private void patchMasteryScoreValue(string metadatafile, ConversionLog log)
        {
            // The delegate maps a 0–100 score onto -1 to 1. For example, 80 becomes (80-50)/50 =
            // 0.6, 50 becomes 0, and 0 becomes -1.
            patchValues(metadatafile, "imsss", "//imsss:minNormalizedMeasure/text()", delegate(float oldValue) { return (oldValue - 50) / 50; });
        }

        protected override void ApplyWrapper(ConversionLog log) 
        {
            ApplyWrapper(WrapperName, ConversionResources.esas2004);
        }
        #endregion

        private string WrapperName
        {
            get
            {
                return"esas2004.htm";
            }
        }

        #region IConverter Members

        public override string ManifestFileName
        {
            get { return Path.Combine(TempDirectory, "imsmanifest.xml"); }
        }

        public override string InputFormat
        {
            get { return SCORM_12_FORMAT; }
        }

        public override string OutputFormat
        {
            get { return SCORM_2004_FORMAT; }
        }

        public override bool IsValidConverter()
        {
            // This log is local and never returned, so messages from UnPack are not passed to the
            // caller.
            ConversionLog log = new ConversionLog();
            //1. Unpack input file
            this.UnPack(log);

            //2. Check is the input folder contains a valid Package

            //2.1.Does imsmanifest.xml exist ?
            if (!File.Exists(ManifestFileName))
            {
                return false;
            }

            try
            {
                //2.2. Does imsmanifest.xml conform to SCORM 1.2 requirements ?
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTD or schema references in the manifest are not
                // fetched while it loads.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(ManifestFileName);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                nsmgr.AddNamespace("imscp_12", "http://www.imsproject.org/xsd/imscp_rootv1p1p2");
                XmlNode node = xmlDoc.SelectSingleNode("/imscp_12:manifest", nsmgr);
                return node != null;
            }
            catch
            {
                // Any load or XPath failure, such as malformed XML, is treated as an invalid
                // package rather than thrown.
                return false;
            }
        }
        
        #endregion
    }
}
