using ALVELIA;
using UnityEngine;

/// <summary>
/// Owns the asset stream (Resources in the editor, bundles elsewhere) and runs the coroutines of
/// the streams and the asset list downloader.
/// </summary>
public class StreamMgr : SingletonObject<StreamMgr>
{
	private BaseStream mStream;

	public BaseStream stream => mStream;

	public override void Init()
	{
		if (Application.isEditor)
		{
			mStream = new ResourcesStream();
		}
		else
		{
			mStream = new AssetBundleStream();
		}
		mStream.Init(gameObject);
		mStream.LoadBundleAssets();
	}

	public AssetBundleFileInfo GetAssetBundleFileInfo(string key)
	{
		return mStream.GetAssetBundleFileInfo(key);
	}
}
