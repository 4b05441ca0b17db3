/*
 * Finds client settings by exact name. The first match wins, otherwise null.
 */
using ALVELIA;

public class ConfigClientSettingList : TConfigList<ConfigClientSetting>
{
	public ConfigClientSetting FindClientSetting(string name)
	{
		foreach (ConfigClientSetting setting in values)
		{
			if (setting.name == name)
			{
				return setting;
			}
		}
		return null;
	}
}
