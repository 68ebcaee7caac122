/*
 * Drives the launcher library end to end from the command line. One argument only calls
 * ForgotPassword for that user. Three arguments test the proxy, sign in, and use the returned
 * token to fetch the user's instances. Each instance that needs syncing gets its folder created,
 * emptied, downloaded into and unzipped, and is then checksummed unless its download failed.
 * Folders of instances the user no longer has are removed last, once the full instance list is
 * known.
 */
using Solutions.Launcher.Core.Service;
using Solutions.Launcher.Core.Tools;
using System;
using System.IO;
using System.Linq;

namespace LauncherFlow
{
	/// <summary>
	/// Runs the launcher's flow through the library: "user password passcode" signs in and installs,
	/// "user" alone asks for a forgotten password.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// This path returns 0 whatever ForgotPassword answers.
			if (args.Length == 1)
			{
				Console.WriteLine($"ForgotPassword({args[0]}): {AuthService.ForgotPassword(args[0])}");
				return 0;
			}
			if (args.Length != 3)
			{
				Console.WriteLine("Usage: LauncherFlow <user> [<password> <passcode>]");
				return 1;
			}
			var user = args[0];

			var proxyWorks = AuthService.TestProxy();
			Console.WriteLine($"TestProxy: {proxyWorks}");
			// Stopping here means no login is tried when the proxy test fails, and the exit code
			// is 1.
			if (!proxyWorks)
			{
				return 1;
			}
			Console.WriteLine($"HaveDevice({user}): {AuthService.HaveDevice(user).GetAwaiter().GetResult()}");
			var login = AuthService.Login(user, args[1], args[2]);
			Console.WriteLine($"Login: {login.message}");
			// A null or empty token means the login was refused. Its message is already printed,
			// so the reason still shows.
			if (string.IsNullOrEmpty(login.tokenCode))
			{
				return 1;
			}
			Console.WriteLine($"CheckToken: {AuthService.CheckToken(login.tokenCode)}");

			var instances = new AuthService().GetUserInstancesExe(login.tokenCode);
			Console.WriteLine($"GetUserInstancesExe: {string.Join(", ", instances.Keys)}");
			Console.WriteLine($"Versions folder: {DirectoryTools.VersionsFolderPath}");
			foreach (var instance in instances.Values)
			{
				var name = $"{instance.InstanceName} {instance.Version}";
				if (DirectoryTools.CheckIfHaveToSyncInstance(instance))
				{
					// The folder is made before it is emptied, so the emptying and the download
					// have a target.
					DirectoryTools.CreateFolderIfDoesNotExists(instance.GetFullPath());
					DirectoryTools.DeleFolderContent(instance.GetFullPath());
					var downloaded = DownloadService.DownloadOmsVersionFromBucket(instance.Version, instance.GetFullPath());
					Console.WriteLine($"{name}: downloaded {downloaded}");
					// A failed download skips Unzip and the CheckSum line for that instance only.
					if (!downloaded)
					{
						continue;
					}
					DirectoryTools.Unzip(instance);
				}
				else
				{
					Console.WriteLine($"{name}: already installed");
				}
				Console.WriteLine($"{name}: CheckSum {DirectoryTools.CheckSum(instance)}");
			}

			DirectoryTools.DeleteDeprecatedFolders(instances);
			// Directory.GetDirectories throws on a missing folder, so a missing versions folder
			// prints an empty list instead.
			var kept = DirectoryTools.CheckIfFolderExists(DirectoryTools.VersionsFolderPath) ? Directory.GetDirectories(DirectoryTools.VersionsFolderPath).Select(Path.GetFileName) : Enumerable.Empty<string>();
			Console.WriteLine($"DeleteDeprecatedFolders: kept {string.Join(", ", kept)}");
			Console.WriteLine($"GetUserInstancesAppstream({user}): {string.Join(", ", new AuthService().GetUserInstancesAppstream(user))}");
			return 0;
		}
	}
}
