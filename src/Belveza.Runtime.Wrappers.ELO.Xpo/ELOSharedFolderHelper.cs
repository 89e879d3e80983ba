using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Principal;

namespace Belveza.Runtime.Wrappers.ELO.Xpo
{
	public class ELOSharedFolderHelper
	{
		public class SharePermission
		{
			public string Domain { get; set; }

			public string UserName { get; set; }

			public AccessFlags AccessFlags { get; set; } = AccessFlags.Read;
		}

		public enum AccessFlags : int
		{
			FullControl = 2032127,
			Change = 1245631,
			Read = 1179817
		}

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
				ManagementClass managementClass2 = new ManagementClass("Win32_SecurityDescriptor");
				List<object> list = new List<object>();
				SharePermission[] array = permissions;
				foreach (SharePermission sharePermission in array)
				{
					ManagementClass managementClass3 = new ManagementClass("Win32_Trustee");
					ManagementClass managementClass4 = new ManagementClass("Win32_ACE");
					managementClass3["Name"] = sharePermission.UserName;
					managementClass3["Domain"] = sharePermission.Domain;
					managementClass4["AccessMask"] = sharePermission.AccessFlags;
					managementClass4["AceFlags"] = 3;
					managementClass4["AceType"] = 0;
					managementClass4["Trustee"] = managementClass3;
					list.Add(managementClass4);
				}

				managementClass2["ControlFlags"] = 4;
				managementClass2["DACL"] = list.ToArray();
				methodParameters["Access"] = managementClass2;
			}

			ManagementBaseObject managementBaseObject = managementClass.InvokeMethod("Create", methodParameters, null);
			if ((uint)managementBaseObject.Properties["ReturnValue"].Value != 0)
			{
				throw new Exception("Unable to share directory.");
			}
		}

		public static void DeleteSharedFolder(string shareName)
		{
			using (ManagementObject share = new ManagementObject("Win32_Share.Name=\"" + shareName + "\""))
			{
				if (share != null)
					share.Delete();
			}
		}
	}
}
