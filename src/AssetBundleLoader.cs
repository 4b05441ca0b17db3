/*
 * Yieldable handle for one bundle load: coroutines wait while status is Loading, and GetTask lets
 * async code await the bundle.
 */
using UnityEngine;

public class AssetBundleLoader : CustomYieldInstruction
{
	public AssetBundleFileInfo fileInfo;

	public AssetBundle assetBundle;

	public EAssetBundleLoadStatus status;

	public override bool keepWaiting => status == EAssetBundleLoadStatus.Loading;

	public async System.Threading.Tasks.Task<AssetBundle> GetTask()
	{
		float runTime = 0f;
		// Polls about every millisecond and stops once status leaves Loading or the summed
		// Time.deltaTime reaches 30 s, returning whatever bundle is set.
		while (status == EAssetBundleLoadStatus.Loading && runTime < 30f)
		{
			runTime += Time.deltaTime;
			await System.Threading.Tasks.Task.Delay(1);
		}
		return assetBundle;
	}
}
