// Stand-in for BTG.Common's ProxyService: HTTP clients that go through the system proxy.
using System.Net;
using System.Net.Http;

namespace BTG.Common.Proxy
{
	public class ProxyService
	{
		private static readonly ProxyService _instance = new ProxyService();
		private readonly HttpClientHandler _handler = new HttpClientHandler
		{
			UseProxy = true,
			DefaultProxyCredentials = CredentialCache.DefaultCredentials,
		};

		public static ProxyService GetInstance()
		{
			return _instance;
		}

		/// <summary>
		/// A new client per call over one shared handler, so a caller's Timeout or default headers stay its own.
		/// </summary>
		public HttpClient GetHttpClient()
		{
			return new HttpClient(_handler, false);
		}
	}
}
