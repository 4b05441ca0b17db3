/// <summary>
/// One client configuration row, parsed through the ConfigRowAutoParse base, with debug-channel
/// defaults. Its getters return fields as they stand and build catalog and file-system names from
/// name and version.
/// </summary>
public class ConfigClientSetting : ALVELIA.ConfigRowAutoParse
{
	public string name = "debug";

	public string desc = "";

	public string cdn = "";

	public string bundleID = "";

	public string version = "1.0.1";

	public string productName = "";

	public string appWebUrl = "";

	public string gameChannel = "";

	public bool isRelease;

	public string OrionAppId;

	public string OrionServerUrl;

	public string OrionSubChannelId;

	public int OrionMediaId;

	public int OrionCpChannelId;

	public string privacyPolicyUrl = "";

	public string userAgreementUrl = "";

	public int agentID;

	public override string ToString()
	{
		// Omits desc, cdn, isRelease and the Orion fields.
		string text = string.Format("name: {0}\n version: {1}\n agentID: {2}\n bundleID: {3}\n productName: {4}\n gameChannel:{5}\n", name, version, agentID, bundleID, productName, gameChannel);
		return text + "appWebUrl: " + appWebUrl + "\n privacyPolicyUrl: " + privacyPolicyUrl + "\n userAgreementUrl: " + userAgreementUrl;
	}

	public string GetPrivacyPolicyUrl()
	{
		return privacyPolicyUrl;
	}

	public string GetUserAgreementUrl()
	{
		return userAgreementUrl;
	}

	public string GetCDN()
	{
		return cdn;
	}

	public string GetCatalogOverrideName()
	{
		// Example: name "debug" and version "1.0.1" give "debug_1.0.1".
		return $"{name}_{version}";
	}

	public string GetCatalogFileName()
	{
		return $"catalog_{name}_{version}";
	}

	public string GetFileSystemName()
	{
		// Example: "debug_1.0.1_FileSystem.yxlr".
		return GetCatalogOverrideName() + "_FileSystem.yxlr";
	}

	public string GetFileSystemNameMd5()
	{
		return GetCatalogOverrideName() + "_FileSystemMd5.yxlr";
	}

	public string GetCatalogOverrideNameDebug()
	{
		// Ignores name and always uses the "debug_android_" prefix. Example:
		// "debug_android_1.0.1".
		return $"debug_android_{version}";
	}

	public string GetFileSystemNameDebug()
	{
		return GetCatalogOverrideNameDebug() + "_FileSystem.yxlr";
	}

	public string GetFileSystemNameMd5Debug()
	{
		return GetCatalogOverrideNameDebug() + "_FileSystemMd5.yxlr";
	}

	public string GetVersion()
	{
		return version;
	}
}
