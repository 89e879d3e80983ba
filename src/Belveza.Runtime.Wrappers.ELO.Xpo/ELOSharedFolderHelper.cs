/*
 * Creates and removes Windows file shares through WMI. CreateSharedFolder fills the parameters of
 * the Win32_Share Create method. When permissions are given, it attaches a security descriptor
 * whose DACL holds one ACE per entry, each naming a trustee by user and domain with that entry's
 * access mask. A non-zero return code becomes an exception, and DeleteSharedFolder binds the share
 * by its name and deletes it.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Principal;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
	public class ELOSharedFolderHelper
	{
		/// <summary>
		/// One trustee with its access; an entry whose flags are left unset grants Read.
		/// </summary>
		public class SharePermission
		{
			public string Domain { get; set; }

			public string UserName { get; set; }

			public AccessFlags AccessFlags { get; set; } = AccessFlags.Read;
		}

		/// <summary>
		/// Each value is written unchanged as the AccessMask of that entry's ACE.
		/// </summary>
		public enum AccessFlags : int
		{
			FullControl = 2032127,
			Change = 1245631,
			Read = 1179817
		}

		/// <summary>
		/// Description is passed only when non-empty. A null or empty permissions array leaves the
		/// Access parameter unset.
		/// </summary>
		public static void CreateSharedFolder(string FolderPath, string ShareName, string Description = null, SharePermission[] permissions = null)
		{
			ManagementClass managementClass = new ManagementClass("Win32_Share");
			ManagementBaseObject methodParameters = managementClass.GetMethodParameters("Create");
			if (!string.IsNullOrEmpty(Description))
			{
				methodParameters["Description"] = Description;
			}

			methodParameters["Name"] = ShareName;
			methodParameters["Path"] = FolderPath;
			methodParameters["Type"] = 0;
			if (permissions != null && permissions.Length != 0)
			{
				ManagementClass securityDescriptor = new ManagementClass("Win32_SecurityDescriptor");
				List<object> aceList = new List<object>();
				foreach (SharePermission sharePermission in permissions)
				{
					ManagementClass trustee = new ManagementClass("Win32_Trustee");
					ManagementClass ace = new ManagementClass("Win32_ACE");
					trustee["Name"] = sharePermission.UserName;
					trustee["Domain"] = sharePermission.Domain;
					ace["AccessMask"] = sharePermission.AccessFlags;
					ace["AceFlags"] = 3;
					ace["AceType"] = 0;
					ace["Trustee"] = trustee;
					aceList.Add(ace);
				}

				securityDescriptor["ControlFlags"] = 4;
				securityDescriptor["DACL"] = aceList.ToArray();
				methodParameters["Access"] = securityDescriptor;
			}

			ManagementBaseObject outParameters = managementClass.InvokeMethod("Create", methodParameters, null);
			// Any non-zero ReturnValue throws a plain Exception that does not carry the code.
			if ((uint)outParameters.Properties["ReturnValue"].Value != 0)
			{
				throw new Exception("Unable to share directory.");
			}
		}

		public static void DeleteSharedFolder(string shareName)
		{
			// The name is placed between double quotes inside the WMI object path.
			using (ManagementObject share = new ManagementObject("Win32_Share.Name=\"" + shareName + "\""))
			{
				if (share != null)
					share.Delete();
			}
		}
	}
}
