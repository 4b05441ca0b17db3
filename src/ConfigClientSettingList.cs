using ALVELIA;

public class ConfigClientSettingList : TConfigList<ConfigClientSetting>
{
	/// <summary>
	/// Linear search. The first row whose name matches exactly is returned; with no match, the
	/// result is null.
	/// </summary>
	public ConfigClientSetting FindClientSetting(string name)
	{
		foreach (ConfigClientSetting value in values)
		{
			if (value.name == name)
			{
				return value;
			}
		}
		return null;
	}
}
