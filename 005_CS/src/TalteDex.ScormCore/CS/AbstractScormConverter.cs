using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ionic.Utils.Zip;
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

        protected abstract void ConvertManifest(ConversionLog log);
        protected abstract List<string> ListMetadataFiles(ConversionLog log);
        protected abstract void ConvertMetadataFile(string metadatafile, TalteDex.Core.ConversionLog log);
        protected abstract void ApplyWrapper(TalteDex.Core.ConversionLog log);
        #endregion 

        #region abstract methods

        public abstract string ManifestFileName { get; }
        public abstract string InputFormat { get; }
        public abstract string OutputFormat { get; }
        public abstract bool IsValidConverter();
        #endregion 

        protected void UnPack(TalteDex.Core.ConversionLog log)
        {
            try
            {
                if (!File.Exists(SourceFilename))
                {
                    ConversionLog.LogError(log, false, String.Format("Fatal error occurred deflating archive: {0} does not exists.", SourceFilename));
                }

                if (Directory.Exists(TempDirectory))
                {
                    Directory.Delete(TempDirectory, true);
                }
                Directory.CreateDirectory(TempDirectory);
                using (ZipFile zip = new ZipFile(SourceFilename))
                {
                    string basePath = Path.GetFullPath(TempDirectory);
                    if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        basePath += Path.DirectorySeparatorChar;
                    }
                    foreach (ZipEntry entry in zip)
                    {
                        string entryPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                        if (!entryPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidDataException(String.Format("Archive entry {0} lies outside the extraction directory.", entry.FileName));
                        }
                    }
                    zip.ExtractAll(TempDirectory, true);
                }
            }
            catch (Exception e)
            {
                ConversionLog.LogError(log, false, String.Format("Fatal error occurred deflating archive {0}.\n{1}\n{2}", SourceFilename, e.Message, e.StackTrace), e);
            }
        }
        protected void ConvertMetadataFiles(TalteDex.Core.ConversionLog log)
        {
           List<string> metadatafiles = ListMetadataFiles(log);
           foreach (string metadatafile in metadatafiles)
           {
               ConvertMetadataFile(metadatafile, log);
           }
        }
        protected void Pack(TalteDex.Core.ConversionLog log)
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
                        String name= file.Replace(TempDirectory, String.Empty);
                        if (name.StartsWith("\\"))
                        {
                            name = name.Substring(1, name.LastIndexOf("\\"));
                        }
                        else
                        {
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

        protected string TempDirectory
        {
            get
            {
                if (tempDirectory == null)
                {
                    do
                    {
                        tempDirectory = System.IO.Path.Combine(workDirectory, System.IO.Path.GetRandomFileName());
                    } while (System.IO.File.Exists(tempDirectory));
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
                ConversionLog.LogError(log, false, String.Format("Fatal error occurred converting package {0}.\n{1}", sourceFilename, e.Message), e);
            }
            return log;

        }
        #endregion

        #endregion

    }
}
