// Stand-in for BTG.Common's BaseConfig: the base class of every settings class.
namespace BTG.Common.ConfigHandler
{
	public class BaseConfig
	{
	}
}
