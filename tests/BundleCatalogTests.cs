/*
 * Exercises AssetBundleCatalogMgr, read through SingletonObject after an AssetBundleMgr component
 * is added. The tests cover lookup by name, sync and async loads from the shipped package, the CDN
 * or the disk cache, and Offset and Xor bundles. They also cover retries after a bad MD5,
 * ReleaseUnused, and handing uncached entries to the background prefetch. The constructor only
 * declares bundles; LoadCatalog writes the package and adds the component, so a test can still
 * add, corrupt or delete files before the catalog is read.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Crypt = AssetBundleFileInfo.EscryptType;

public class BundleCatalogTests : HostTest
{
	private readonly AssetBundleFileInfo common, ui, icons;

	public BundleCatalogTests()
	{
		StartCdn();
		AppSetting.LoadClientSettingList();
		// common ships with the package, and both other bundles list it as a dependency.
		common = package.AddBundle("common.assetbundle", Assets("shared.txt", "shared"), shipped: true);
		ui = package.AddBundle("ui/main.assetbundle", Assets("title.txt", "Title"), false, deps: common);
		icons = package.AddBundle("icons.assetbundle", Assets("icon.txt", "Icon"), false, deps: common);
	}

	private AssetBundleCatalogMgr LoadCatalog()
	{
		package.Write();
		new GameObject("Assets").AddComponent<AssetBundleMgr>();
		return SingletonObject<AssetBundleCatalogMgr>.Get();
	}

	[Fact]
	public void BundlesLoadFromPackageCdnAndCache()
	{
		AssetBundleCatalogMgr catalog = LoadCatalog();
		// Lookups ignore case, so both spellings return the same entry object.
		Assert.Same(catalog.FindInfo("ui/main.assetbundle"), catalog.FindInfo("UI/Main.assetbundle"));

		AssetBundleFileInfo main = catalog.LoadAssetBundleSync("ui/main.assetbundle");
		Assert.Equal("Title", main.assetBundle.LoadAsset<TextAsset>("title").text);
		// depList[0] is common, which is loaded along with main, so its asset reads too.
		Assert.Equal("shared", main.depList[0].assetBundle.LoadAsset<TextAsset>("shared.txt").text);
		Assert.True(File.Exists(AssetBundleFileInfo.GetDiskFileUrl(ui.md5)));

		// The background prefetch stores the same file while the load's own download runs.
		Task<AssetBundleFileInfo> loading = catalog.LoadAssetBundleAsync("icons.assetbundle");
		// WriteSync stores the whole file, offset 0 through size bytes, at the MD5 cache path
		// while the async load is still running. The overlap must not spoil the loaded bundle.
		AssetBundleFileInfo.WriteSync(icons.md5, 0, icons.size, File.ReadAllBytes(package.CdnAssetPath(icons)));
		AssetBundleFileInfo icon = Await(loading);
		Assert.Equal("Icon", icon.assetBundle.LoadAsset<TextAsset>("icon").text);

		// Once cached, the CDN is not needed any more.
		cdn.Stop();
		// Clear unloads the bundles, so the loads below can only come from the disk cache.
		catalog.Clear();
		Assert.Null(main.assetBundle);
		Assert.NotNull(catalog.LoadAssetBundleSync("ui/main.assetbundle"));
		Assert.NotNull(Await(catalog.LoadAssetBundleAsync("icons.assetbundle")));
	}

	[Fact]
	public void OffsetAndXorBundlesLoad()
	{
		package.AddBundle("offset.assetbundle", Assets("a.txt", "offset"), true, Crypt.Offset, 7);
		package.AddBundle("xor.assetbundle", Assets("b.txt", "xor"), true, Crypt.Xor, 0x5a);
		package.AddBundle("xorcdn.assetbundle", Assets("c.txt", "xor cdn"), false, Crypt.Xor, 0x33);
		AssetBundleCatalogMgr catalog = LoadCatalog();

		Assert.Equal("offset", catalog.LoadAssetBundleSync("offset.assetbundle").assetBundle.LoadAsset<TextAsset>("a").text);
		Assert.Equal("xor", catalog.LoadAssetBundleSync("xor.assetbundle").assetBundle.LoadAsset<TextAsset>("b").text);
		Assert.Equal("xor cdn", Await(catalog.LoadAssetBundleAsync("xorcdn.assetbundle")).assetBundle.LoadAsset<TextAsset>("c").text);
	}

	[Fact]
	public void WrongMd5IsRetriedAndUnknownNamesGiveNull()
	{
		// icons keeps its three junk bytes for good. ui's junk is swapped back for its real bytes
		// once a mismatch has been logged.
		SamplePackage.Put(package.CdnAssetPath(icons), new byte[] { 1, 2, 3 });
		byte[] right = File.ReadAllBytes(package.CdnAssetPath(ui));
		SamplePackage.Put(package.CdnAssetPath(ui), new byte[] { 4, 5, 6 });
		AssetBundleCatalogMgr catalog = LoadCatalog();

		// Each retry downloads again: the right file, once the CDN has it.
		Task<AssetBundleFileInfo> main = catalog.LoadAssetBundleAsync("ui/main.assetbundle");
		// Waiting for the first MD5 error makes the swap below land between retries.
		Assert.True(Host.RunUntil(() => errors.Exists(e => e.Contains("MD5 not equal")), 10));
		SamplePackage.Put(package.CdnAssetPath(ui), right);
		Assert.Equal("Title", Await(main).assetBundle.LoadAsset<TextAsset>("title").text);
		// The failed checks must not have logged a missing-file error.
		Assert.DoesNotContain(errors, e => e.Contains("file not exist"));

		// Once the retries run out, the load gives null and the entry's retryCount is back at 0.
		Assert.Null(Await(catalog.LoadAssetBundleAsync("icons.assetbundle")));
		Assert.Equal(0, catalog.FindInfo("icons.assetbundle").retryCount);
		// A name absent from the catalog gives null from both loaders.
		Assert.Null(catalog.LoadAssetBundleSync("missing.assetbundle"));
		Assert.Null(Await(catalog.LoadAssetBundleAsync("missing.assetbundle")));
	}

	[Fact]
	public void ARetryLoadsAFileCachedMeanwhileAndALockedFileFails()
	{
		byte[] iconBytes = File.ReadAllBytes(package.CdnAssetPath(icons)), uiBytes = File.ReadAllBytes(package.CdnAssetPath(ui));
		// With both files gone from the CDN, only the cache writes below can supply them.
		File.Delete(package.CdnAssetPath(icons));
		File.Delete(package.CdnAssetPath(ui));
		AssetBundleCatalogMgr catalog = LoadCatalog();

		// The CDN has no file; the prefetch stores it meanwhile, and the retry loads it, in both versions.
		Task<AssetBundleFileInfo> loading = catalog.LoadAssetBundleAsync("icons.assetbundle");
		// An ALVELIA entry carrying only the name and MD5 loads ui by itself.
		Task<AssetBundle> twin = new ALVELIA.AssetBundleFileInfo { fileName = ui.fileName, md5 = ui.md5 }.LoadAsync();
		AssetBundleFileInfo.WriteSync(icons.md5, 0, icons.size, iconBytes);
		AssetBundleFileInfo.WriteSync(ui.md5, 0, ui.size, uiBytes);
		Assert.Equal("Icon", Await(loading).assetBundle.LoadAsset<TextAsset>("icon").text);
		Assert.Equal("Title", Await(twin).LoadAsset<TextAsset>("title").text);

		// A cached file that cannot be opened fails the load instead of keeping it waiting.
		using (new FileStream(AssetBundleFileInfo.GetDiskFileUrl(ui.md5), FileMode.Open, FileAccess.Read, FileShare.None))
		{
			Assert.Null(Await(catalog.LoadAssetBundleAsync("ui/main.assetbundle")));
		}
	}

	[Fact]
	public void ReleaseUnusedKeepsWhatWasAskedForSince()
	{
		AssetBundleCatalogMgr catalog = LoadCatalog();
		AssetBundleFileInfo main = catalog.LoadAssetBundleSync("ui/main.assetbundle");
		AssetBundleFileInfo icon = catalog.LoadAssetBundleSync("icons.assetbundle");
		// ReleaseUnused keeps the bundles asked for since the previous call, so both survive this
		// first call.
		catalog.ReleaseUnused();
		Assert.NotNull(main.assetBundle);

		catalog.LoadAssetBundleSync("icons.assetbundle");
		// Only icons was asked for since the last release, so main unloads while icons and the
		// shared common dependency stay.
		catalog.ReleaseUnused();
		Assert.Null(main.assetBundle);
		Assert.NotNull(icon.assetBundle);
		Assert.NotNull(main.depList[0].assetBundle);
	}

	[Fact]
	public void PopHandsOutEachUncachedEntryOnce()
	{
		AssetBundleCatalogMgr catalog = LoadCatalog();
		var popped = new List<string>();
		// Pops until null. Each uncached, non-shipped entry comes out once, in the order it was
		// added, and common never does.
		for (AssetBundleFileInfo info; (info = catalog.PopUnloadedFileInfo()) != null;) popped.Add(info.fileName);
		Assert.Equal(new[] { "ui/main.assetbundle", "icons.assetbundle" }, popped);

		AppSetting.assetBackgroundLoad = false;
		// With background loading off, a freshly read catalog offers nothing.
		Assert.Null(LoadCatalogAgain().PopUnloadedFileInfo());
	}

	private AssetBundleCatalogMgr LoadCatalogAgain()
	{
		// Host.Reset clears the first load's objects so LoadCatalog builds a new catalog that sees
		// the changed setting.
		Host.Reset();
		return LoadCatalog();
	}

	[Fact]
	public void WithoutACatalogNothingIsFound()
	{
		// No package is written, so there is no catalog. Lookups give null and "catalog not found"
		// is logged.
		new GameObject("Assets").AddComponent<AssetBundleMgr>();
		Assert.Null(SingletonObject<AssetBundleCatalogMgr>.Get().FindInfo("ui/main.assetbundle"));
		Assert.Contains(errors, e => e.Contains("catalog not found"));
	}
}
