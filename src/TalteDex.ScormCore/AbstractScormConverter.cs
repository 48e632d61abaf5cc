/*
 * Converts a zipped SCORM package in a fixed sequence: Convert unpacks the source archive into a
 * temporary folder, lets a subclass rewrite the manifest and each metadata file, applies a wrapper
 * page, then zips the folder into the target file. Subclasses supply the format-specific steps and
 * the manifest name, while this base class owns extraction, packing, metadata discovery and the
 * shared XML patching helpers. Every step works on the lazily created TempDirectory, so
 * WorkDirectory must be set before the first step reads it. Each step reports problems into one
 * ConversionLog, which Convert checks between steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using Ionic.Zip;
using TalteDex.Core;

namespace TalteDex.ScormCore
{   
    public abstract class AbstractScormConverter : IConverter
    {
        #region Constants

        public const string SCORM_12_FORMAT = "ADL SCORM 1.2";
        public const string SCORM_2004_FORMAT = "ADL SCORM 2004";

        #endregion

        #region members

        #region private members

        private string sourceFilename;
        private string workDirectory;
        private string tempDirectory;
        private string targetFilename;
        
        #endregion 

        #region protected members

        #region Convert method

        /// <summary>
        /// Subclass hooks that Convert calls in this order: manifest first, then each listed
        /// metadata file, then the wrapper.
        /// </summary>
        protected abstract void ConvertManifest(ConversionLog log);
        protected abstract void ConvertMetadataFile(string metadatafile, ConversionLog log);
        protected abstract void ApplyWrapper(ConversionLog log);
        #endregion 

        #region abstract methods

        public abstract string ManifestFileName { get; }
        public abstract string InputFormat { get; }
        public abstract string OutputFormat { get; }
        public abstract bool IsValidConverter();
        #endregion 

        /// <summary>
        /// Extracts SourceFilename into a freshly emptied TempDirectory, first rejecting the whole
        /// archive if any entry would land outside it.
        /// </summary>
        protected void UnPack(ConversionLog log)
        {
            try
            {
                if (!File.Exists(SourceFilename))
                {
                    ConversionLog.LogError(log, false, String.Format("Fatal error occurred deflating archive: {0} does not exists.", SourceFilename));
                }

                // Removing an existing folder keeps stale files from an earlier run out of the
                // later Pack.
                if (Directory.Exists(TempDirectory))
                {
                    Directory.Delete(TempDirectory, true);
                }
                Directory.CreateDirectory(TempDirectory);
                using (ZipFile zip = new ZipFile(SourceFilename))
                {
                    // The trailing separator stops a sibling such as "/tmp/abcd" from passing a
                    // prefix check against "/tmp/abc".
                    string basePath = Path.GetFullPath(TempDirectory);
                    if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        basePath += Path.DirectorySeparatorChar;
                    }
                    // Every entry is checked before anything is written, so an entry such as
                    // "../x.txt" aborts extraction with no files written.
                    foreach (ZipEntry entry in zip)
                    {
                        string entryPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                        if (!entryPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidDataException(String.Format("Archive entry {0} lies outside the extraction directory.", entry.FileName));
                        }
                    }
                    zip.ExtractAll(TempDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception e)
            {
                // Any exception, including the InvalidDataException above, becomes a logged error,
                // which Convert detects through HasErrors.
                ConversionLog.LogError(log, false, String.Format("Fatal error occurred deflating archive {0}.\n{1}\n{2}", SourceFilename, e.Message, e.StackTrace), e);
            }
        }
        /// <summary>
        /// Runs the subclass conversion once per path returned by ListMetadataFiles, in manifest
        /// order.
        /// </summary>
        protected void ConvertMetadataFiles(ConversionLog log)
        {
           List<string> metadatafiles = ListMetadataFiles(log);
           foreach (string metadatafile in metadatafiles)
           {
               ConvertMetadataFile(metadatafile, log);
           }
        }
        /// <summary>
        /// Zips every file under TempDirectory into TargetFilename, keeping each file's folder
        /// relative to TempDirectory as its archive folder.
        /// </summary>
        protected void Pack(ConversionLog log)
        {
            try
            {
                string[] files = Directory.GetFiles(TempDirectory, "*", SearchOption.AllDirectories);
                if (File.Exists(TargetFilename))
                {
                    File.Delete(TargetFilename);
                }
                using (ZipFile zip = new ZipFile(TargetFilename))
                {
                    foreach (string file in files)
                    {
                        zip.TempFileFolder = WorkDirectory;
                        // For "\a\b\c.txt" left after removing TempDirectory, LastIndexOf gives 4,
                        // so Substring(1, 4) yields the folder "a\b\" and the file goes in there.
                        String name= file.Replace(TempDirectory, String.Empty);
                        if (name.StartsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            name = name.Substring(1, name.LastIndexOf(Path.DirectorySeparatorChar));
                        }
                        else
                        {
                            // A remainder without a leading separator is placed at the archive
                            // root.
                            name = String.Empty;                            
                        }
                        zip.AddFile(file, name);
                    }
                    zip.Save();
                }
            }
            catch (Exception e)
            {
                ConversionLog.LogError(log, false, String.Format("Fatal error occurred creating archive {0}.\n{1}\n{2}", targetFilename, e.Message, e.StackTrace), e);
            }
        }

        /// <summary>
        /// Reads the manifest and returns the metadata file paths its adlcp:location elements name,
        /// resolved under TempDirectory.
        /// </summary>
        protected virtual List<string> ListMetadataFiles(ConversionLog log) 
        {
            List<string> ret = new List<string>();
            //1) read manifest
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(ManifestFileName);
            XmlNamespaceManager nsmgr = XMLUtil.getXmlNamespaceManager(xmlDoc);

            //2) get metadata location
            XmlNodeList locationNodes = xmlDoc.SelectNodes("//ns:metadata/adlcp:location/text()", nsmgr);
            foreach (XmlNode locationNode in locationNodes)
            {
                string metadataPath = Path.Combine(TempDirectory, locationNode.Value);
                // Locations that resolve outside the extraction folder, such as "../../x.xml", are
                // skipped.
                if (IsInsideTempDirectory(metadataPath))
                {
                    ret.Add(metadataPath);
                }
            }
            return ret;
        }

        /// <summary>
        /// A path that cannot be resolved, for example one with invalid characters, counts as
        /// outside.
        /// </summary>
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

        /// <summary>
        /// Rewrites, in place, every numeric value that xpath selects in one metadata file by
        /// passing it through patch.
        /// </summary>
        protected void patchValues(string metadatafile, string prefix, string xpath, Converter<float, float> patch)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(metadatafile);
            XmlNamespaceManager nsmgr = XMLUtil.getXmlNamespaceManager(xmlDoc);
            
            // Without the prefix the XPath could not be evaluated, so the file is left unsaved and
            // unchanged.
            if (!nsmgr.HasNamespace(prefix))
            {
                return;
            }

            XmlNodeList valueNodes = xmlDoc.SelectNodes(xpath, nsmgr);
            foreach (XmlNode valueNode in valueNodes)
            {
                float oldValue = 0;
                // An unparsable value becomes 0; "0.5" with patch x => x * 100 is written back as
                // "50".
                float.TryParse(valueNode.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out oldValue);

                float newValue = patch(oldValue);

                valueNode.Value = newValue.ToString(CultureInfo.InvariantCulture);
            }

            xmlDoc.Save(metadatafile);
        }

        /// <summary>
        /// Writes the wrapper page into the package and points every manifest resource with an href
        /// at it.
        /// </summary>
        protected void ApplyWrapper(string wrapperName, string wrapperPage)
        {
            WriteStringToFile(Path.Combine(TempDirectory, wrapperName), wrapperPage);

            //patch the manifest
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(ManifestFileName);
            XmlNamespaceManager nsmgr = XMLUtil.getXmlNamespaceManager(xmlDoc);

            XmlNodeList resourceNodes = xmlDoc.SelectNodes("//ns:resource[@href]", nsmgr);
            foreach (XmlNode resourceNode in resourceNodes)
            {
                patchHref(xmlDoc, resourceNode, wrapperName);
            }
            xmlDoc.Save(ManifestFileName);
        }

        protected void WriteStringToFile(string filename, string value)
        {
            using (StreamWriter outputStreamWriter = new StreamWriter(filename))
            {
                outputStreamWriter.Write(value);
            }
        }

        /// <summary>
        /// Replaces the resource href with a wrapper URL carrying the old href as the sco
        /// parameter, and lists both pages as file children of the resource.
        /// </summary>
        private void patchHref(XmlDocument doc, XmlNode node, string wrapperName)
        {
            string oldHref = node.Attributes["href"].Value;

            //external resource
            if ("" == oldHref) 
            {
                return;
            }

            // For wrapperName "wrapper.html" and href "sco/page.html#top" the result is
            // "wrapper.html?sco=sco/page.html%23top", so the fragment stays inside the parameter.
            string pageURL = wrapperName + "?sco=" + oldHref.Replace("#", "%23");
            
            node.Attributes["href"].Value = pageURL;
            
            XmlElement pageFileNode = doc.CreateElement("file", node.NamespaceURI);
            pageFileNode.SetAttribute("href", oldHref);
            XmlElement wrapperFileNode = doc.CreateElement("file", node.NamespaceURI);
            wrapperFileNode.SetAttribute("href", wrapperName);
            // When the resource has no dependency, InsertBefore with null appends both file
            // elements at the end.
            XmlNode firstDependencyNode = node.SelectSingleNode("*[local-name() = 'dependency']");
            node.InsertBefore(pageFileNode, firstDependencyNode);
            node.InsertBefore(wrapperFileNode, firstDependencyNode);
        }
        #endregion

        #endregion

        #region public members

        #region public properties

        public string SourceFilename
        {
            get { return sourceFilename; }
            set { this.sourceFilename = value; }
        }

        public string WorkDirectory
        {
            get { return workDirectory; }
            set { this.workDirectory = value; }
        }

        /// <summary>
        /// Created once per instance under workDirectory with a random name, then reused by every
        /// step.
        /// </summary>
        protected string TempDirectory
        {
            get
            {
                if (tempDirectory == null)
                {
                    // The loop retries only while a file occupies the chosen path, and UnPack
                    // later replaces any directory found there.
                    do
                    {
                        tempDirectory = Path.Combine(workDirectory, Path.GetRandomFileName());
                    } while (File.Exists(tempDirectory));
                }
                return tempDirectory;
            }
        }


        public string TargetFilename
        {
            get { return targetFilename; }
            set { this.targetFilename = value; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Runs the conversion steps in order and returns early with the log as soon as a step has
        /// logged an error, so nothing is packed after a failure.
        /// </summary>
        public ConversionLog Convert()
        {
            ConversionLog log = new ConversionLog();
            try
            {
                UnPack(log);
                if (log.HasErrors)
                {
                    return log;
                }
                ListMetadataFiles(log);
                ConvertManifest(log);
                if (log.HasErrors)
                {
                    return log;
                }
                ConvertMetadataFiles(log);
                if (log.HasErrors)
                {
                    return log;
                }
                ApplyWrapper(log);
                if (log.HasErrors)
                {
                    return log;
                }
                Pack(log);
                ConversionLog.LogInfo(log, String.Format("Conversion end with {0} errors and {1} warnings.", log.Errors.Count, log.Warnings.Count));
            }
            catch (Exception e)
            {
                // Unexpected exceptions are recorded rather than thrown, so callers always receive
                // a log.
                ConversionLog.LogError(log, false, String.Format("Fatal error occurred converting package {0}.\n{1}", sourceFilename, e.Message), e);
            }
            return log;

        }
        #endregion

        #endregion

    }
}
