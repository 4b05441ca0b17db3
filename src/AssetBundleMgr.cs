using System.Collections.Generic;

public class AssetBundleMgr : SingletonObject<AssetBundleMgr>
{
	private AssetBundleMainAssetLoader mSceneLoader;

	private Dictionary<string, AssetBundleMainAssetLoader> mAssetBundleMainAssetLoaderList = new Dictionary<string, AssetBundleMainAssetLoader>();

	/// <summary>
	/// The cache, download and catalog managers are added before the catalog loads, since loading
	/// goes through them.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		gameObject.AddComponent<AssetBundleCacheMgr>();
		gameObject.AddComponent<AssetBundleDownloadThreadMgr>();
		gameObject.AddComponent<AssetBundleCatalogMgr>();
		SingletonObject<AssetBundleCatalogMgr>.Get().Load();
	}

	/// <summary>
	/// Mark and sweep: every loader's main bundle and dependencies are marked, and EndMark releases
	/// the rest and returns how many were freed.
	/// </summary>
	public void ReleaseUnused()
	{
		int num = SingletonObject<AssetBundleCacheMgr>.Get().BeginMark();
		foreach (KeyValuePair<string, AssetBundleMainAssetLoader> item in mAssetBundleMainAssetLoaderList)
		{
			AssetBundleMainAssetLoader value = item.Value;
			SingletonObject<AssetBundleCacheMgr>.Get().Mark(value.fileInfo.md5);
			foreach (AssetBundleFileInfo dep in value.fileInfo.depList)
			{
				SingletonObject<AssetBundleCacheMgr>.Get().Mark(dep.md5);
			}
		}
		int num2 = SingletonObject<AssetBundleCacheMgr>.Get().EndMark();
		UnityEngine.Debug.LogFormat("release ab prevTotal={0}, releaseCount={1}", num, num2);
	}

	/// <summary>
	/// The scene loader stays registered across Clear, so a loaded scene's bundles are still marked
	/// by ReleaseUnused.
	/// </summary>
	public void Clear()
	{
		mAssetBundleMainAssetLoaderList.Clear();
		if (mSceneLoader != null)
		{
			mAssetBundleMainAssetLoaderList.Add(mSceneLoader.fileInfo.fileName, mSceneLoader);
		}
	}

	/// <summary>
	/// Names are lower-cased because loader keys are stored in lower case.
	/// </summary>
	public AssetBundleMainAssetLoader LoadAssetBundleSync(string name)
	{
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
		AssetBundleMainAssetLoader assetBundleMainAssetLoader = LoadAssetBundle(name, isSync: false);
		if (assetBundleMainAssetLoader != null)
		{
			assetBundleMainAssetLoader.isScene = true;
			mSceneLoader = assetBundleMainAssetLoader;
		}
		return assetBundleMainAssetLoader;
	}

	private AssetBundleMainAssetLoader LoadAssetBundle(string name, bool isSync)
	{
		if (mAssetBundleMainAssetLoaderList.TryGetValue(name, out var value))
		{
			// A loader still in Loading, or failed, has its progress set cleared and the main bundle
			// and each dependency requested again, since OnSuccess counts back up from empty.
			if (value.status != EAssetBundleLoadStatus.Success)
			{
				value.status = EAssetBundleLoadStatus.Loading;
				value.loadedDepAB.Clear();
				SingletonObject<AssetBundleCacheMgr>.Get().LoadAssetBundle(value.fileInfo, value, isSync);
				foreach (AssetBundleFileInfo dep in value.fileInfo.depList)
				{
					SingletonObject<AssetBundleCacheMgr>.Get().LoadAssetBundle(dep, value, isSync);
				}
			}
			return value;
		}
		AssetBundleFileInfo assetBundleFileInfo = SingletonObject<AssetBundleCatalogMgr>.Get().FindInfo(name);
		if (assetBundleFileInfo != null)
		{
			value = new AssetBundleMainAssetLoader();
			value.fileInfo = assetBundleFileInfo;
			mAssetBundleMainAssetLoaderList.Add(name, value);
			SingletonObject<AssetBundleCacheMgr>.Get().LoadAssetBundle(assetBundleFileInfo, value, isSync);
			foreach (AssetBundleFileInfo dep in assetBundleFileInfo.depList)
			{
				SingletonObject<AssetBundleCacheMgr>.Get().LoadAssetBundle(dep, value, isSync);
			}
			return value;
		}
		UnityEngine.Debug.LogErrorFormat("AssetBundleMgr LoadAssetBundle:{0}, file info not found", name);
		return null;
	}
}
