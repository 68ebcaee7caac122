using Solutions.Launcher.Core.Model.Exceptions;
using Solutions.Launcher.Core.Service;
using System;
using System.Threading.Tasks;
using Xunit;

namespace Solutions.Launcher.Core.Tests
{
	/// <summary>
	/// Joining the collection shares one running server with the other tests in it, and xUnit runs
	/// the tests of one collection one after another.
	/// </summary>
	[Collection("stand-in")]
	public class AuthServiceTests
	{
		private readonly StandInFixture _standIn;

		public AuthServiceTests(StandInFixture standIn)
		{
			_standIn = standIn;
		}

		[Fact]
		public async Task SignIn_GivesATokenOnlyForTheRightPassword()
		{
			Assert.True(await AuthService.HaveDevice("alice"));
			Assert.False(await AuthService.HaveDevice("bob"));

			var login = AuthService.Login("alice", "alice-pass", "123456");
			Assert.False(string.IsNullOrEmpty(login.tokenCode));
			Assert.Equal(new[] { "Trader" }, login.roles);

			// The refusal mirrors the server's 401 reply. Its message reads "Invalid user name or
			// password for alice.", which the Contains check below relies on.
			var refused = AuthService.Login("alice", "wrong", "123456");
			Assert.Null(refused.tokenCode);
			Assert.Equal(401, refused.messageCode);
			Assert.Contains("alice", refused.message);
		}

		[Fact]
		public void ForgotPassword_TrueOnlyForAKnownUser()
		{
			Assert.True(AuthService.ForgotPassword("bob"));
			Assert.False(AuthService.ForgotPassword("nobody"));
		}

		[Fact]
		public void TestProxy_TrueWhileTheServerAnswers()
		{
			// The shared client has already sent a request.
			AuthService.CheckToken("not-issued");
			Assert.True(AuthService.TestProxy());
		}

		[Fact]
		public void CheckToken_TrueOnlyForATokenLoginGave()
		{
			Assert.True(AuthService.CheckToken(_standIn.SignIn("bob", "bob-pass")));
			// /auth/login never handed out "not-issued", so the server's token map has no entry
			// for it and /auth/checktoken answers 401.
			Assert.False(AuthService.CheckToken("not-issued"));
		}

		[Fact]
		public void GetUserInstancesExe_NamesEachInstanceByItsKey()
		{
			var instances = _standIn.AliceInstances();
			// The keys are expected in the order Prod, Beta, and each instance's InstanceName
			// equals its key.
			Assert.Equal(new[] { "Prod", "Beta" }, instances.Keys);
			Assert.Equal("Prod", instances["Prod"].InstanceName);
			Assert.Equal("1.0.0", instances["Prod"].Version);
			Assert.Equal("Oms.exe", instances["Prod"].ExecutableName);

			// An unknown token is expected to give an empty dictionary rather than an exception.
			Assert.Empty(new AuthService().GetUserInstancesExe("not-issued"));
		}

		[Fact]
		public void GetUserInstancesAppstream_OnlyPermittedAndConfiguredApplications()
		{
			Assert.Equal(new[] { "Prod" }, new AuthService().GetUserInstancesAppstream("alice"));
			Assert.Empty(new AuthService().GetUserInstancesAppstream("bob"));
		}

		[Fact]
		public void GetUserInstancesAppstream_TakesTheUserFromTheAppStreamVariables()
		{
			try
			{
				Environment.SetEnvironmentVariable("AppStream_UserName", "alice");
				Environment.SetEnvironmentVariable("AppStream_Session_ID", "session-1");
				// With a null user, the name is taken from AppStream_UserName.
				Assert.Equal(new[] { "Prod" }, new AuthService().GetUserInstancesAppstream(null));

				Environment.SetEnvironmentVariable("AppStream_UserName", "bob@example.com");
				Assert.Equal("bob@example.com", new AuthService().GetUserName());
				// The test expects the three "=" in this name to come back as one "$", while the
				// address-style name above passes through unchanged.
				Environment.SetEnvironmentVariable("AppStream_UserName", "svc===ops");
				Assert.Equal("svc$ops", new AuthService().GetUserName());

				// Without a session ID, the null-user call is expected to throw LauncherException.
				Environment.SetEnvironmentVariable("AppStream_Session_ID", null);
				Assert.Throws<LauncherException>(() => new AuthService().GetUserInstancesAppstream(null));
			}
			finally
			{
				// Environment variables are process-wide. Clearing them in finally keeps them out
				// of later tests, even when an assert fails.
				Environment.SetEnvironmentVariable("AppStream_UserName", null);
				Environment.SetEnvironmentVariable("AppStream_Session_ID", null);
			}
		}
	}
}
