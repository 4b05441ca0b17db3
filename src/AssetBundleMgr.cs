/*
 * Loads bundles by lower-cased name. At Awake it creates the cache, download and catalog managers
 * on its GameObject. It keeps one main-asset loader per name and asks the cache manager for the
 * main bundle and every dependency, with the loader as the callback. ReleaseUnused marks the
 * bundles of every kept loader so the cache manager can release the rest, and Clear forgets all
 * loaders except the scene loader.
 */
using System.Collections.Generic;

public class AssetBundleMgr : SingletonObject<AssetBundleMgr>
{
	private AssetBundleMainAssetLoader mSceneLoader;

	private Dictionary<string, AssetBundleMainAssetLoader> mAssetBundleMainAssetLoaderList = new Dictionary<string, AssetBundleMainAssetLoader>();

	protected override void Awake()
	{
		base.Awake();
		// The catalog component must be added before Get() is called on it for Load.
		gameObject.AddComponent<AssetBundleCacheMgr>();
		gameObject.AddComponent<AssetBundleDownloadThreadMgr>();
		gameObject.AddComponent<AssetBundleCatalogMgr>();
		SingletonObject<AssetBundleCatalogMgr>.Get().Load();
	}

	public void ReleaseUnused()
	{
		// BeginMark, Mark and EndMark must run in that order; EndMark returns how many bundles
		// were released out of the prevTotal counted at the start.
		int prevTotal = SingletonObject<AssetBundleCacheMgr>.Get().BeginMark();
		foreach (KeyValuePair<string, AssetBundleMainAssetLoader> pair in mAssetBundleMainAssetLoaderList)
		{
			AssetBundleMainAssetLoader loader = pair.Value;
			SingletonObject<AssetBundleCacheMgr>.Get().Mark(loader.fileInfo.md5);
			foreach (AssetBundleFileInfo dep in loader.fileInfo.depList)
			{
				SingletonObject<AssetBundleCacheMgr>.Get().Mark(dep.md5);
			}
		}
		int releaseCount = SingletonObject<AssetBundleCacheMgr>.Get().EndMark();
		UnityEngine.Debug.LogFormat("release ab prevTotal={0}, releaseCount={1}", prevTotal, releaseCount);
	}

	public void Clear()
	{
		mAssetBundleMainAssetLoaderList.Clear();
		// The current scene loader survives Clear, so a later ReleaseUnused still marks its
		// bundles.
		if (mSceneLoader != null)
		{
			mAssetBundleMainAssetLoaderList.Add(mSceneLoader.fileInfo.fileName, mSceneLoader);
		}
	}

	public AssetBundleMainAssetLoader LoadAssetBundleSync(string name)
	{
		// Names are lower-cased, so callers can pass any casing.
		name = name.ToLower();
		return LoadAssetBundle(name, isSync: true);
	}

	public AssetBundleMainAssetLoader LoadAssetBundleAsync(string name)
	{
		name = name.ToLower();
		return LoadAssetBundle(name, isSync: false);
	}

	public AssetBundleMainAssetLoader LoadSceneAssetBundleAsync(string name)
	{
		name = name.ToLower();
		AssetBundleMainAssetLoader loader = LoadAssetBundle(name, isSync: false);
		if (loader != null)
		{
			loader.isScene = true;
			// Each new scene load replaces the stored scene loader.
			mSceneLoader = loader;
		}
		return loader;
	}

	private AssetBundleMainAssetLoader LoadAssetBundle(string name, bool isSync)
	{
		// A loader that already succeeded is returned as is without new requests.
		if (mAssetBundleMainAssetLoaderList.TryGetValue(name, out var loader))
		{
			// A loader still in Loading, or failed, has its progress set cleared and the main bundle
			// and each dependency requested again, since OnSuccess counts back up from empty.
			if (loader.status != EAssetBundleLoadStatus.Success)
			{
				loader.status = EAssetBundleLoadStatus.Loading;
				loader.loadedDepAB.Clear();
				SingletonObject<AssetBundleCacheMgr>.Get().LoadAssetBundle(loader.fileInfo, loader, isSync);
				foreach (AssetBundleFileInfo dep in loader.fileInfo.depList)
				{
					SingletonObject<AssetBundleCacheMgr>.Get().LoadAssetBundle(dep, loader, isSync);
				}
			}
			return loader;
		}
		// An unknown name is looked up in the catalog; if it is not found, an error is logged and
		// null is returned.
		AssetBundleFileInfo fileInfo = SingletonObject<AssetBundleCatalogMgr>.Get().FindInfo(name);
		if (fileInfo != null)
		{
			loader = new AssetBundleMainAssetLoader();
			loader.fileInfo = fileInfo;
			// The loader is registered before the requests go out, so a second call for the same
			// name reuses it.
			mAssetBundleMainAssetLoaderList.Add(name, loader);
			SingletonObject<AssetBundleCacheMgr>.Get().LoadAssetBundle(fileInfo, loader, isSync);
			foreach (AssetBundleFileInfo dep in fileInfo.depList)
			{
				SingletonObject<AssetBundleCacheMgr>.Get().LoadAssetBundle(dep, loader, isSync);
			}
			return loader;
		}
		UnityEngine.Debug.LogErrorFormat("AssetBundleMgr LoadAssetBundle:{0}, file info not found", name);
		return null;
	}
}
