using System;
using System.Security.Permissions;

namespace wfc
{
	[Serializable]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	internal class StartupOptions : MarshalByRefObject
	{
		/// <summary>
		/// Called through a proxy, this runs in the domain that created the object and sets that
		/// domain's static values.
		/// </summary>
		public void Apply(bool enabled, string[] arguments)
		{
			StartupOptions.Enabled = enabled;
			StartupOptions.Arguments = arguments;
		}

		public static bool Enabled
		{
			get
			{
				return StartupOptions.enabled;
			}
			internal set
			{
				StartupOptions.enabled = value;
			}
		}

		private static bool enabled;

		public static string[] Arguments
		{
			get
			{
				return StartupOptions.arguments;
			}
			internal set
			{
				StartupOptions.arguments = value;
			}
		}

		private static string[] arguments;
	}
}
