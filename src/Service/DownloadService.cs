/*
 * Fetches instance versions from the bucket at BucketUrl and checks their integrity.
 * DownloadOmsVersionFromBucket saves <version>.zip into the given folder, then
 * ValidateDownloadedFile compares its SHA-1 with the version's .sha1 file. GetShasToCheck loads
 * the per-file checksum list that DirectoryTools.CheckSum uses. Apart from GetFileSha1, failures
 * are logged and turned into false or an empty dictionary rather than thrown.
 */
using BTG.Common.Proxy;
using Newtonsoft.Json;
using NLog;
using Solutions.Launcher.Core.Config;
using Solutions.Launcher.Core.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Solutions.Launcher.Core.Service
{
	public class DownloadService
	{
		private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

		public DownloadService()
		{
		}

		/// <summary>
		/// Builds both URLs from the bucket and version: BucketUrl "B" and version "1.2" give
		/// "B/1.2/v1.2.zip" and "B/1.2/v1.2.sha1". The file is saved as filePath/1.2.zip, the same
		/// name DirectoryTools.Unzip later opens in the instance folder. It returns true only when
		/// the download succeeds and the hash matches, and a file that fails validation stays on
		/// disk.
		/// </summary>
		public static bool DownloadOmsVersionFromBucket(string version, string filePath)
		{
			try
			{
				var config = LauncherConfig.Get();
				var httpClient = ProxyService.GetInstance().GetHttpClient();
				var url = $"{config.BucketUrl}/{version}";
				var downloadUrl = url + "/v" + version + ".zip";
				var shaFileUrl = url + "/v" + version + ".sha1";
				_log.Info("Downloading version " + version + "...");
				var request = new HttpRequestMessage(HttpMethod.Get, downloadUrl);
				var result = httpClient.SendAsync(request).GetAwaiter().GetResult();

				if (result.IsSuccessStatusCode)
				{
					_log.Info("Version downloaded successfully");
					var responseStream = result.Content.ReadAsStreamAsync().Result;
					var destinationPath = Path.Combine(filePath, version + ".zip");
					var fileStream = System.IO.File.Create(destinationPath);

					// The file stream is closed before validation because GetFileSha1 opens the
					// file again, and also when the copy fails.
					try
					{
						responseStream.CopyTo(fileStream);
					}
					finally
					{
						responseStream.Close();
						responseStream.Dispose();
						fileStream.Close();
						fileStream.Dispose();
					}

					if (ValidateDownloadedFile(shaFileUrl, destinationPath))
					{
						return true;
					}

					return false;
				}
				_log.Warn($"Failed to download version {version}, response status code: {result.StatusCode}");
				return false;
			}
			catch (Exception e)
			{
				_log.Error($"There was an error downloading version {version}: {e}");
				return false;
			}
		}

		/// <summary>
		/// Reads the first line of the .sha1 file as "&lt;hash&gt; &lt;name&gt;" and compares the
		/// hash with the local file's, ignoring case. The line must have a second space-separated
		/// field, or indexing it throws and the catch returns false. A non-success status also
		/// returns false.
		/// </summary>
		private static bool ValidateDownloadedFile(string shaFileUrl, string zipFilePath)
		{
			try
			{
				var httpClient = ProxyService.GetInstance().GetHttpClient();
				var request = new HttpRequestMessage(HttpMethod.Get, shaFileUrl);

				var shaResult = httpClient.SendAsync(request).GetAwaiter().GetResult();
				if (shaResult.IsSuccessStatusCode)
				{
					var line = new StreamReader(shaResult.Content.ReadAsStreamAsync().Result).ReadLine();
					var sha = line.Split(' ')[0];
					_ = line.Split(' ')[1];
					string zipSha = GetFileSha1(zipFilePath);
					_log.Info($"Validating zip file with hash code {zipSha.ToUpper()}...");
					if (zipSha.ToUpper() == sha.ToUpper())
					{
						_log.Info("Validation successfull");
						return true;
					}
					else
					{
						_log.Info("Validation unsuccessfull");
						return false;
					}
				}
				return false;
			}
			catch (Exception e)
			{
				_log.Error($"Error on validating zip file: {e}");
				return false;
			}
		}

		/// <summary>
		/// Returns the file's SHA-1 as 40 lowercase hex characters, two per byte through "x2", and
		/// callers upper-case both sides before comparing. Errors from opening or reading the file
		/// are not caught here.
		/// </summary>
		public static string GetFileSha1(string filePath)
		{
			SHA1 sha = SHA1.Create();
			FileStream fileStream = new(filePath, FileMode.Open);
			var result = sha.ComputeHash(fileStream);
			StringBuilder stringBuilder = new();
            for (int i = 0; i < result.Length; i++)
            {
				stringBuilder.Append(result[i].ToString("x2"));
			}
			fileStream.Close();
			fileStream.Dispose();
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Parses the bucket's checkSum.sha1 for a version into a map from relative path to
		/// upper-cased SHA-1. Each line has the form "&lt;hash&gt; &lt;path&gt;" and is split on
		/// runs of spaces; when a path repeats, the first hash is kept.
		/// </summary>
		public static Dictionary<string, string> GetShasToCheck(string versionNumber)
		{
			try
			{
				var config = LauncherConfig.Get();
				var requestUrl = config.BucketUrl + "/" + versionNumber + "/checkSum.sha1";
				var httpClient = ProxyService.GetInstance().GetHttpClient();
				var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
				var result = httpClient.SendAsync(request).GetAwaiter().GetResult();
				if (result.IsSuccessStatusCode)
				{

					var streamReader = new StreamReader(result.Content.ReadAsStreamAsync().Result);
					var shas = new Dictionary<string, string>();

                    string line;
                    while ((line = streamReader.ReadLine()) != null)
                    {
						// A blank line, or a line without a path, makes the index throw; the catch
						// then discards the whole map and returns an empty one.
						var stringArray = line.Split(new char[] { ' '}, StringSplitOptions.RemoveEmptyEntries);

						var shaToCheck = stringArray[0].ToUpper();
						var fileToCheck = stringArray[1];
						if (!shas.TryGetValue(fileToCheck, out _))
						{
							shas.Add(fileToCheck, shaToCheck);
						}
					}
					return shas;
				}
				else
				{
					_log.Error($"Request returned {result.StatusCode}");
					return new Dictionary<string, string>();
				}
			}
			catch (Exception e)
			{
				_log.Error($"Error on request to shas file: {e}");
				return new Dictionary<string, string>();
			}
		}
	}
}
