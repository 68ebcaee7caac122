/*
 * Manages the local versions folder, which holds one subfolder per instance. It decides whether an
 * instance must be downloaded, unpacks its zip, removes folders of instances the user no longer
 * has, and checks installed files against the remote checksum list. Most methods catch exceptions,
 * log them and return a fallback, so callers learn of failures only through return values.
 * CheckSum and CheckIfFolderExists do not catch.
 */
using Newtonsoft.Json;
using NLog;
using Solutions.Launcher.Core.Config;
using Solutions.Launcher.Core.Model;
using Solutions.Launcher.Core.Service;
using System;
using System.Collections.Generic;
using System.IO;

namespace Solutions.Launcher.Core.Tools
{
	public static class DirectoryTools
	{
		private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Parent of the folder that holds this assembly, so an assembly in &lt;root&gt;/bin gives
		/// &lt;root&gt;. VersionsFolderPath is declared after it because static fields initialize
		/// in textual order and it reads this value.
		/// </summary>
		public static string ApplicationFolderPath = Path.GetDirectoryName(Path.GetDirectoryName(typeof(DirectoryTools).Assembly.Location));
		public static string VersionsFolderPath = Path.Combine(ApplicationFolderPath, "versions");

		public static void CreateFolderIfDoesNotExists(string folderPath)
		{
			try
			{
				if (!Directory.Exists(folderPath))
				{
					_log.Info("Created folder " + folderPath);
					Directory.CreateDirectory(folderPath);
				}
			}
			catch (System.Exception)
			{
				_log.Error("Error creating folder " + folderPath);
			}
		}

		public static bool CheckIfFolderExists(string folderPath)
		{
			if (Directory.Exists(folderPath))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true when the instance must be downloaded: the parent versions folder is missing
		/// (and is created here), the executable is absent from the instance folder, or any
		/// exception occurs. It returns false only when the executable file exists.
		/// </summary>
		public static bool CheckIfHaveToSyncInstance(AppInstance appInstance)
		{
			try
			{
				var fullFolderPath = appInstance.GetFullPath();

				var versionsFolderPath = Path.GetDirectoryName(fullFolderPath);
				if (!Directory.Exists(versionsFolderPath))
				{
					Directory.CreateDirectory(versionsFolderPath);
					return true;
				}

				if (!File.Exists(Path.Combine(fullFolderPath, appInstance.ExecutableName)))
				{
					_log.Info($"User have to sync instance: {appInstance.InstanceName} version: {appInstance.Version}");
					return true;
				}

				_log.Info($"User has instance {appInstance.InstanceName} version: {appInstance.Version}.");
				return false;
			}
			catch (Exception)
			{
				_log.Error("Error on CheckIfHaveToSyncInstance");
				return true;
			}
		}

		/// <summary>
		/// Extracts &lt;version&gt;.zip from the instance folder into that same folder, then
		/// deletes the zip. ExtractToDirectory without overwrite throws if an extracted file
		/// already exists, and errors are only logged, which leaves the zip in place.
		/// </summary>
		public static void Unzip(AppInstance appInstance)
		{
			var folderPath = appInstance.GetFullPath();
			var version = appInstance.Version;

			try
			{
				string zipPath = Path.Combine(folderPath, version + ".zip");
				System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, folderPath);
				File.Delete(zipPath);
				_log.Info($"Successfully unzipped file {version + ".zip"}");
			}
			catch (Exception e)
			{
				_log.Error($"Error trying to unzip file {version}.zip: {e}");
			}
		}

		/// <summary>
		/// Deletes each subfolder of the versions folder whose name matches no instance's folder
		/// name, so an empty map removes all of them. The first failure ends the loop and is
		/// logged, leaving later folders untouched, and a missing versions folder also ends in the
		/// catch.
		/// </summary>
		public static void DeleteDeprecatedFolders(IDictionary<string, AppInstance> userInstances)
		{
			try
			{
				foreach (string directory in Directory.GetDirectories(VersionsFolderPath))
				{
					var directoryName = Path.GetFileName(directory);
					bool shallBeDeleted = true;
					foreach (var userInstance in userInstances)
					{
						if (directoryName == userInstance.Value.GetFolderPath())
						{
							shallBeDeleted = false;
							break;
						}
					}
					if (shallBeDeleted)
					{
						Directory.Delete(directory, true);
						_log.Info($"Deleted deprecated folder {directory}");
					}
				}
			}
			catch (Exception e)
			{
				_log.Error($"Error trying to dele deprecated versions folders: {e}");
			}
		}

