/*
 * Exercises VersionMgr against files served by the stub CDN. CheckClientVersion compares the CDN's
 * debugversion.yxlr with the local version 1.0.1 and sets updateType and netVersion. For a big
 * update it also fetches the update info and the client zip's md5. The constructor loads client
 * settings first so that appWebUrl can point at the stub server, and Put writes a file at its
 * relative path under the CDN root.
 */
using System.IO;
using ALVELIA;
using UnityEngine;
using Xunit;

public class VersionTests : HostTest
{
	private readonly VersionMgr versions;

	public VersionTests()
	{
		StartCdn();
		AppSetting.LoadClientSettingList();
		AppSetting.clientSetting.appWebUrl = cdn.url + "debug/pc/client.zip";
		WriteResource("localversion.txt", "1.0.1");
		versions = new GameObject("Versions").AddComponent<VersionMgr>();
	}

	private void Put(string path, string text)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(package.cdnRoot + "/" + path));
		File.WriteAllText(package.cdnRoot + "/" + path, text);
	}

	private void Check()
	{
		// The check is not awaited here. Its awaiter is polled across Host frames for up to 10
		// steps.
		var check = versions.CheckClientVersion().GetAwaiter();
		Assert.True(Host.RunUntil(() => check.IsCompleted, 10));
	}

	[Fact]
	public void ANewerClientIsABigUpdateWithItsInfoAndMd5()
	{
		// The trailing newline is not part of netVersion, which comes out as 1.1.0.
		Put("debug/pc/debugversion.yxlr", "1.1.0\n");
		Put("debug/updateinfo.yxlr", "new client");
		Put("debug/pc/client.zip.md5", "abc");
		Check();
		Assert.Equal(VersionMgr.EUpdateType.Big, versions.updateType);
		Assert.Equal("1.1.0", versions.netVersion);
		// The info and the md5 arrive after the check completes, so the test polls until both are
		// non-empty.
		Assert.True(Host.RunUntil(() => versions.updateInfo != "" && versions.netApkMd5 != "", 10));
		Assert.Equal(("new client", "abc"), (versions.updateInfo, versions.netApkMd5));
		Assert.Equal(cdn.url + "debug/pc/client.zip", versions.GetApkDownloadUrl());
	}

	[Theory]
	[InlineData("1.0.1")]
	[InlineData("0.9.9")]
	public void AnEqualOrOlderClientNeedsNoUpdate(string cdnVersion)
	{
		Put("debug/pc/debugversion.yxlr", cdnVersion);
		Check();
		Assert.Equal(VersionMgr.EUpdateType.None, versions.updateType);
		Assert.Equal(cdnVersion, versions.netVersion);
	}

	[Fact]
	public void AnUnreachableCdnLeavesNoUpdate()
	{
		cdn.Stop();
		Check();
		Assert.Equal(VersionMgr.EUpdateType.None, versions.updateType);
		// With the server stopped, netVersion stays empty and no update is chosen.
		Assert.Equal("", versions.netVersion);
	}

	[Fact]
	public void TheHotUpdateVersionIsFetched()
	{
		Put("debug/pc/asset/debugversion.yxlr", "42");
		// The coroutine runs over Host frames, and Game_VersionYXLR stays empty until the file has
		// arrived.
		versions.StartCoroutine(versions.GetGame_VersionYXLR());
		Assert.True(Host.RunUntil(() => versions.Game_VersionYXLR != "", 10));
		Assert.Equal("42", versions.Game_VersionYXLR);
	}
}
