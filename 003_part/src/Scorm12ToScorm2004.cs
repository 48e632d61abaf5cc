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
        #region AbstractIMSConverter Members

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
                return;
            } 
            //SCORM requirement
            try
            {
                patchMasteryScoreValue(ManifestFileName, log);
            }
            catch (Exception ex)
            {
                ConversionLog.LogError(log, false, "Fatal error in manifest conversion.\\nPatching imsss:minNormalizedMeasure attributes value.", ex);
                return;
            }

            //2) Add necessary xsd files to the content package
            WriteStringToFile(Path.Combine(TempDirectory, "adlcp_v1p3.xsd"), ConversionResources.adlcp_v1p3);
            WriteStringToFile(Path.Combine(TempDirectory, "imscp_v1p1.xsd"), ConversionResources.imscp_v1p1);
            WriteStringToFile(Path.Combine(TempDirectory, "imsss_v1p0.xsd"), ConversionResources.imsss_v1p0);
            WriteStringToFile(Path.Combine(TempDirectory, "lomStrict.xsd"), ConversionResources.lomStrict);
        }

        protected override List<string> ListMetadataFiles(ConversionLog log) 
        {
            List<string> ret = new List<string>();
            //1) read manifest
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(ManifestFileName);
            XmlNamespaceManager nsmgr = XMLUtil.getXmlNamespaceManager(xmlDoc);

            //2) get metadata location
            XmlNodeList hrefAttrs = xmlDoc.SelectNodes("//ns:metadata/adlcp:location/text()", nsmgr);
            foreach (XmlNode attr in hrefAttrs)
            {
                string metadataPath = Path.Combine(TempDirectory, attr.Value);
                if (IsInsideTempDirectory(metadataPath))
                {
                    ret.Add(metadataPath);
                }
            }
            return ret;
        }

        private bool IsInsideTempDirectory(string path)
        {
            try
            {
                string baseDir = Path.GetFullPath(String.IsNullOrEmpty(TempDirectory) ? Directory.GetCurrentDirectory() : TempDirectory);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }
                return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override void ConvertMetadataFile(string metadatafile, ConversionLog log)
        {
            try{
                XMLUtil.ApplyXslt(metadatafile, metadatafile, ConversionResources.SCORM12_SCORM2004_Metadata);
            }
            catch (Exception ex)
            {
                ConversionLog.LogError(log, false, String.Format("Fatal error in metadata conversion.\\nApplying the SCORM12_SCORM2004_Metadata transformation to {0}.", metadatafile), ex);
                return;
            } 

            //SCORM requirement
            patchMasteryScoreValue(metadatafile, log);
        }

        private void patchMasteryScoreValue(string metadatafile, ConversionLog log)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(metadatafile);
            XmlNamespaceManager nsmgr = XMLUtil.getXmlNamespaceManager(xmlDoc);
            
            if (!nsmgr.HasNamespace("imsss"))
            {
                return;
            }

            XmlNodeList hrefAttrs = xmlDoc.SelectNodes("//imsss:minNormalizedMeasure/text()", nsmgr);
            foreach (XmlNode attr in hrefAttrs)
            {
                float oldValue = 0;
                float.TryParse(attr.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out oldValue);

                float newValue = (oldValue - 50) / 50;

                attr.Value = newValue.ToString(CultureInfo.InvariantCulture);
            }

            xmlDoc.Save(metadatafile);
        }

        protected override void ApplyWrapper(ConversionLog log) 
        {
            WriteStringToFile(Path.Combine(TempDirectory, "esas2004.htm"), ConversionResources.esas2004);

            //patch the manifest
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(ManifestFileName);
            XmlNamespaceManager nsmgr = XMLUtil.getXmlNamespaceManager(xmlDoc);

            XmlNodeList resourceNodes = xmlDoc.SelectNodes("//ns:resource[@href]", nsmgr);
            foreach (XmlNode resourceNode in resourceNodes)
            {
                patchHref(xmlDoc, resourceNode);
            }
            xmlDoc.Save(ManifestFileName);
        }
        #endregion

        private void WriteStringToFile(string filename, string value)
        {
            using (StreamWriter outputStreamWriter = new StreamWriter(filename))
            {
                outputStreamWriter.Write(value);
            }
        }

        private void patchHref(XmlDocument doc, XmlNode node)
        {
            string oldHref = node.Attributes["href"].Value;

            //external resource
            if ("" == oldHref) 
            {
                return;
            }

            string newHref = oldHref;
            string pageURL = this.WrapperName + "?sco=" + oldHref.Replace("&", "&amp;").Replace("#", "%23");
            
            node.Attributes["href"].Value = pageURL;
            
            XmlElement newChildNode = doc.CreateElement("file");
            newChildNode.SetAttribute("href", newHref);
            XmlNode fileNode = doc.CreateElement("file");
            newChildNode.SetAttribute("href", this.WrapperName);
        }

        private string WrapperName
        {
            get
            {
                return"esas2004.htm";
            }
        }

        #region IScormConverter Members

        public override string ManifestFileName
        {
            get { return Path.Combine(TempDirectory, "imsmanifest.xml"); }
        }

        public override string InputFormat
        {
            get { return "ADL SCORM 1.2"; }
        }

        public override string OutputFormat
        {
            get { return "ADL SCORM 2004"; }
        }

        public override bool IsValidConverter()
        {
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
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(ManifestFileName);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                nsmgr.AddNamespace("imscp_12", "http://www.imsproject.org/xsd/imscp_rootv1p1p2");
                XmlNode node = xmlDoc.SelectSingleNode("/imscp_12:manifest", nsmgr);
                return node != null;
            }
            catch
            {
                return false;
            }
        }
        
        #endregion
    }
}
