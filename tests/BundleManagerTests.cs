/*
 * Tests AssetBundleMgr's main-asset loaders over a written package. It covers sync and async loads
 * with their shared dependency, a CDN file that fails after its retries, ReleaseUnused, and the
 * background prefetch that caches the rest of the catalog. Start writes the package and adds the
 * component, so a test that corrupts a CDN file does so before calling it.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class BundleManagerTests : HostTest
{
	private readonly AssetBundleFileInfo common, ui, icons, extra;

	public BundleManagerTests()
	{
		StartCdn();
		AppSetting.LoadClientSettingList();
		common = package.AddBundle("common.assetbundle", Assets("shared.txt", "shared"), shipped: true);
		ui = package.AddBundle("ui/main.assetbundle", Assets("title.txt", "Title"), false, deps: common);
		icons = package.AddBundle("icons.assetbundle", Assets("icon.txt", "Icon"), false, deps: common);
		extra = package.AddBundle("extra.assetbundle", Assets("extra.txt", "Extra"), false);
	}

	private AssetBundleMgr Start()
	{
		package.Write();
		return new GameObject("Assets").AddComponent<AssetBundleMgr>();
	}

	[Fact]
	public void SyncAndAsyncLoadsReachSuccessWithTheirDependencies()
	{
		AssetBundleMgr mgr = Start();

		// The name is matched without case, and the sync loader has already succeeded when it
		// returns.
		AssetBundleMainAssetLoader main = mgr.LoadAssetBundleSync("UI/Main.assetbundle");
		Assert.Equal(EAssetBundleLoadStatus.Success, main.status);
		Assert.Equal("Title", main.assetBundle.LoadAsset<TextAsset>("title").text);
		Assert.Equal(2, main.loadedDepAB.Count);
		Assert.True(SingletonObject<AssetBundleCacheMgr>.Get().GetLoadedAssetBundle(common.md5).ab);
		Assert.Equal(1f, main.percent);
		// An async request for an already loaded name returns the very same loader.
		Assert.Same(main, mgr.LoadAssetBundleAsync("ui/main.assetbundle"));

		// An async load starts in Loading and reaches Success only once frames have run.
		AssetBundleMainAssetLoader icon = mgr.LoadAssetBundleAsync("icons.assetbundle");
		Assert.Equal(EAssetBundleLoadStatus.Loading, icon.status);
		Assert.True(Host.RunUntil(() => !icon.keepWaiting, 10));
		Assert.Equal(EAssetBundleLoadStatus.Success, icon.status);
		Assert.Equal("Icon", icon.assetBundle.LoadAsset<TextAsset>("icon").text);
		Assert.Equal(1f, icon.percent);
		Assert.True(File.Exists(AssetBundleFileInfo.GetDiskFileUrl(icons.md5)));
		Assert.Null(mgr.LoadAssetBundleSync("missing.assetbundle"));
	}

	[Fact]
	public void ACdnFailureEndsInFailedAfterTheRetries()
	{
		// Three junk bytes never match the MD5, so every retry fails. The test allows 40 seconds
		// for all of them.
		SamplePackage.Put(package.CdnAssetPath(extra), new byte[] { 1, 2, 3 });
		AssetBundleMgr mgr = Start();

		AssetBundleMainAssetLoader loader = mgr.LoadAssetBundleAsync("extra.assetbundle");
		Assert.True(Host.RunUntil(() => !loader.keepWaiting, 40));
		Assert.Equal(EAssetBundleLoadStatus.Failed, loader.status);
		// A later sync request returns a loader still marked Failed rather than null.
		Assert.Equal(EAssetBundleLoadStatus.Failed, mgr.LoadAssetBundleSync("extra.assetbundle").status);
	}

	[Fact]
	public void ReleaseUnusedUnloadsOnlyWhatNoLoaderHolds()
	{
		AssetBundleMgr mgr = Start();
		AssetBundle first = mgr.LoadAssetBundleSync("ui/main.assetbundle").assetBundle;
		// Clear drops the loaders, so ui is no longer held; icons, loaded afterwards, holds the
		// shared common bundle.
		mgr.Clear();
		AssetBundle second = mgr.LoadAssetBundleSync("icons.assetbundle").assetBundle;

		mgr.ReleaseUnused();
		// UnityEngine.Object converts to false once the bundle has been unloaded.
		Assert.False(first);
		Assert.True(second);
		Assert.NotNull(SingletonObject<AssetBundleCacheMgr>.Get().GetLoadedAssetBundle(common.md5));
		Assert.Null(SingletonObject<AssetBundleCacheMgr>.Get().GetLoadedAssetBundle(ui.md5));
	}

	[Fact]
	public void BackgroundPrefetchCachesTheRestOfTheCatalog()
	{
		Start();
		// Nothing is requested, so the prefetch alone must copy extra's exact CDN bytes to its MD5
		// cache path.
		Assert.True(Host.RunUntil(() => File.Exists(AssetBundleFileInfo.GetDiskFileUrl(extra.md5)), 10));
		Assert.Equal(File.ReadAllBytes(package.CdnAssetPath(extra)), File.ReadAllBytes(AssetBundleFileInfo.GetDiskFileUrl(extra.md5)));
	}
}
