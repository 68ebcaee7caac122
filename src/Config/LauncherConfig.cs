/*
 * Holds the launcher's settings, loaded through the shared ConfigManager by Get. The services join
 * its base URLs and endpoints by plain string concatenation, so any slash between them must
 * already be part of one of the values.
 */
using BTG.Common.ConfigHandler;
using System.Collections.Generic;

namespace Solutions.Launcher.Core.Config
{
	public class LauncherConfig : BaseConfig
    {
		public LauncherConfig()
		{

		}

		public string UrlApiInternal { get; set; }
		public string UrlApi { get; set; }
		public string UrlUserInfo { get; set; }
		public string EnvironmentVariableUserName { get; set; }
		public string EnvironmentVariableSessionId { get; set; }
		public string HostProcessName { get; set; }
		public string TokenServiceZipped { get; set; }
		/// <summary>
		/// Its keys name the AppStream instances this launcher offers, and AuthService keeps only
		/// those of the user's applications that appear among these keys.
		/// </summary>
		public Dictionary<string, string> AppStreamFolderByInstance { get; set; }
		public string BucketUrl { get; set; }
		public string EndpointExeInstances { get; set; }
		public List<string> DllsToCheckSha { get; set; }

		public static LauncherConfig Get()
		{
			return ConfigManager.Instance().Get<LauncherConfig>();
		}
	}
}
