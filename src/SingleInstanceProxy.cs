/*
 * Holds in static fields whether this is the first instance and its command-line arguments. As a
 * MarshalByRefObject, a call through a proxy sets them in the domain where the object lives.
 */
using System;
using System.Security.Permissions;

namespace WindowsFirewallControl
{
	[Serializable]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	internal class SingleInstanceProxy : MarshalByRefObject
	{
		public void SetCommandLineArgs(bool isFirstInstance, string[] arguments)
		{
			SingleInstanceProxy.IsFirstInstance = isFirstInstance;
			SingleInstanceProxy.CommandLineArgs = arguments;
		}

		public static bool IsFirstInstance
		{
			get
			{
				return SingleInstanceProxy.isFirstInstance;
			}
			internal set
			{
				SingleInstanceProxy.isFirstInstance = value;
			}
		}

		/// <summary>
		/// False until SetCommandLineArgs or the internal setter runs.
		/// </summary>
		private static bool isFirstInstance;

		public static string[] CommandLineArgs
		{
			get
			{
				return SingleInstanceProxy.arguments;
			}
			internal set
			{
				SingleInstanceProxy.arguments = value;
			}
		}

		private static string[] arguments;
	}
}
