/*
 * Checks that LauncherConfig and LauncherLoginConfig read their sections of config.json, with URLs
 * on the LauncherApiServer address. It joins no collection, since reading settings needs no
 * running server.
 */
using LauncherApi;
using Solutions.Launcher.Core.Config;
using Solutions.Launcher.GUI.winforms.config;
using Xunit;

namespace Solutions.Launcher.Core.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void Get_ReadsEachSettingsClassFromItsSectionOfConfigJson()
		{
			Assert.StartsWith(LauncherApiServer.Url, LauncherConfig.Get().BucketUrl);
			Assert.Equal(new[] { "bin/Oms.Core.dll" }, LauncherConfig.Get().DllsToCheckSha);
			Assert.StartsWith(LauncherApiServer.Url, LauncherLoginConfig.Get().BaseUrl);
			Assert.Equal("/checktoken", LauncherLoginConfig.Get().checkTokenEndpoint);
		}
	}
}
