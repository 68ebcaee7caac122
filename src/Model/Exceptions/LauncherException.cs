/*
 * Exception the launcher services throw when a user lookup or permission request fails.
 */
using System;

namespace Solutions.Launcher.Core.Model.Exceptions
{
	public class LauncherException : Exception
	{
		public LauncherException(string message) : base(message)
		{
		}
	}
}
