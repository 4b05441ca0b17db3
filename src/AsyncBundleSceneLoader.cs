/*
 * Scene-load handle whose constructor asks the stream to start loading; each poll advances the
 * main bundle's download and waits until the stream clears isLoading.
 */
using ALVELIA;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AsyncBundleSceneLoader : AsyncSceneLoader
{
	public AssetBundleFileInfo mMainAssetLoader;

	public AsyncOperation mAsyncOP;

	public bool isLoading = true;

	public AsyncBundleSceneLoader(AssetBundleStream stream, string key)
	{
		stream._LoadSceneAsync(this, key);
	}

	public override bool keepWaiting
	{
		get
		{
			if (mMainAssetLoader != null)
			{
				mMainAssetLoader.DownloadUpdate();
			}
			return isLoading;
		}
	}

	public override float PercentComplete
	{
		get
		{
			if (mMainAssetLoader == null)
			{
				return 0f;
			}
			// The bundle download fills 0 to 0.5 and the scene operation 0.5 to 0.7; operation
			// progress 0.9 gives 0.68. It reads 0 between bundle load and operation start.
			if (mMainAssetLoader.assetBundle == null)
			{
				return mMainAssetLoader.percent * 0.5f;
			}
			if (mAsyncOP != null)
			{
				return 0.5f + mAsyncOP.progress * 0.2f;
			}
			return 0f;
		}
	}
}
