/*
 * Checks the converter library directly on zip packages built in a temporary folder. It covers
 * which converters the factory offers, what each conversion writes into manifest, metadata and
 * archive, a 1.2-to-2004-and-back round trip, the conversion log, and refusal of bad input. xUnit
 * makes a new instance per test, so each test gets its own work folder, removed in Dispose.
 * SingleValidConverter and Convert fail a test on zero or several candidates and on any logged
 * error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Ionic.Zip;
using TalteDex.Core;
using TalteDex.Scorm12ToScorm2004;
using TalteDex.ScormCore;
using TalteDex.Scorm2004ToScorm12;
using Xunit;

namespace TalteDex.Tests
{
	public class ConversionTests : IDisposable
	{
		/// <summary>
		/// Holds the source and result zips and also serves as the converters' work directory.
		/// </summary>
		readonly string work = Packages.NewFolder();
		readonly ConverterFactory factory = new ConverterFactory();

		public void Dispose()
		{
			Directory.Delete(work, true);
		}

		IConverter SingleValidConverter(string source)
		{
			// Assert.Single fails when the factory offers zero or several converters, so each
			// fixture package must match exactly one format.
			return Assert.Single(factory.GetValidConverters(source, work));
		}

		string Convert(string source, IConverter converter)
		{
			// Every call writes to the same name, so a test that converts twice picks another
			// target for its second result, as the round trip does.
			string target = Path.Combine(work, "converted.zip");
			ConversionLog log = factory.Convert(source, target, converter);
			// Each error's message and exception text go into the failure message, so a failed
			// conversion shows why.
			Assert.False(log.HasErrors, String.Join("\n", log.Errors.Select(e => e.Message + " " + e.ExMessage)));
			return target;
		}

		[Fact]
		public void Scorm12PackageBecomesScorm2004()
		{
			string source = Packages.Scorm12(work, "course.zip");
			IConverter converter = SingleValidConverter(source);
			Assert.IsType<Scorm12ToScorm2004Converter>(converter);

			string target = Convert(source, converter);

			XmlDocument manifest = Packages.Read(target, "imsmanifest.xml");
			XmlNamespaceManager ns = Packages.Namespaces(manifest);
			Assert.Equal("http://www.imsglobal.org/xsd/imscp_v1p1", manifest.DocumentElement.NamespaceURI);
			Assert.Equal("meta/course.xml", manifest.SelectSingleNode("/cp:manifest/cp:metadata/adlcp:location", ns).InnerText);
			XmlNode item = manifest.SelectSingleNode("//cp:item", ns);
			// The 1.2 item's timelimitaction and datafromlms come back camel-cased, maxtimeallowed
			// and masteryscore move into sequencing, prerequisites gets no element, and the order
			// of children is part of the check.
			Assert.Equal(new[] { "title", "timeLimitAction", "dataFromLMS", "sequencing" }, item.ChildNodes.Cast<XmlNode>().Select(n => n.LocalName));
			// masteryscore 80 in the source is expected as 0.6 here; the reverse test below
			// expects 0.6 to give 80.
			Assert.Equal("0.6", item.SelectSingleNode("imsss:sequencing/imsss:objectives/imsss:primaryObjective/imsss:minNormalizedMeasure", ns).InnerText);
			// "01:30:00" becomes "PT1H30M0S".
			Assert.Equal("PT1H30M0S", item.SelectSingleNode("imsss:sequencing/imsss:limitConditions/@attemptAbsoluteDurationLimit", ns).Value);
			XmlNode resource = manifest.SelectSingleNode("//cp:resource", ns);
			Assert.Equal("sco", resource.SelectSingleNode("@adlcp:scormType", ns).Value);
			// The launch href points at the wrapper page esas2004.htm, with the original href,
			// query and all, after "sco=".
			Assert.Equal("esas2004.htm?sco=sco/page.htm?level=2&lang=en", resource.SelectSingleNode("@href").Value);
			// Children in order: the original file, a file for the launch href with its query, the
			// wrapper page, then the dependency, which carries no href.
			Assert.Equal(new[] { "file sco/page.htm", "file sco/page.htm?level=2&lang=en", "file esas2004.htm", "dependency " }, resource.SelectNodes("cp:*", ns).Cast<XmlElement>().Select(e => e.LocalName + " " + e.GetAttribute("href")));
			using (ZipFile zip = ZipFile.Read(target))
			{
				// Subset allows further entries, but the schema files, the wrapper page and the
				// original content must all be there.
				Assert.Subset(new HashSet<string>(zip.EntryFileNames), new HashSet<string> { "adlcp_v1p3.xsd", "imscp_v1p1.xsd", "imsss_v1p0.xsd", "lomStrict.xsd", "esas2004.htm", "sco/page.htm" });
			}
			XmlDocument metadata = Packages.Read(target, "meta/course.xml");
			Assert.Equal("http://ltsc.ieee.org/xsd/LOM", metadata.DocumentElement.NamespaceURI);
			// The 1.2 langstring with xml:lang becomes a LOM string with a language attribute.
			Assert.Equal("<string language=\"en\" xmlns=\"http://ltsc.ieee.org/xsd/LOM\">Course</string>", metadata.DocumentElement["general"]["title"].InnerXml);
			Assert.Equal("LOMv1.0", metadata.DocumentElement["lifecycle"]["status"]["source"].InnerXml);
		}

		[Fact]
		public void Scorm2004PackageBecomesScorm12()
		{
			// The 2004 source is written inline, so this test depends only on the 2004-to-1.2
			// direction.
			string source = Packages.Write(Path.Combine(work, "course.zip"), "imsmanifest.xml", @"<manifest identifier='course' xmlns='http://www.imsglobal.org/xsd/imscp_v1p1' xmlns:adlcp='http://www.adlnet.org/xsd/adlcp_v1p3' xmlns:imsss='http://www.imsglobal.org/xsd/imsss'>
	<metadata><schema>ADL SCORM</schema><schemaversion>2004 3rd Edition</schemaversion><adlcp:location>course.xml</adlcp:location></metadata>
	<organizations default='org'><organization identifier='org'><title>Course</title>
		<item identifier='item1' identifierref='sco1'><title>Lesson</title><imsss:sequencing><imsss:limitConditions attemptAbsoluteDurationLimit='PT45M'/>
			<imsss:objectives><imsss:primaryObjective satisfiedByMeasure='true'><imsss:minNormalizedMeasure>0.6</imsss:minNormalizedMeasure></imsss:primaryObjective></imsss:objectives></imsss:sequencing></item>
	</organization></organizations>
	<resources><resource identifier='sco1' type='webcontent' adlcp:scormType='sco' href='page.htm'><file href='page.htm'/></resource></resources>
</manifest>", "course.xml", "<lom xmlns='http://ltsc.ieee.org/xsd/LOM'><general><title><string language='en'>Course</string></title></general><lifeCycle><status><source>LOMv1.0</source><value>final</value></status></lifeCycle></lom>");
			IConverter converter = SingleValidConverter(source);
			Assert.IsType<Scorm2004ToScorm12Converter>(converter);

			string target = Convert(source, converter);

			XmlDocument manifest = Packages.Read(target, "imsmanifest.xml");
			XmlNamespaceManager ns = Packages.Namespaces(manifest);
			Assert.Equal("http://www.imsproject.org/xsd/imscp_rootv1p1p2", manifest.DocumentElement.NamespaceURI);
			XmlNode item = manifest.SelectSingleNode("//cp12:item", ns);
			Assert.Equal(new[] { "title", "maxtimeallowed", "masteryscore" }, item.ChildNodes.Cast<XmlNode>().Select(n => n.LocalName));
			// PT45M becomes "00:45:00" and minNormalizedMeasure 0.6 becomes masteryscore 80.
			Assert.Equal("00:45:00", item.SelectSingleNode("adlcp12:maxtimeallowed", ns).InnerText);
			Assert.Equal("80", item.SelectSingleNode("adlcp12:masteryscore", ns).InnerText);
			XmlNode resource = manifest.SelectSingleNode("//cp12:resource", ns);
			Assert.Equal("sco", resource.SelectSingleNode("@adlcp12:scormtype", ns).Value);
			Assert.Equal("esas12.htm?sco=page.htm", resource.SelectSingleNode("@href").Value);
			XmlDocument metadata = Packages.Read(target, "course.xml");
			Assert.Equal("http://www.imsglobal.org/xsd/imsmd_rootv1p2p1", metadata.DocumentElement.NamespaceURI);
			// The LOM value "final" comes back inside a langstring with xml:lang "x-none".
			Assert.Equal("<langstring xml:lang=\"x-none\" xmlns=\"http://www.imsglobal.org/xsd/imsmd_rootv1p2p1\">final</langstring>", metadata.DocumentElement["lifeCycle"]["status"]["value"].InnerXml);
		}

		[Fact]
		public void Scorm12PackageTakenTo2004AndBackKeepsItsCourse()
		{
			// The converters are built directly rather than chosen by the factory, so their
			// WorkDirectory is set here by hand.
			string scorm2004 = Convert(Packages.Scorm12(work, "course.zip"), new Scorm12ToScorm2004Converter { WorkDirectory = work });
			string back = Path.Combine(work, "back.zip");
			Assert.False(factory.Convert(scorm2004, back, new Scorm2004ToScorm12Converter { WorkDirectory = work }).HasErrors);

			XmlDocument manifest = Packages.Read(back, "imsmanifest.xml");
			XmlNamespaceManager ns = Packages.Namespaces(manifest);
			// Organization and item identifiers, mastery, time limit and timelimitaction must
			// survive both directions unchanged.
			Assert.Equal("Course", manifest.SelectSingleNode("/cp12:manifest/cp12:organizations[@default='org']/cp12:organization[@identifier='org']/cp12:title", ns).InnerText);
			XmlNode item = manifest.SelectSingleNode("//cp12:item[@identifier='item1' and @identifierref='sco1']", ns);
			Assert.Equal("80", item.SelectSingleNode("adlcp12:masteryscore", ns).InnerText);
			Assert.Equal("01:30:00", item.SelectSingleNode("adlcp12:maxtimeallowed", ns).InnerText);
			Assert.Equal("exit,message", item.SelectSingleNode("adlcp12:timelimitaction", ns).InnerText);
		}

		[Fact]
		public void NsPrefixKeepsTheRootNamespaceWhenAnInnerElementDeclaresAnother()
		{
			XmlDocument manifest = new XmlDocument();
			// The inner lom element declares a default namespace other than the root's.
			manifest.LoadXml(Packages.Scorm12Manifest.Replace("</metadata>", "<lom xmlns='http://www.imsglobal.org/xsd/imsmd_rootv1p2p1'/></metadata>"));
			// The "ns" prefix from XMLUtil must still mean the root namespace, so both resources
			// of the fixture manifest are found.
			Assert.Equal(2, manifest.SelectNodes("//ns:resource", XMLUtil.getXmlNamespaceManager(manifest)).Count);
		}

		[Fact]
		public void LogSortsEntriesByLevelAndThrowsOnlyWhenAsked()
		{
			ConversionLog log = new ConversionLog();
			ConversionLog.LogInfo(log, "info");
			ConversionLog.LogWarning(log, "warning");
			Assert.False(log.HasErrors);
			ConversionLog.LogError(log, false, "error");
			// With true, LogError records the entry and then throws InvalidPackageException, so
			// both errors are in the log afterwards.
			Assert.Throws<InvalidPackageException>(() => ConversionLog.LogError(log, true, "fatal", new Exception("cause")));

			Assert.True(log.HasErrors && log.HasWarnings);
			Assert.Equal(new[] { "error", "fatal" }, log.Errors.Select(e => e.Message));
			// The inner exception's message is kept as ExMessage on its entry.
			Assert.Equal("cause", log.Errors[1].ExMessage);
			Assert.Equal("warning", Assert.Single(log.Warnings).Message);
			Assert.Equal("info", Assert.Single(log.Messages).Message);
		}

		[Fact]
		public void FileThatIsNoZipFitsNoConverterAndFailsToConvert()
		{
			string source = Path.Combine(work, "notes.zip");
			File.WriteAllText(source, "not an archive");
			Assert.Empty(factory.GetValidConverters(source, work));

			string target = Path.Combine(work, "notes.convert.zip");
			// Converting a file that is not a zip logs errors instead of throwing, and leaves no
			// target file.
			ConversionLog log = factory.Convert(source, target, new Scorm12ToScorm2004Converter { WorkDirectory = work });
			Assert.True(log.HasErrors);
			Assert.False(File.Exists(target));
		}

		[Fact]
		public void ArchiveEntryOutsideTheExtractionFolderIsRefused()
		{
			// The second entry's name climbs out of the folder it would be extracted into.
			string source = Packages.Write(Path.Combine(work, "evil.zip"), "imsmanifest.xml", Packages.Scorm12Manifest, "../escaped.txt", "outside");

			ConversionLog log = factory.Convert(source, Path.Combine(work, "evil.convert.zip"), new Scorm12ToScorm2004Converter { WorkDirectory = work });

			Assert.Contains("lies outside the extraction directory", Assert.Single(log.Errors).ExMessage);
			// Nothing may be written into work's parent folder.
			Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(work), "escaped.txt")));
		}

		[Fact]
		public void ZipWithoutManifestFitsNoConverter()
		{
			string source = Packages.Write(Path.Combine(work, "pages.zip"), "page.htm", "<html></html>");
			// A zip lacking imsmanifest.xml matches neither converter.
			Assert.Empty(factory.GetValidConverters(source, work));
		}
	}
}
