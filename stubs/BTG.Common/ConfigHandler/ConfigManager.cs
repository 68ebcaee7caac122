// Stand-in for BTG.Common's ConfigManager: reads each settings class from config.json beside the running program.
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace BTG.Common.ConfigHandler
{
	public class ConfigManager
	{
		private static readonly ConfigManager _instance = new ConfigManager();

		public static ConfigManager Instance()
		{
			return _instance;
		}

		/// <summary>
		/// The section of config.json named by the class name less "Config", e.g. "Launcher" for LauncherConfig.
		/// </summary>
		public T Get<T>() where T : BaseConfig
		{
			var path = Path.Combine(AppContext.BaseDirectory, "config.json");
			var section = typeof(T).Name.Replace("Config", string.Empty);
			return JObject.Parse(File.ReadAllText(path))[section].ToObject<T>();
		}
	}
}
