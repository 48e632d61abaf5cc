/*
 * Runs the web site as its own process and drives its Actions page over HTTP. The Site fixture
 * makes a temporary folder with one library subfolder holding a SCORM 1.2 package. It starts the
 * site on a free loopback port and blocks until the page answers. xUnit shares one Site across the
 * tests of ActionsPageTests, so a test can add its own library under Folder and the running site
 * serves it. Dispose stops the process and deletes the folder.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace TalteDex.Tests
{
	/// <summary>
	/// The site as the README's start command serves it, with one library holding a SCORM 1.2 package.
	/// </summary>
	public class Site : IDisposable
	{
		public readonly string Folder = Packages.NewFolder();
		public readonly string Library;
		public readonly string Page;
		readonly Process startSite;

		public Site()
		{
			Guid list = Guid.NewGuid();
			// The folder is named by the GUID, which the tests then pass as ListId.
			Library = Directory.CreateDirectory(Path.Combine(Folder, list.ToString())).FullName;
			Packages.Scorm12(Library, "course.zip");

			// Port 0 makes the system choose a free port; the listener is stopped only to release
			// that port for the site.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "start-site")))
			{
				// BaseDirectory ends in a separator, so the trim makes each step go up one folder:
				// "/a/bin/" becomes "/a/bin" and then "/a"; without it GetDirectoryName would give
				// back "/a/bin" and the loop would not move.
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			}
			startSite = Process.Start(new ProcessStartInfo("bash", String.Format("'{0}/start-site' {1} '{2}'", root, port, Folder)) { UseShellExecute = false });

			Page = String.Format("http://127.0.0.1:{0}/_layouts/TalteDex/Actions.aspx", port);
			// The loop retries once a second; the filter swallows a WebException only within three
			// minutes and while the site process runs, otherwise the exception fails the fixture.
			for (DateTime end = DateTime.Now.AddMinutes(3); ; Thread.Sleep(1000))
			{
				try
				{
					Get("");
					return;
				}
				catch (WebException) when (DateTime.Now < end && !startSite.HasExited)
				{
				}
			}
		}

		public string Get(string query)
		{
			return new WebClient().DownloadString(Page + query);
		}

		public string Post(string query, NameValueCollection form)
		{
			return Encoding.UTF8.GetString(new WebClient().UploadValues(Page + query, form));
		}

		public void Dispose()
		{
			// SIGTERM lets the script stop the server before the folder it serves is deleted.
			Process.Start("kill", "-TERM " + startSite.Id).WaitForExit();
			startSite.WaitForExit(30000);
			Directory.Delete(Folder, true);
		}
	}

	public class ActionsPageTests : IClassFixture<Site>
	{
		readonly Site site;

		public ActionsPageTests(Site site)
		{
			this.site = site;
		}

		[Fact]
		public void PageConvertsTheLibraryPackageAndStoresTheResultBesideIt()
		{
			string query = String.Format("?ListId={0}&ItemId=1", Path.GetFileName(site.Library));
			string page = site.Get(query);
			Assert.Contains("Name: course.zip", page);
			Assert.Contains("value=\"course.convert.zip\"", page);
			Assert.Contains("Apply conversion from format ADL SCORM 1.2 to format ADL SCORM 2004", page);
			Assert.Contains("Apply conversion from format ADL SCORM 2004 to format ADL SCORM 1.2", page);

			NameValueCollection form = new NameValueCollection();
			// Every hidden input the page rendered is sent back with the chosen fields, so the
			// postback carries the page's own state.
			foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\""))
			{
				form.Add(hidden.Groups[1].Value, hidden.Groups[2].Value);
			}
			form.Add("TargetNameTextBox", "course.convert.zip");
			// The radio value is read from the markup, taking the option whose label begins the
			// 1.2-to-2004 conversion.
			form.Add("AvailablesConvertersRadioButtonList", Regex.Match(page, "value=\"([^\"]+)\" /><label for=\"[^\"]+\">Apply conversion from format ADL SCORM 1.2 to").Groups[1].Value);
			form.Add("DoConvertButton", "Convert");
			string result = site.Post(query, form);

			Assert.Contains("The converted package is available on", result);
			// The stored result is reported as the library's next item, ItemId=2.
			Assert.Contains(String.Format("ListId={0}&ItemId=2", Path.GetFileName(site.Library)), result);
			string stored = Path.Combine(site.Library, "course.convert.zip");
			Assert.Equal("http://www.imsglobal.org/xsd/imscp_v1p1", Packages.Read(stored, "imsmanifest.xml").DocumentElement.NamespaceURI);
		}

		[Fact]
		public void SourceDetailsShowMarkupInTheDocumentNameAsText()
		{
			string library = Directory.CreateDirectory(Path.Combine(site.Folder, Guid.NewGuid().ToString())).FullName;
			Packages.Scorm12(library, "Fish & <Chips>.zip");
			string page = site.Get(String.Format("?ListId={0}&ItemId=1", Path.GetFileName(library)));
			// Name and title must come out HTML-encoded; the title is the file name without
			// ".zip".
			Assert.Contains("Name: Fish &amp; &lt;Chips&gt;.zip<br/>Title: Fish &amp; &lt;Chips&gt;<br/>", page);
		}

		[Fact]
		public void PageWithoutAListShowsTheErrorAndNoConverter()
		{
			string page = site.Get("?ItemId=1");
			Assert.Contains("<div class = \"error\">", page);
			Assert.DoesNotContain("Apply conversion", page);
		}
	}
}
