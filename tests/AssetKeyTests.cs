/*
 * Serves a package whose key map ties asset keys to bundles, then checks that keys resolve through
 * AssetBundleStream to assets, Lua text and scenes. In the editor, the same keys resolve through
 * ResourcesStream to Resources files. The constructor starts the CDN and writes the package before
 * adding AssetBundleMgr and StreamMgr and loading client settings, so the managers find a complete
 * package when they start.
 */
using System.Threading.Tasks;
using ALVELIA;
using UnityEngine;
using Xunit;

public class AssetKeyTests : HostTest
{
	public AssetKeyTests()
	{
		StartCdn();
		package.AddKeyMap("Title_txt|title|txt|Bundles/ui/main", "Battle_unity|Battle|unity|Bundles/@scenes/battle", "Gone_txt|gone|txt|Bundles/gone");
		// common ships with the package, and both the ui and scene bundles take it as a
		// dependency.
		var common = package.AddBundle("common.assetbundle", Assets("shared.txt", "shared"), true);
		package.AddBundle("ui/main.assetbundle", Assets("title.txt", "Title"), false, deps: common);
		package.AddBundle("scenes/battle.assetbundle", Assets("Assets/Scenes/Battle.unity", "scene"), false, deps: common);
		package.AddBundle("lua.assetbundle", Assets("main_lua.txt", "print(1)"), true);
		package.Write();
		var go = new GameObject("Root");
		go.AddComponent<AssetBundleMgr>();
		go.AddComponent<StreamMgr>();
		AppSetting.LoadClientSettingList();
	}

	/// <summary>
	/// Reads whichever stream the StreamMgr singleton chose, which depends on Application.isEditor.
	/// </summary>
	private static BaseStream Stream => SingletonObject<StreamMgr>.Get().stream;

	[Fact]
	public void AssetsByKeyComeFromTheirBundles()
	{
		Assert.IsType<AssetBundleStream>(Stream);
		Assert.Equal("Title", Stream.GetAsset<TextAsset>("Title_txt").text);
		Stream.UnloadAll();
		Assert.Equal("Title", Await(Stream.GetAssetAsync<TextAsset>("Title_txt")).text);
		Assert.Equal("print(1)", Stream.GetLuaAsset("main_lua").text);
		Assert.True(Await(Stream.IsAssetExistsAsync("Title_txt")));
		Assert.False(Await(Stream.IsAssetExistsAsync("Other_txt")));
		// An empty key and a key whose bundle is missing both answer false.
		Assert.False(Await(Stream.IsAssetExistsAsync("")));
		Assert.False(Await(Stream.IsAssetExistsAsync("Gone_txt")));
		Assert.Null(Stream.GetAsset<TextAsset>("Other_txt"));
		// The special stream name is the MD5 of the lower-cased key, so "Title_TXT" hashes as
		// "title_txt".
		Assert.Equal(Util.MD5Service("title_txt"), Stream.GetSpecialStreamName("Title_TXT"));
		Assert.Equal("ui/main.assetbundle", SingletonObject<StreamMgr>.Get().GetAssetBundleFileInfo("Title_txt").fileName);
	}

	[Fact]
	public void SceneLoadsFromItsBundle()
	{
		var loader = (AsyncBundleSceneLoader)Stream.LoadSceneAsync("Battle_unity");
		// The bundle's own downloaded bytes count before it is loaded.
		AssetBundleFileInfo bundle = loader.mMainAssetLoader;
		// Waits on the real clock, not by pumping frames, for up to 10 seconds until the request
		// is absent or done.
		Assert.True(System.Threading.SpinWait.SpinUntil(() => bundle.webRequest == null || bundle.webRequest.isDone, 10000));
		Assert.Equal(1f, bundle.percent);
		var seen = new System.Collections.Generic.List<float> { loader.PercentComplete };
		Assert.True(Host.RunUntil(() => { seen.Add(loader.PercentComplete); return !loader.keepWaiting; }, 10));
		// Progress is expected to stop at 0.7 when the scene load ends, and no sample taken along
		// the way may leave 0–0.7.
		Assert.Equal(0.7f, loader.PercentComplete, 3);
		Assert.All(seen, p => Assert.InRange(p, 0f, 0.7f));
		Assert.Contains("LoadSceneAsync: Battle", logs);
		Stream.ReleaseUnused();
		Assert.NotNull(bundle.assetBundle);

		// A scene whose bundle can be had from nowhere ends its wait too.
		Stream.UnloadAll();
		// With both the disk cache and the CDN copy deleted, the bundle has no source. The loader
		// must still stop waiting and log the scene-load error matched below.
		System.IO.File.Delete(AssetBundleFileInfo.GetDiskFileUrl(bundle.md5));
		System.IO.File.Delete(package.CdnAssetPath(bundle));
		var lost = Stream.LoadSceneAsync("Battle_unity");
		Assert.True(Host.RunUntil(() => !lost.keepWaiting, 10));
		Assert.Contains(errors, e => e.StartsWith("加载场景失败"));

		// A key absent from the key map must stop waiting after one frame.
		var unknown = Stream.LoadSceneAsync("Nowhere_unity");
		Host.Frame();
		Assert.False(unknown.keepWaiting);
	}

	[Fact]
	public void AsyncLoadersFinishThroughResLoader()
	{
		var text = new AsyncTextLoader("Title_txt");
		// "Other_txt" is not in the key map, so this loader ends with a null object; the empty
		// texture key is done before any frame runs.
		var material = new AsyncMaterialLoader("Other_txt");
		var texture = new AsyncTextureLoader("");
		Assert.False(texture.keepWaiting);
		var wait = new AsyncWaitTaskFinished(Task.Delay(10));
		Host.Frame(); // on the main thread's context, where a faulted async void is logged
		var failed = new AsyncWaitTaskFinished(Task.FromException(new System.Exception("task failed")));
		// Every loader must stop waiting, including the one over a faulted task.
		Assert.True(Host.RunUntil(() => !text.keepWaiting && !material.keepWaiting && !wait.keepWaiting && !failed.keepWaiting, 10));
		Assert.Equal("Title", text.obj.text);
		Assert.Null(material.obj);
	}

	[Fact]
	public void InTheEditorTheSameKeysComeFromResources()
	{
		Application.isEditor = true;
		// In the editor the key map is read from Resources. The folder part "Bundles/ui" leads to
		// the Resources subfolder ui, and the malformed line maps nothing.
		WriteResource("bundle_assets.txt", "Title_txt|title|txt|Bundles/ui\nbad line");
		System.IO.Directory.CreateDirectory(temp + "/Assets/Resources/ui");
		WriteResource("ui/title.txt", "From resources");
		Assert.IsType<ResourcesStream>(Stream);
		Assert.Equal("From resources", Stream.GetAsset<TextAsset>("Title_txt").text);
		Assert.Null(Stream.GetAsset<TextAsset>("bad line"));
	}
}
