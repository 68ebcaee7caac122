// Stand-in for BTG.Common's LocalFileHandler: reads settings from the same config.json as ConfigManager.
namespace BTG.Common.ConfigHandler
{
	public class LocalFileHandler
	{
		private static readonly LocalFileHandler _instance = new LocalFileHandler();

		public static LocalFileHandler Get()
		{
			return _instance;
		}

		public T Get<T>(bool reload) where T : BaseConfig
		{
			return ConfigManager.Instance().Get<T>();
		}
	}
}
