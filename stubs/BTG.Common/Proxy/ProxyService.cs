// Stand-in for BTG.Common's ProxyService: one HTTP client that goes through the system proxy.
using System.Net;
using System.Net.Http;

namespace BTG.Common.Proxy
{
	public class ProxyService
	{
		private static readonly ProxyService _instance = new ProxyService();
		private readonly HttpClient _httpClient = new HttpClient(new HttpClientHandler
		{
			UseProxy = true,
			DefaultProxyCredentials = CredentialCache.DefaultCredentials,
		});

		public static ProxyService GetInstance()
		{
			return _instance;
		}

		/// <summary>
		/// The one client shared by every caller.
		/// </summary>
		public HttpClient GetHttpClient()
		{
			return _httpClient;
		}
	}
}
