// A plain stand-in for Microsoft SharePoint, which can't be had here: only the members that the TalteDex
// Actions page and FeatureReceiver call. The site is the web application's own folder, a list is a subfolder
// of it named by the list's GUID, and the items of a list are the files of that folder, their IDs counted from 1
// in the order the files were added (last write time, then name).
using System;
using System.IO;
using System.Linq;
using System.Web;

namespace Microsoft.SharePoint
{
	public class SPContext
	{
		public static SPContext Current
		{
			// Never null in this stub, unlike SharePoint, which gives null outside a SharePoint
			// request.
			get { return new SPContext(); }
		}

		public SPSite Site
		{
			get { return new SPSite(HttpRuntime.AppDomainAppPath, HttpRuntime.AppDomainAppVirtualPath); }
		}
	}

	public class SPSite
	{
		internal readonly string PhysicalPath;
		readonly string m_serverRelativeUrl;

		internal SPSite(string physicalPath, string serverRelativeUrl)
		{
			PhysicalPath = physicalPath;
			m_serverRelativeUrl = serverRelativeUrl;
		}

		public string ServerRelativeUrl
		{
			get { return m_serverRelativeUrl; }
		}

		public SPWeb RootWeb
		{
			get { return new SPWeb(this); }
		}
	}

	public class SPWeb : IDisposable
	{
		readonly SPSite m_site;

		internal SPWeb(SPSite site)
		{
			m_site = site;
		}

		public SPListCollection Lists
		{
			get { return new SPListCollection(m_site); }
		}

		/// <summary>The web's title: the name of the site's folder.</summary>
		public override string ToString()
		{
			return new DirectoryInfo(m_site.PhysicalPath).Name;
		}

		/// <summary>
		/// Does nothing in this stub, whereas the SharePoint SPWeb releases the web's unmanaged
		/// resources when disposed.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class SPListCollection
	{
		readonly SPSite m_site;

		internal SPListCollection(SPSite site)
		{
			m_site = site;
		}

		public SPList this[Guid id]
		{
			get
			{
				SPFolder folder = new SPFolder(m_site, id.ToString());
				if (!Directory.Exists(folder.PhysicalPath))
				{
					throw new ArgumentException(String.Format("List {0} does not exist.", id));
				}
				return new SPList(folder);
			}
		}
	}

	public class SPList
	{
		readonly SPFolder m_folder;

		internal SPList(SPFolder folder)
		{
			m_folder = folder;
		}

		public Guid ID
		{
			get { return new Guid(m_folder.Name); }
		}

		public SPListItem GetItemById(int id)
		{
			string[] names = m_folder.FileNames();
			if (id < 1 || id > names.Length)
			{
				throw new ArgumentException(String.Format("Item {0} does not exist in list {1}.", id, ID));
			}
			return new SPListItem(this, id, new SPFile(m_folder, names[id - 1]));
		}
	}

	public class SPListItem
	{
		readonly SPList m_list;
		readonly int m_id;
		readonly SPFile m_file;

		internal SPListItem(SPList list, int id, SPFile file)
		{
			m_list = list;
			m_id = id;
			m_file = file;
		}

		public int ID
		{
			get { return m_id; }
		}

		public SPList ParentList
		{
			get { return m_list; }
		}

		public SPFile File
		{
			get { return m_file; }
		}
	}

	public class SPUser
	{
		readonly string m_loginName;

		internal SPUser(string loginName)
		{
			m_loginName = loginName;
		}

		public string LoginName
		{
			get { return m_loginName; }
		}

		public override string ToString()
		{
			return m_loginName;
		}
	}

	public class SPFile
	{
		readonly SPFolder m_folder;
		readonly string m_name;

		internal SPFile(SPFolder folder, string name)
		{
			m_folder = folder;
			m_name = name;
		}

		public string Name
		{
			get { return m_name; }
		}

		/// <summary>The file's URL relative to the site.</summary>
		public string Url
		{
			get { return m_folder.Url == "" ? m_name : m_folder.Url + "/" + m_name; }
		}

		public string ServerRelativeUrl
		{
			get { return m_folder.ServerRelativeUrl.TrimEnd('/') + "/" + m_name; }
		}

		public string Title
		{
			get { return Path.GetFileNameWithoutExtension(m_name); }
		}

		/// <summary>The user the site runs as.</summary>
		public SPUser Author
		{
			// Always the account the process runs as in this stub, whereas SharePoint gives the
			// user who added the file.
			get { return new SPUser(Environment.UserName); }
		}

		public long Length
		{
			get { return new FileInfo(PhysicalPath).Length; }
		}

		public SPFolder ParentFolder
		{
			get { return m_folder; }
		}

		public SPListItem Item
		{
			get { return new SPListItem(new SPList(m_folder), Array.IndexOf(m_folder.FileNames(), m_name) + 1, this); }
		}

		public Stream OpenBinaryStream()
		{
			return System.IO.File.OpenRead(PhysicalPath);
		}

		string PhysicalPath
		{
			get { return Path.Combine(m_folder.PhysicalPath, m_name); }
		}
	}

	public class SPFolder
	{
		readonly SPSite m_site;
		internal readonly string Url;

		internal SPFolder(SPSite site, string url)
		{
			m_site = site;
			Url = url;
		}

		/// <summary>The folder's name, "" for the site's root folder.</summary>
		public string Name
		{
			get { return Path.GetFileName(Url); }
		}

		public string ServerRelativeUrl
		{
			get { return m_site.ServerRelativeUrl.TrimEnd('/') + "/" + Url; }
		}

		public SPFolder ParentFolder
		{
			get { return Url == "" ? null : new SPFolder(m_site, Path.GetDirectoryName(Url)); }
		}

		public SPFileCollection Files
		{
			get { return new SPFileCollection(this); }
		}

		/// <summary>
		/// Saves nothing in this stub, unlike SharePoint, where Update writes the folder's changed
		/// properties back.
		/// </summary>
		public void Update()
		{
		}

		internal string PhysicalPath
		{
			get { return Path.Combine(m_site.PhysicalPath, Url); }
		}

		internal string[] FileNames()
		{
			return new DirectoryInfo(PhysicalPath).GetFiles().OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name, StringComparer.Ordinal).Select(f => f.Name).ToArray();
		}
	}

	public class SPFileCollection
	{
		readonly SPFolder m_folder;

		internal SPFileCollection(SPFolder folder)
		{
			m_folder = folder;
		}

		public SPFile Add(string urlOfFile, Stream file, bool overwrite)
		{
			using (FileStream target = new FileStream(Path.Combine(m_folder.PhysicalPath, urlOfFile), overwrite ? FileMode.Create : FileMode.CreateNew))
			{
				file.CopyTo(target);
			}
			return new SPFile(m_folder, urlOfFile);
		}
	}

	/// <summary>
	/// Abstract here, so a subclass must override all four methods; in SharePoint they are virtual
	/// with empty bodies.
	/// </summary>
	public abstract class SPFeatureReceiver
	{
		public abstract void FeatureActivated(SPFeatureReceiverProperties properties);
		public abstract void FeatureDeactivating(SPFeatureReceiverProperties properties);
		public abstract void FeatureInstalled(SPFeatureReceiverProperties properties);
		public abstract void FeatureUninstalling(SPFeatureReceiverProperties properties);
	}

	public class SPFeatureReceiverProperties
	{
	}
}

namespace Microsoft.SharePoint.WebControls
{
	public class LayoutsPageBase : System.Web.UI.Page
	{
		public new SPSite Site
		{
			get { return SPContext.Current.Site; }
		}
	}
}
