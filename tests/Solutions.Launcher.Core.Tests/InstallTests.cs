using Solutions.Launcher.Core.Service;
using Solutions.Launcher.Core.Tools;
using System.IO;
using Xunit;

namespace Solutions.Launcher.Core.Tests
{
	[Collection("stand-in")]
	public class InstallTests : VersionsFolderTest
	{
		private readonly StandInFixture _standIn;

		public InstallTests(StandInFixture standIn)
		{
			_standIn = standIn;
		}

		[Fact]
		public void Install_DownloadsAndUnzipsOnlyAVersionThatMatchesItsSha1()
		{
			var instances = _standIn.AliceInstances();
			var prod = instances["Prod"];
			Assert.True(DirectoryTools.CheckIfHaveToSyncInstance(prod));

			DirectoryTools.CreateFolderIfDoesNotExists(prod.GetFullPath());
			DirectoryTools.DeleFolderContent(prod.GetFullPath());
			Assert.True(DownloadService.DownloadOmsVersionFromBucket(prod.Version, prod.GetFullPath()));
			DirectoryTools.Unzip(prod);
			Assert.True(File.Exists(Path.Combine(prod.GetFullPath(), "Oms.exe")));
			Assert.False(File.Exists(Path.Combine(prod.GetFullPath(), "1.0.0.zip")));
			Assert.False(DirectoryTools.CheckIfHaveToSyncInstance(prod));

			var beta = instances["Beta"];
			DirectoryTools.CreateFolderIfDoesNotExists(beta.GetFullPath());
			Assert.False(DownloadService.DownloadOmsVersionFromBucket(beta.Version, beta.GetFullPath()));
		}
	}
}
