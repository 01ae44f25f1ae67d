/*
 * Returns fixed build metadata. The version string joins the version number and the build number,
 * so all three must be edited together.
 */
using UnityEngine;

namespace Core
{
	public class BuildInfo : Singleton<BuildInfo>	
	{
		private BuildInfo()
		{
		}

		public float GetVersion()
		{
			return 2.1f;
		}

		public string GetBundleID()
		{
			return "com.evtetor.ludo";
		}

		public int GetBuildNumber()
		{
			return 139;
		}
		
		public string GetVersionString ()
		{
			return "2.1 (139)";
		}

		public string GetTextureFormat()
		{
			return "Generic";
		}

		public string GetBuildType()
		{
			return "Testing";
		}
	
	}

}
