/*
 * Runs the launcher's install, checksum and cleanup steps against a fresh temporary versions
 * folder for each test, which VersionsFolderTest sets up. The instances are fetched for alice from
 * the LauncherApiServer. Install repeats the order Program uses: create the folder, empty it,
 * download the version into it, unzip. The checksum test installs again before each change, so
 * each false result traces back to that one change.
 */
using Solutions.Launcher.Core.Model;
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

		/// <summary>
		/// The launcher's install steps for one instance.
		/// </summary>
		private static void Install(AppInstance instance)
		{
			DirectoryTools.CreateFolderIfDoesNotExists(instance.GetFullPath());
			DirectoryTools.DeleFolderContent(instance.GetFullPath());
			// Asserting here fails the test at the download, before Unzip runs.
			Assert.True(DownloadService.DownloadOmsVersionFromBucket(instance.Version, instance.GetFullPath()));
			DirectoryTools.Unzip(instance);
		}

		[Fact]
		public void Install_DownloadsAndUnzipsOnlyAVersionThatMatchesItsSha1()
		{
			var instances = _standIn.AliceInstances();
			var prod = instances["Prod"];
			// The versions folder is new for each test, so Prod needs syncing before Install and
			// no longer after it.
			Assert.True(DirectoryTools.CheckIfHaveToSyncInstance(prod));
			Install(prod);
			Assert.True(File.Exists(Path.Combine(prod.GetFullPath(), "Oms.exe")));
			// The test expects Unzip to leave Oms.exe in place and remove the downloaded
			// 1.0.0.zip.
			Assert.False(File.Exists(Path.Combine(prod.GetFullPath(), "1.0.0.zip")));
			Assert.False(DirectoryTools.CheckIfHaveToSyncInstance(prod));

			var beta = instances["Beta"];
			// Beta's folder is made so the download has a target. Its download is expected to
			// return false.
			DirectoryTools.CreateFolderIfDoesNotExists(beta.GetFullPath());
			Assert.False(DownloadService.DownloadOmsVersionFromBucket(beta.Version, beta.GetFullPath()));
		}

		[Fact]
		public void CheckSum_TrueOnlyWhileConfigFilesAndCheckedDllsMatch()
		{
			var prod = _standIn.AliceInstances()["Prod"];
			Install(prod);
			Assert.True(DirectoryTools.CheckSum(prod));

			// One appended space in Config/settings.json is enough to make CheckSum false.
			File.AppendAllText(Path.Combine(prod.GetFullPath(), "Config", "settings.json"), " ");
			Assert.False(DirectoryTools.CheckSum(prod));

			Install(prod);
			// bin/Oms.Core.dll is the DllsToCheckSha entry that SettingsTests checks for.
			File.AppendAllText(Path.Combine(prod.GetFullPath(), "bin", "Oms.Core.dll"), " ");
			Assert.False(DirectoryTools.CheckSum(prod));

			Install(prod);
			File.Delete(Path.Combine(prod.GetFullPath(), "Oms.exe"));
			Assert.False(DirectoryTools.CheckSum(prod));
		}

		[Fact]
		public void CleanUp_KeepsTheUserInstancesAndDeletesTheRest()
		{
			var instances = _standIn.AliceInstances();
			foreach (var instance in instances.Values)
			{
				DirectoryTools.CreateFolderIfDoesNotExists(instance.GetFullPath());
			}
			var deprecated = Path.Combine(DirectoryTools.VersionsFolderPath, "Deprecated");
			DirectoryTools.CreateFolderIfDoesNotExists(deprecated);
			// Prod and Beta stay because they are among the instances. Deprecated is not, so its
			// folder goes.
			DirectoryTools.DeleteDeprecatedFolders(instances);
			Assert.True(DirectoryTools.CheckIfFolderExists(instances["Prod"].GetFullPath()));
			Assert.True(DirectoryTools.CheckIfFolderExists(instances["Beta"].GetFullPath()));
			Assert.False(DirectoryTools.CheckIfFolderExists(deprecated));

			var prodPath = instances["Prod"].GetFullPath();
			File.WriteAllText(Path.Combine(prodPath, "old.txt"), "old");
			DirectoryTools.CreateFolderIfDoesNotExists(Path.Combine(prodPath, "old"));
			// The folder itself stays, and both its files and its subfolders are removed.
			DirectoryTools.DeleFolderContent(prodPath);
			Assert.Empty(Directory.GetFileSystemEntries(prodPath));

			Assert.True(DirectoryTools.TryDelete(prodPath));
			// A second TryDelete on the folder that is already gone returns false rather than
			// throwing.
			Assert.False(DirectoryTools.TryDelete(prodPath));
		}
	}
}
