/*
 * Calls the launcher's HTTP APIs to list a user's instances and to read the user name from the
 * environment. It also runs the login flow: device check, login, password reset, proxy test and
 * token check. Every request goes through the one client from ProxyService and, except in
 * HaveDevice, blocks until the result arrives. The instance methods read LauncherConfig and report
 * failures by throwing LauncherException or returning an empty collection. The static login
 * methods read LauncherLoginConfig, and most of them catch every exception and return a fallback
 * value instead.
 */
using BTG.Common;
using BTG.Common.ConfigHandler;
using BTG.Common.Proxy;
using Newtonsoft.Json;
using NLog;
using Solutions.Launcher.Core.Config;
using Solutions.Launcher.Core.Model;
using Solutions.Launcher.Core.Model.Exceptions;
using Solutions.Launcher.GUI.winforms.config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Solutions.Launcher.Core.Service
{
	public class AuthService
	{
		private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

		public AuthService()
		{
		}

		/// <summary>
		/// Fetches the instance map with the caller's bearer token. Exceptions from the request are
		/// not caught here and reach the caller, while a non-success status is only logged and
		/// yields an empty map.
		/// </summary>
		public IDictionary<string, AppInstance> GetUserInstancesExe(string token)
		{
			var config = LauncherConfig.Get();

			var completeExeInstancesUrl = config.UrlApi + config.EndpointExeInstances;
			HttpRequestMessage getInstances = new(HttpMethod.Get, completeExeInstancesUrl);
			getInstances.Headers.Add("Authorization", $"Bearer {token}");
			HttpResponseMessage getResponse = ProxyService.GetInstance().GetHttpClient().SendAsync(getInstances).GetAwaiter().GetResult();

			if (getResponse.IsSuccessStatusCode)
			{
				var instances = JsonConvert.DeserializeObject<IDictionary<string, AppInstance>>(getResponse.Content.ReadAsStringAsync().Result);
				foreach (var item in instances)
				{
					// The JSON key is the instance name and is copied into each AppInstance,
					// because GetFolderPath, and through it GetFullPath and
					// DeleteDeprecatedFolders, read InstanceName to locate the folder.
					item.Value.InstanceName = item.Key;
				}
				_log.Info($"Retrieved {instances.Count} instances");
				return instances;
			}
			else
            {
				_log.Error($"Request failed with status code {getResponse.StatusCode} and message: {getResponse.Content}");
				return new Dictionary<string, AppInstance>();
			}
		}

		/// <summary>
		/// Returns the AppStream instances the user may open: the Applications list from the
		/// user-info endpoint, keeping only entries that are keys of AppStreamFolderByInstance. For
		/// example, Applications ["A", "B", "C"] with keys {"A", "C"} gives ["A", "C"]. A null map,
		/// or a map with no keys, yields an empty result.
		/// </summary>
		public IEnumerable<string> GetUserInstancesAppstream(string user)
		{
			var config = LauncherConfig.Get();

			// An empty user argument falls back to the environment, and GetUserName throws
			// LauncherException when the variables are missing.
			if (user.IsNullOrEmpty())
			{
				user = GetUserName();
			}

			// Checks the name again after the fallback: an empty name read from the environment
			// still stops here with a NullReferenceException carrying the parameter name.
			if (string.IsNullOrEmpty(user))
			{
				throw new NullReferenceException(nameof(user));
			}

			var url = config.UrlApiInternal + config.UrlUserInfo;
			var request = new HttpRequestMessage(HttpMethod.Post, url);
			request.Content = new StringContent(JsonConvert.SerializeObject(new { username = user.Trim() }), Encoding.UTF8, "application/json");
			request.Headers.Add("Origin", "Launcher");
			// This call authenticates with a service token unpacked from config rather than a user
			// token, and the body carries the user name with surrounding whitespace trimmed.
			request.Headers.Add("Authorization", $"Bearer {config.TokenServiceZipped.Unzip()}");

			var response = ProxyService.GetInstance().GetHttpClient().SendAsync(request).GetAwaiter().GetResult();
			if (response == null || response.Content == null)
			{
				_log.Error("Http response is null");
				throw new LauncherException("Error on discovery user permissions for user.");
			}
			var content = response.Content.ReadAsStringAsync().Result;

			// Only 200 passes. Any other status, including other 2xx codes, is logged with the
			// body and then throws.
			if (response.StatusCode != HttpStatusCode.OK)
			{
				_log.Error($"Request failed, received status code statusCode: {response.StatusCode}, content: {content}");
				throw new LauncherException("Error on retrieve permissions for user.");
			}
			var result = JsonConvert.DeserializeObject<UserInfoResponse>(content);
            if (result.Applications == null)
            {
				_log.Warn($"User {user} doesn't have applications.");
				return Enumerable.Empty<string>();
			}

            if (config.AppStreamFolderByInstance != null)
            {
				var itemsToDisplay = config.AppStreamFolderByInstance.Keys.ToArray();
				if (itemsToDisplay != null && itemsToDisplay.Length != 0)
				{
					var filteredByPermission = result.Applications.Where(item => itemsToDisplay.Contains(item)).ToArray();
					_log.Info($"Founded {filteredByPermission.Length} available AppStream instances: {string.Join(", ", filteredByPermission)} for {user}.");
					return filteredByPermission;
				}
			}
			// Removing "Config" from the type name gives the section to edit, so "LauncherConfig"
			// becomes "Launcher".
			_log.Warn($"There is no instances setup for this launcher, please do it on {config.GetType().Name.Replace("Config", "")}.AppStreamFolderByInstance");
			return Enumerable.Empty<string>();
		}		
		
		/// <summary>
		/// Reads the user name from the environment variable named in config. Both that variable
		/// and the session-id variable must exist, though the session value itself is never read. A
		/// value containing "@" is returned unchanged as an e-mail; in any other value each "==="
		/// is replaced with "$", so "svc===" becomes "svc$".
		/// </summary>
		public string GetUserName()
        {
			var config = LauncherConfig.Get();
			_log.Info("Trying to fetch user by environment variable.");
			if (Environment.GetEnvironmentVariables().Contains(config.EnvironmentVariableUserName) && Environment.GetEnvironmentVariables().Contains(config.EnvironmentVariableSessionId))
			{
				string usernameEV = Environment.GetEnvironmentVariable(config.EnvironmentVariableUserName);
                if (usernameEV.Contains("@"))
                {
					_log.Info($"Handled user {usernameEV} as Email.");
					return usernameEV;
                }

				_log.Info($"Handled user {usernameEV} as Samaccountname.");
				return usernameEV.Replace("===", "$");
			}
			_log.Info("Couldn't found user by environment variable.");
			throw new LauncherException("'" + config.EnvironmentVariableUserName + "' and '" + config.EnvironmentVariableSessionId + "' not set.");
		}

		/// <summary>
		/// Asks whether the user already has a TOTP device. It returns the server's flag on
		/// success, true on a non-success status, and false when any exception occurs. To the
		/// caller, a network failure therefore looks like a user without a device.
		/// </summary>
		public static async Task<bool> HaveDevice(string username)
		{
			try
			{
				var config = LauncherLoginConfig.Get();
				Dictionary<string, string> payload = new Dictionary<string, string>()
				{
					{
						"username", username
					}
				};

				var url = config.BaseUrl + config.haveDeviceEndpoint;
				var request = new HttpRequestMessage(HttpMethod.Post, url);
				request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
				request.Headers.Add("Origin", "Launcher");


				var response = await ProxyService.GetInstance().GetHttpClient().SendAsync(request);
				if (response.IsSuccessStatusCode)
				{
					var haveDeviceResponse = JsonConvert.DeserializeObject<HaveDeviceResponse>(response.Content.ReadAsStringAsync().Result);

					if (haveDeviceResponse.haveTotpDevice)
					{
						_log.Info("User havedevice=true");

					}
					else
					{
						_log.Info("User havedevice=false. Generating OTP...");
					}
					
					return haveDeviceResponse.haveTotpDevice;
				}

				_log.Error($"Request to {url} failed with status code {response.StatusCode}");
				return true;
			}
			catch (Exception e)
			{
				_log.Error($"Error while trying to send HaveDevice request: {e}");
				return false;
			}
		}

		/// <summary>
		/// Sends the credentials, with the password wrapped in a one-element list and the one-time
		/// code as passcode. The body is deserialized before the status is checked, so the caller
		/// gets the server's reply on failure too. Any exception, including a body that is not
		/// valid JSON, returns an empty LoginResponse.
		/// </summary>
		public static LoginResponse Login(string username, string password, string token)
		{
			try
			{
				var config = LauncherLoginConfig.Get();
				var payload = new LoginPayload
				{
					username = username,
					password = new List<string>(),
					origin = "default",
					passcode = token,
				};
				payload.password.Add(password);

				var url = config.BaseUrl + config.loginEndpoint;
				var request = new HttpRequestMessage(HttpMethod.Post, url);
				request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
				request.Headers.Add("Origin", "Launcher");
				var response = ProxyService.GetInstance().GetHttpClient().SendAsync(request).GetAwaiter().GetResult();
				var content = JsonConvert.DeserializeObject<LoginResponse>(response.Content.ReadAsStringAsync().Result);
				if (response.IsSuccessStatusCode)
				{
					_log.Info("User logged in successfully.");
				}
                else
                {
					_log.Error($"Login request returnet status code {response.StatusCode}");
				}
				return content;
			}
			catch (Exception e)
			{
				_log.Error($"Error trying to login: {e}");
				return new LoginResponse();
			}
		}

		/// <summary>
		/// Requests a password-reset e-mail. It returns true only for a success status, and false
		/// for any other status or any exception.
		/// </summary>
		public static bool ForgotPassword(string username)
		{
			try
			{
				var config = LauncherLoginConfig.Get();
				Dictionary<string, string> payload = new Dictionary<string, string>()
				{
					{ "username", username },
					{ "origin", "launcher" }
				};

				var url = config.BaseUrl + config.forgotPasswordEndpoint;
				var request = new HttpRequestMessage(HttpMethod.Post, url);
				request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");

				request.Headers.Add("Origin", "Launcher");
				var response = ProxyService.GetInstance().GetHttpClient().SendAsync(request).GetAwaiter().GetResult();
				if (response.IsSuccessStatusCode)
				{
					return true;
				}
				return false;
			}
			catch (Exception e)
			{
				_log.Error($"Error while trying to send ForgotPassword email: {e}");
				return false;
			}
		}

		/// <summary>
		/// Reports whether the login API can be reached through the proxy within one second. The
		/// status code is not checked, so any reply counts as success. Only an exception, including
		/// the cancellation when the timeout expires, returns false.
		/// </summary>
		public static bool TestProxy()
		{
			try
			{
				var config = LauncherLoginConfig.Get();
				var url = config.BaseUrl + config.checkTokenEndpoint;
				var request = new HttpRequestMessage(HttpMethod.Get, url);
				var httpClient = ProxyService.GetInstance().GetHttpClient();
				// A one-second timeout for this request only, as the client is shared.
				using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(1));

				httpClient.SendAsync(request, timeout.Token).GetAwaiter().GetResult();
				_log.Info("Proxy tested successfully.");
				return true;
			}
			catch (Exception e)
			{
				_log.Error($"Proxy not working correctly when requesting: {e}");
				return false;
			}
		}

		/// <summary>
		/// Checks a token against the check endpoint and returns true for any 2xx status. Unlike
		/// the other static methods it has no catch, so network errors reach the caller.
		/// </summary>
		public static bool CheckToken(string token)
		{
			var httpClient = ProxyService.GetInstance().GetHttpClient();
			var config = LauncherLoginConfig.Get();
			var url = config.BaseUrl + config.checkTokenEndpoint;
			var request = new HttpRequestMessage(HttpMethod.Get, url);
			// Sets the header on this request only, so later requests through the shared client
			// do not carry this token.
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
			var result = httpClient.SendAsync(request).GetAwaiter().GetResult();
			if (result.IsSuccessStatusCode)
			{
				return true;
			}
			return false;
		}
	}
}
