using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;

namespace TalteDex
{
	/// <summary>
	/// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
	/// </summary>
	/// <remarks>
	/// The GUID attached to this class may be used during packaging and should not be modified.
	/// </remarks>

	[Guid("178ffc9f-d9e5-4ab7-9006-9083ff9fdd00")]
	public class FeatureReceiver : SPFeatureReceiver
	{
		#region public methods

		/// <summary>
		/// The overrides are empty, so activating, deactivating, installing or uninstalling this
		/// feature runs no code of its own.
		/// </summary>
		public override void FeatureActivated(SPFeatureReceiverProperties properties)
		{
		}
		

		public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
		{
		}
		

		public override void FeatureInstalled(SPFeatureReceiverProperties properties)
		{
		}
		

		public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
		{
		}

		#endregion public methods
	}
}
