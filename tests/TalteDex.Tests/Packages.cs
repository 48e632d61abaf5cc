/*
 * Builds the zip fixtures the tests convert and reads entries back out of converted zips. Scorm12
 * writes a 1.2 package from the two constants plus an empty page. Read loads one entry as XML, and
 * Namespaces gives fixed prefixes for XPath over either version's manifest. NewFolder makes the
 * temporary folders the tests delete themselves.
 */
using System;
using System.IO;
using System.Xml;
using Ionic.Zip;

namespace TalteDex.Tests
{
	/// <summary>
	/// Small SCORM packages written by the tests, and a look into the packages the converters write.
	/// </summary>
	static class Packages
	{
		/// <summary>
		/// Two resources, sco1 and the asset common that sco1 depends on; the launch href carries a
		/// query whose &amp; is written as &amp;amp; to stay valid XML.
		/// </summary>
		public const string Scorm12Manifest = @"<manifest identifier='course' version='1.0' xmlns='http://www.imsproject.org/xsd/imscp_rootv1p1p2' xmlns:adlcp='http://www.adlnet.org/xsd/adlcp_rootv1p2'>
	<metadata><schema>ADL SCORM</schema><schemaversion>1.2</schemaversion><adlcp:location>meta/course.xml</adlcp:location></metadata>
	<organizations default='org'><organization identifier='org'><title>Course</title>
		<item identifier='item1' identifierref='sco1' isvisible='true'><title>Lesson</title>
			<adlcp:prerequisites type='aicc_script'>intro</adlcp:prerequisites><adlcp:maxtimeallowed>01:30:00</adlcp:maxtimeallowed>
			<adlcp:timelimitaction>exit,message</adlcp:timelimitaction><adlcp:datafromlms>level=2</adlcp:datafromlms><adlcp:masteryscore>80</adlcp:masteryscore>
		</item>
	</organization></organizations>
	<resources><resource identifier='sco1' type='webcontent' adlcp:scormtype='sco' href='sco/page.htm?level=2&amp;lang=en'><file href='sco/page.htm'/><dependency identifierref='common'/></resource>
		<resource identifier='common' type='webcontent' adlcp:scormtype='asset'><file href='sco/page.htm'/></resource></resources>
</manifest>";

		public const string Scorm12Metadata = @"<lom xmlns='http://www.imsglobal.org/xsd/imsmd_rootv1p2p1'>
	<general><title><langstring xml:lang='en'>Course</langstring></title></general>
	<lifecycle><status><source><langstring xml:lang='x-none'>LOMv1.0</langstring></source><value><langstring xml:lang='x-none'>Final</langstring></value></status></lifecycle>
</lom>";

		public static string Scorm12(string folder, string name)
		{
			// Entry names hold folders, so the metadata sits at meta/course.xml, the path
			// adlcp:location names.
			return Write(Path.Combine(folder, name), "imsmanifest.xml", Scorm12Manifest, "meta/course.xml", Scorm12Metadata, "sco/page.htm", "<html></html>");
		}

		/// <summary>Writes a zip of the given entry names and contents.</summary>
		public static string Write(string path, params string[] entries)
		{
			using (ZipFile zip = new ZipFile())
			{
				// Entries come as name/content pairs, so i steps by two; an odd count leaves the
				// last name without content and the indexing fails.
				for (int i = 0; i < entries.Length; i += 2)
				{
					zip.AddEntry(entries[i], entries[i + 1]);
				}
				zip.Save(path);
			}
			return path;
		}

		public static XmlDocument Read(string path, string entry)
		{
			using (ZipFile zip = ZipFile.Read(path))
			using (Stream stream = zip[entry].OpenReader())
			{
				XmlDocument document = new XmlDocument();
				// The document is fully loaded before the reader and the archive are disposed.
				document.Load(stream);
				return document;
			}
		}

		public static XmlNamespaceManager Namespaces(XmlDocument document)
		{
			// These prefixes are the tests' own and need not match those in the file; XPath needs
			// a prefix even for elements in a default namespace.
			XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
			namespaces.AddNamespace("cp12", "http://www.imsproject.org/xsd/imscp_rootv1p1p2");
			namespaces.AddNamespace("adlcp12", "http://www.adlnet.org/xsd/adlcp_rootv1p2");
			namespaces.AddNamespace("cp", "http://www.imsglobal.org/xsd/imscp_v1p1");
			namespaces.AddNamespace("adlcp", "http://www.adlnet.org/xsd/adlcp_v1p3");
			namespaces.AddNamespace("imsss", "http://www.imsglobal.org/xsd/imsss");
			return namespaces;
		}

		public static string NewFolder()
		{
			// GetRandomFileName gives a fresh name under the temp folder; callers delete the
			// folder.
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}
	}
}