		/// <summary>
		/// Empties the folder but keeps it: subfolders are deleted recursively, then the top-level
		/// files, and only the file count is logged. A folder that does not exist is left alone.
		/// </summary>
		public static void DeleFolderContent(string path)
		{
			try
			{
				if (CheckIfFolderExists(path))
				{
					string[] directories = Directory.GetDirectories(path);
					if (directories.Length > 0)
					{
						foreach (string directory in directories)
						{
							Directory.Delete(directory, true);
						}
					}

					string[] files = Directory.GetFiles(path);
					if (files.Length > 0)
					{
						foreach (string file in files)
						{
							File.Delete(file);
						}
						_log.Info($"Deleted {files.Length} files from {path}");
					}
				}
			}
			catch (Exception e)
			{
				_log.Error($"Error trying to clean {path}: {e}");
			}
		}

		/// <summary>
		/// Deletes recursively and reports failure as false instead of throwing.
		/// </summary>
		public static bool TryDelete(string directory)
		{
			try
			{
				_log.Info("Trying delete directory " + directory);
				Directory.Delete(directory, true);
				_log.Info("Directory " + directory + " deleted successfully.");
				return true;
			}
			catch (Exception e)
			{
				_log.Error(e, "Error on delete directory " + directory);
				return false;
			}
		}

		/// <summary>
		/// Checks an installed instance against the version's remote checksum list in three passes.
		/// First, every Config file except those whose path contains "serverinfo" must be listed
		/// with a matching hash. Second, every listed path must exist locally. Third, every DLL in
		/// DllsToCheckSha must be listed with a matching hash. A missing Config folder or any miss
		/// returns false, and hashing errors are not caught.
		/// </summary>
		public static bool CheckSum(AppInstance appInstance)
        {
			var config = LauncherConfig.Get();
			var fullInstanceFolderPath = appInstance.GetFullPath();
			var shasToCheckByRemote = DownloadService.GetShasToCheck(appInstance.Version);
			var configDir = Path.Combine(fullInstanceFolderPath, "Config");
			if (!Directory.Exists(configDir))
				return false;

			foreach (var file in Directory.GetFiles(configDir))
			{
				if (file.ToLower().Contains("serverinfo"))
                    continue;
				var fileSha = DownloadService.GetFileSha1(file);
				// Remote keys are "./" plus the path relative to the instance folder with forward
				// slashes, such as "./Config/app.json", and the remote hashes are already
				// upper-case.
				var key = "./Config/" + Path.GetFileName(file);
				if (shasToCheckByRemote.TryGetValue(key, out var remoteSha))
				{
					if (fileSha.ToUpper() != remoteSha)
					{
						_log.Warn($"SHA1 from config file {file} is modified or file was not found in user's machine.");
						return false;
					}
				}
				else
				{
					_log.Warn($"Could not find file {key} in the remote SHA list. Checksum returning false.");
					return false;
				}

			}
			var localFiles = Directory.GetFiles(fullInstanceFolderPath, "*", SearchOption.AllDirectories);
			foreach (var remoteNameAndSha in shasToCheckByRemote)
			{
				bool found = false;
				foreach (var localFile in localFiles)
				{
					// Builds "." + relative path + "/" + file name and tests whether the key is
					// contained in it. For file <I>/Config/a.json this gives
					// "./Config/a.json/a.json", which contains the key "./Config/a.json", so any
					// key that is a substring of the built string counts as present.
					bool containsKey = ("." + localFile.Replace(fullInstanceFolderPath, string.Empty).Replace("\\", "/") + "/" + Path.GetFileName(localFile)).Contains(remoteNameAndSha.Key);
					if (containsKey)
					{
						found = true;
						break;
					}
				}
				if (!found)
					return false;
			}

            foreach (var dll in config.DllsToCheckSha)
            {
				var fullPath = Path.Combine(fullInstanceFolderPath, dll);
				var fileSha = DownloadService.GetFileSha1(fullPath);
				// A DLL entry "bin/x.dll" maps to the key "./bin/x.dll".
				var remotePath = "." + fullPath.Replace(fullInstanceFolderPath, string.Empty).Replace("\\", "/");
				if (shasToCheckByRemote.TryGetValue(remotePath, out var remoteSha))
				{
					if (fileSha.ToUpper() != remoteSha)
					{
						_log.Warn($"SHA1 from file {dll} is modified or file was not found in user's machine. Checksum returning false.");
						return false;
					}
				}
				else
				{
					_log.Warn($"Could not find file {remotePath} in the remote SHA list. Checksum returning false.");
					return false;
				}
			}

			return true;
        }
	}
}
