/*
 * Checks AssetListDownloader, which reads a list of asset keys stored in a bundle and downloads
 * the bundles behind those keys. It also checks AssetRecordList, which gathers keys and saves them
 * as such a list. Download loads the named list and then starts the download. The tests cover
 * sizing, completion, network loss, retries after stalls, and record parsing.
 */
using System.IO;
using System.Reflection;
using ALVELIA;
using UnityEngine;
using Xunit;

public class AssetListTests : HostTest
{
	private readonly AssetBundleFileInfo ui, icons;

	public AssetListTests()
	{
		StartCdn();
		package.AddKeyMap("Launcher_list|launcher|txt|Bundles/lists", "Title_txt|title|txt|Bundles/ui", "Icon_txt|icon|txt|Bundles/icons", "Late_txt|late|txt|Bundles/late", "Shipped_list|shipped|txt|Bundles/lists", "Shared_txt|shared|txt|Bundles/common");
		package.AddBundle("lists.assetbundle", Assets("launcher.txt", "Title_txt|0.5\nIcon_txt\n\nbad|line|here\nLate_txt|150\n", "shipped.txt", "Shared_txt"), true);
		var common = package.AddBundle("common.assetbundle", Assets("shared.txt", "shared"), true);
		ui = package.AddBundle("ui.assetbundle", Assets("title.txt", "Title"), false, deps: common);
		icons = package.AddBundle("icons.assetbundle", Assets("icon.txt", new string('i', 4000)), false);
		package.AddBundle("late.assetbundle", Assets("late.txt", "Late"), false);
		package.Write();
		var go = new GameObject("Root");
		go.AddComponent<AssetBundleMgr>();
		go.AddComponent<StreamMgr>();
		AppSetting.LoadClientSettingList();
	}

	/// <summary>
	/// A bundle counts as cached when a file exists at the disk path derived from its MD5.
	/// </summary>
	private static bool Cached(AssetBundleFileInfo info) => File.Exists(AssetBundleFileInfo.GetDiskFileUrl(info.md5));

	private AssetListDownloader Download(string list = "Launcher_list")
	{
		var downloader = new AssetListDownloader();
		downloader.LoadAssetList(list);
		downloader.DownloadStart();
		return downloader;
	}

	[Fact]
	public void RecordedKeysWithinThePreloadTimeAreDownloaded()
	{
		AssetListDownloader downloader = Download();
		// Only ui and icons are counted. The shipped common dependency adds nothing, and
		// late.assetbundle is past the preload time.
		Assert.Equal((uint)(ui.size + icons.size), downloader.totalSize);
		Assert.True(Host.RunUntil(() => !downloader.keepWaiting, 15));
		Assert.Equal(1f, downloader.percent);
		Assert.True(Cached(ui) && Cached(icons));
		// Time left is the bytes still to load over the speed: none at 100%.
		typeof(AssetListDownloader).GetField("mDownloadSpeed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(downloader, 1u);
		Assert.Equal(0, downloader.GetEstimateTime());
		Assert.Contains(errors, e => e.Contains("AssetRecordList info parse failed:bad|line|here"));

		// Sizes print in whole units: 512×1024 bytes gives "512K", and 3×1048576 gives "3M".
		Assert.Equal("512K", AssetListDownloader.GetTotalSizeInString(512 * 1024));
		Assert.Equal("3M", AssetListDownloader.GetTotalSizeInString(3 * 1048576));
		Assert.Equal(0, new AssetListDownloader().GetEstimateTime());
	}

	[Fact]
	public void AListWithNothingToDownloadEndsAtOnce()
	{
		// Every key in Shipped_list is already in the package, so nothing is queued. The
		// downloader is done at once, and its percent stays 0 rather than reaching 1.
		AssetListDownloader downloader = Download("Shipped_list");
		Assert.False(downloader.keepWaiting);
		Assert.Equal(0f, downloader.percent);
	}

	[Fact]
	public void ALostNetworkIsWaitedOut()
	{
		// A stopped CDN together with unreachability must raise isNetworkLost while the downloader
		// keeps waiting. Restoring both lets the same downloader finish.
		cdn.Stop();
		Application.internetReachability = NetworkReachability.NotReachable;
		AssetListDownloader downloader = Download();
		Assert.True(Host.RunUntil(() => downloader.isNetworkLost, 10));
		Assert.True(downloader.keepWaiting);

		cdn.Start();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Assert.True(Host.RunUntil(() => !downloader.keepWaiting, 15));
		Assert.False(downloader.isNetworkLost);
		Assert.Equal(1f, downloader.percent);
	}

	[Fact]
	public void StalledFilesAreRetried()
	{
		// Here reachability stays on, so failing files are logged with a "retry start" error and
		// fetched again once the CDN is back.
		cdn.Stop();
		AssetListDownloader downloader = Download();
		Assert.True(Host.RunUntil(() => errors.Exists(e => e.StartsWith("retry start")), 10));
		cdn.Start();
		Assert.True(Host.RunUntil(() => !downloader.keepWaiting, 15));
		Assert.Equal(1f, downloader.percent);
	}

	[Fact]
	public void RecordListKeepsFirstSightingsAndSavesThem()
	{
		// A repeated key is kept once, at its first sighting, so the saved list has two lines.
		var record = new AssetRecordList("Battle");
		record.AddKey("Title_txt");
		record.AddKey("Icon_txt");
		record.AddKey("Title_txt");
		Assert.NotNull(record.FindKey("Icon_txt"));
		Assert.Null(record.FindKey("Other"));
		// SaveLoadedStreamName writes a file named after the list into this folder under dataPath.
		string dir = Application.dataPath + "/Bundles/script/bundles/room_assets_list";
		Directory.CreateDirectory(dir);
		record.SaveLoadedStreamName();
		string[] lines = File.ReadAllLines(dir + "/Battle.txt");
		Assert.Equal(2, lines.Length);

		var info = new AssetRecordList.Info();
		// Parse splits "key|time", and a missing time reads as 0.
		info.Parse(lines[0]);
		Assert.Equal("Title_txt", info.key);
		info.Parse("Icon_txt|2.5");
		Assert.Equal(("Icon_txt", 2.5f), (info.key, info.time));
		info.Parse("Icon_txt");
		Assert.Equal(0f, info.time);
	}
}
