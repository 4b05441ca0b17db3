/*
 * Receives completion callbacks for a main bundle and each of its dependencies, counting distinct
 * file names. It succeeds once that count reaches the dependency count plus one, and any failure
 * marks it Failed.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleMainAssetLoader : AssetBundleLoader, IAssetBundleLoader
{
	public HashSet<string> loadedDepAB = new HashSet<string>();

	public List<AssetBundleCacheInfo> abCacheInfoList = new List<AssetBundleCacheInfo>();

	public bool isScene;

	private AssetBundleCacheInfo mABCacheInfo;

	public void OnSuccess(AssetBundleFileInfo ab)
	{
		loadedDepAB.Add(ab.fileName);
		int count = loadedDepAB.Count;
		// Example: with two dependencies the third distinct name completes the load; repeated
		// names do not count because the set ignores duplicates.
		if (count == fileInfo.depAssetIndexList.Count + 1)
		{
			status = EAssetBundleLoadStatus.Success;
			// When no bundle was assigned, the main bundle is looked up in the cache manager by
			// md5.
			if (assetBundle == null)
			{
				mABCacheInfo = SingletonObject<AssetBundleCacheMgr>.Get().GetLoadedAssetBundle(fileInfo.md5);
				assetBundle = mABCacheInfo?.ab;
			}
		}
		else if (count > fileInfo.depAssetIndexList.Count + 1)
		{
			Debug.LogErrorFormat("AssetBundleMainAssetLoader OnSuccess wrong:fileName={3}, target={0}, current={1}, loadedDepAB={2}", fileInfo.depAssetIndexList.Count + 1, count, loadedDepAB.Count, fileInfo.fileName);
		}
	}

	public void OnFailed(AssetBundleFileInfo ab)
	{
		status = EAssetBundleLoadStatus.Failed;
	}

	/// <summary>
	/// Loaded bundles against the main bundle plus its dependencies.
	/// </summary>
	public float percent => (float)loadedDepAB.Count / (fileInfo.depAssetIndexList.Count + 1);
}
