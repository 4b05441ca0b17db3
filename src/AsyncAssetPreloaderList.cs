/*
 * Yield instruction that waits while any listed cache entry is still Loading, or until an optional
 * time limit set through SetMaxWaitingTime passes; percent is loaded bytes over mTotalSize.
 */
using System.Collections.Generic;
using UnityEngine;

public class AsyncAssetPreloaderList : CustomYieldInstruction
{
	private List<AssetBundleCacheInfo> mABCacheInfoList = new List<AssetBundleCacheInfo>();

	private float mTotalSize;

	private float mMaxWaitingTime;

	private float mBeginTime;

	public void SetMaxWaitingTime(float maxWaitingTime)
	{
		mMaxWaitingTime = maxWaitingTime;
		mBeginTime = UnityEngine.Time.realtimeSinceStartup;
	}

	public override bool keepWaiting
	{
		get
		{
			// A limit of zero or less disables the timeout.
			if (mMaxWaitingTime > 0f && UnityEngine.Time.realtimeSinceStartup - mBeginTime > mMaxWaitingTime)
			{
				return false;
			}
			foreach (AssetBundleCacheInfo info in mABCacheInfoList)
			{
				if (info.status == EAssetBundleLoadStatus.Loading)
				{
					return true;
				}
			}
			return false;
		}
	}

	public float percent
	{
		get
		{
			if (mABCacheInfoList.Count > 0)
			{
				int loadedSize = 0;
				foreach (AssetBundleCacheInfo info in mABCacheInfoList)
				{
					loadedSize += info.GetLoadedSize();
				}
				return (float)loadedSize / mTotalSize;
			}
			return 0f;
		}
	}
}
