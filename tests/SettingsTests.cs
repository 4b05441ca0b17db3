/*
 * Tests AppSetting values read from resources that WriteResource writes before
 * LoadClientSettingList runs. URL and file-name getters join the first CDN entry, the channel name
 * and the local version, and SetCDN changes every URL built on it. Without resources the getters
 * return fixed defaults, and an OverrideChannel pref beats channel.txt.
 */
using UnityEngine;
using Xunit;

public class SettingsTests : HostTest
{
	[Fact]
	public void ChannelRowAndUrlsComeFromTheResources()
	{
		// cdn.txt lists entries split by '|' with spaces around them. GetCDN returns the first
		// entry, trimmed.
		WriteResource("cdn.txt", " http://127.0.0.1:1/ | http://127.0.0.1:2/");
		WriteResource("localversion.txt", "1.2.3");
		WriteResource("sdk.txt", "Store");
		WriteResource("sdkDebugMode.txt", "2");
		AppSetting.LoadClientSettingList();

		Assert.Equal("Store", AppSetting.GetSDK());
		Assert.Equal(2, AppSetting.GetSDKDebugMode());

		Assert.Equal("http://127.0.0.1:1/", AppSetting.GetCDN());
		// With no channel resource the channel is debug. GetVersion gives 1.0.1 rather than the
		// 1.2.3 in localversion.txt, so it is read from somewhere other than that file.
		Assert.Equal("debug", AppSetting.GetGameChannelName());
		Assert.Equal("1.0.1", AppSetting.GetVersion());
		// Asset URLs are CDN plus channel plus pc/asset, package URLs drop the pc part, and the
		// launcher CDN adds the local version 1.2.3 as a folder.
		Assert.Equal("http://127.0.0.1:1/debug/pc/asset/", AppSetting.GetAssetUrl());
		Assert.Equal("http://127.0.0.1:1/debug/asset/", AppSetting.GetPkgUrl());
		Assert.Equal("http://127.0.0.1:1/debug/1.2.3/", AppSetting.GetLauncherCDN());
		Assert.Equal("http://127.0.0.1:1/maintaintime/global_maintain_time.txt", AppSetting.GetMaintainTimeUrl());
		Assert.Equal("http://127.0.0.1:1/debug/yxlr.apk", AppSetting.GetDefaultApkPatchUrl());
		// File names join channel and local version, so debug and 1.2.3 give
		// catalog_debug_1.2.3.json.
		Assert.Equal("catalog_debug_1.2.3.json", AppSetting.GetCatalogFileName());
		Assert.Equal("debug_1.2.3_FileSystem.yxlr", AppSetting.GetFileSystemNameRuntime());
		Assert.Equal("debug_1.2.3.apk", AppSetting.GetApkPatchFileName());
		Assert.Equal(Application.streamingAssetsPath + "/LocalAssets/", AppSetting.GetPkgAssetUrl());

		AppSetting.SetCDN("http://127.0.0.1:3/");
		Assert.Equal("http://127.0.0.1:3/debug/pc/asset/", AppSetting.GetAssetUrl());
	}

	[Fact]
	public void WithoutResourcesTheFallbacksHold()
	{
		// With nothing written, the channel, SDK, debug mode, local version and CDN all fall back
		// to their defaults.
		Assert.Equal("debug", AppSetting.GetChannelName());
		Assert.Equal("Default", AppSetting.GetSDK());
		Assert.Equal(0, AppSetting.GetSDKDebugMode());
		Assert.Equal(Application.version, AppSetting.GetLocalVersion());
		Assert.Equal("https://cdn.example/", AppSetting.GetCDN());
	}

	[Fact]
	public void PrefsOverrideTheChannelAndToggleTheAttributeWindow()
	{
		// The pref wins over the channel resource; a channel without a row leaves no setting.
		WriteResource("channel.txt", "release");
		PlayerPrefs.SetString("OverrideChannel", "other");
		AppSetting.LoadClientSettingList();
		Assert.Equal("other", AppSetting.GetChannelName());
		// The channel other has no row, so clientSetting stays null, while a lookup still finds
		// the debug row.
		Assert.Null(AppSetting.clientSetting);
		Assert.NotNull(AppSetting.FindClientSetting("debug"));

		// Each call flips AttributeWindow, 0 to 1 and then back to 0.
		AppSetting.UIBattleAttributeWindowSet();
		Assert.Equal(1, PlayerPrefs.GetInt("AttributeWindow"));
		AppSetting.UIBattleAttributeWindowSet();
		Assert.Equal(0, PlayerPrefs.GetInt("AttributeWindow"));
	}
}
