using LauncherApi;
using Microsoft.AspNetCore.Builder;
using Solutions.Launcher.Core.Model;
using Solutions.Launcher.Core.Service;
using Solutions.Launcher.Core.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Solutions.Launcher.Core.Tests
{
	/// <summary>
	/// Runs the stand-in servers in-process for every test of the "stand-in" collection.
	/// </summary>
	public class StandInFixture : IDisposable
	{
		/// <summary>
		/// The field initializer starts the server when xUnit builds the fixture, before the
		/// collection's first test.
		/// </summary>
		private readonly WebApplication _app = LauncherApiServer.Start();

		public string SignIn(string username, string password)
		{
			return AuthService.Login(username, password, "123456").tokenCode;
		}

		public IDictionary<string, AppInstance> AliceInstances()
		{
			return new AuthService().GetUserInstancesExe(SignIn("alice", "alice-pass"));
		}

		public void Dispose()
		{
			_app.StopAsync().GetAwaiter().GetResult();
		}
	}

	[CollectionDefinition("stand-in")]
	public class StandInCollection : ICollectionFixture<StandInFixture>
	{
	}

	/// <summary>
	/// Points DirectoryTools.VersionsFolderPath at a new temporary folder for each test.
	/// </summary>
	public abstract class VersionsFolderTest : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));

		protected VersionsFolderTest()
		{
			DirectoryTools.VersionsFolderPath = Path.Combine(_root, "versions");
		}

		public void Dispose()
		{
			// A test may never create the folder, so its existence is checked before deleting.
			if (Directory.Exists(_root))
			{
				Directory.Delete(_root, true);
			}
		}
	}
}
