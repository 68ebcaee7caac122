/*
 * Settings for the login API plus the registry names of the token store, read through
 * LocalFileHandler by Get. AuthService joins BaseUrl and each endpoint by plain concatenation, so
 * the slash between them must be part of one of the values.
 */
using BTG.Common.ConfigHandler;

namespace Solutions.Launcher.GUI.winforms.config
{
    public class LauncherLoginConfig : BaseConfig
    {
		public string BaseUrl { get; set; }

	
		public string loginEndpoint { get; set; }

		public string haveDeviceEndpoint { get; set; }

		public string forgotPasswordEndpoint { get; set; }

		public string checkTokenEndpoint { get; set; }

		#region TokenStore
		public string RegistryKeySolutionsLauncher { get; set; }
		public string RegistryKeyToken { get; set; }
		public string RegistryKeySecret { get; set; }
		public string RegistryKeyOtpEmail { get; set; }


		public static LauncherLoginConfig Get()
		{
			return LocalFileHandler.Get().Get<LauncherLoginConfig>(false);
		}
		#endregion
	}
}
