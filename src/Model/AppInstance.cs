/*
 * Describes one downloadable application instance and maps it to a local folder under
 * DirectoryTools.VersionsFolderPath named after InstanceName, so an instance named "alpha" lives
 * in <versions>/alpha.
 */
using Solutions.Launcher.Core.Tools;
using System.IO;

namespace Solutions.Launcher.Core.Model
{
	public class AppInstance
	{
		public string Version { get; set; }
		public string InstanceName { get; set; }
		public string DisplayName { get; set; }
		public int Partition { get; set; }
		public string ExecutableName { get; set; }
		public string NewOrigin { get; set; }

		public string GetFolderPath()
		{
			return InstanceName;
		}

		public string GetFullPath()
		{
			return Path.Combine(DirectoryTools.VersionsFolderPath, GetFolderPath());
		}
	}
}
