/*
 * Batch downloader for the assets in a recorded asset list, used as a yield instruction.
 * LoadAssetList collects each listed key's bundle and its dependencies that still need downloading
 * into a set. DownloadStart sums their sizes, records the bytes already present, and starts three
 * StreamMgr coroutines. One staggers download starts, one samples speed each second, and one
 * checks every two seconds for stalls, retrying or waiting out a lost network. Polling keepWaiting
 * drives each file's DownloadUpdate; sizes and progress count only bytes gained after
 * DownloadStart.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetListDownloader : CustomYieldInstruction
{
	private uint mTotalSize;

	private float mMaxWaitingTime;

	private float mBeginTime;

	private uint mInitSize;

	private bool mStarted;

	private uint mDownloadSpeed;

	private bool mIsNetworkLost;

	private float mLoadSpeedZeroTime;

	private HashSet<AssetBundleFileInfo> mABCacheInfoList = new HashSet<AssetBundleFileInfo>();

	private bool mKeepWaiting = true;

	public bool isNetworkLost => mIsNetworkLost;

	public uint totalSize => mTotalSize - mInitSize;

	public uint downloadSpeed => mDownloadSpeed;

	public static string GetTotalSizeInString(uint totalSize)
	{
		// Example: 3,145,728 bytes prints "3M". Values of 1 MB or less are multiplied by 1024, so
		// 524,288 bytes prints "512K" and exactly 1 MB prints "1024K".
		float sizeInMB = Util.FloatPrecision(totalSize / 1048576f, 2);
		if (sizeInMB > 1f)
		{
			return sizeInMB + "M";
		}
		return sizeInMB * 1024f + "K";
	}

	public int GetEstimateTime()
	{
		// Speed is bytes gained over the last one-second sample, so 5,000,000 remaining bytes at
		// 500,000 per second estimates 10 seconds; a zero speed gives 0.
		uint remainingSize = mTotalSize - GetCurSize();
		if (downloadSpeed > 0 && remainingSize > 0)
		{
			return (int)(remainingSize / downloadSpeed);
		}
		return 0;
	}

	public void SetMaxWaitingTime(float maxWaitingTime)
	{
		mMaxWaitingTime = maxWaitingTime;
		mBeginTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Preloads the keys that the recorded list of this key loaded within the preload time.
	/// </summary>
	public void LoadAssetList(string name)
	{
		// A missing list asset leaves the download set empty.
		TextAsset textAsset = SingletonObject<StreamMgr>.Get().stream.GetAsset<TextAsset>(name);
		if (textAsset == null)
		{
			return;
		}
		// One shared parser object is reused for every line, and its key and time are read right
		// after each Parse.
		ALVELIA.AssetRecordList.Info info = ALVELIA.AssetRecordList.commonParser;
		foreach (string line in textAsset.text.Split('\n'))
		{
			info.Parse(line.Trim());
			// Lines with an empty key, or recorded later than the preload time, are skipped.
			if (info.key != "" && info.time <= ALVELIA.AssetRecordList.GetPreloadTime())
			{
				PreloadAsset(info.key);
			}
		}
	}

	/// <summary>
	/// Must be called before the instruction is polled; keepWaiting logs an error and returns false
	/// until it is.
	/// </summary>
	public void DownloadStart()
	{
		mStarted = true;
		SetMaxWaitingTime(300f);
		foreach (AssetBundleFileInfo info in mABCacheInfoList)
		{
			// Sizes are summed and download status reset before mInitSize is measured, so bytes
			// already present are excluded from progress.
			mTotalSize += (uint)info.size;
			info.InitDownloadStatus();
		}
		mInitSize = GetCurSize();
		mKeepWaiting = !IsAllFinished();
		SingletonObject<StreamMgr>.Get().StartCoroutine(CoDownloadStart());
		SingletonObject<StreamMgr>.Get().StartCoroutine(CoUpdateDownloadSpeed());
		SingletonObject<StreamMgr>.Get().StartCoroutine(CoCheckNetConnectState());
	}

	private System.Collections.IEnumerator CoDownloadStart()
	{
		foreach (AssetBundleFileInfo info in mABCacheInfoList)
		{
			// Files that already loaded are skipped. The others start 0.1 s apart, or are
			// cancelled instead while the network is flagged lost.
			if (info.downloadStatus != AssetBundleFileInfo.EDownloadStatus.LoadSuccess)
			{
				if (mIsNetworkLost)
				{
					info.CancelLoading();
				}
				else
				{
					info.DownloadStart();
					yield return new WaitForSeconds(0.1f);
				}
			}
		}
	}

	private System.Collections.IEnumerator CoUpdateDownloadSpeed()
	{
		uint lastSize = GetCurSize();
		while (!IsAllFinished())
		{
			yield return new WaitForSeconds(1f);
			uint curSize = GetCurSize();
			// Sampled once a second, so the difference is bytes per second.
			mDownloadSpeed = curSize - lastSize;
			lastSize = curSize;
			if (mDownloadSpeed == 0)
			{
				mLoadSpeedZeroTime += 1f;
			}
		}
	}

	private System.Collections.IEnumerator CoCheckNetConnectState()
	{
		uint prevSize = GetCurSize();
		bool isZeroProgress = false;
		while (!IsAllFinished())
		{
			yield return new WaitForSeconds(2f);
			uint curSize = GetCurSize();
			// The checks below run only when no bytes arrived during the last 2 s interval.
			if (curSize == prevSize)
			{
				isZeroProgress = true;
			}
			else
			{
				isZeroProgress = false;
			}
			prevSize = curSize;
			if (!isZeroProgress)
			{
				continue;
			}
			// A stall with every byte present means the downloads are done, so waiting ends.
			if (curSize == mTotalSize)
			{
				mKeepWaiting = false;
				break;
			}
			if (!AssetBundleCatalogMgr.IsNetConnected())
			{
				// On a lost connection every file is cancelled, then the connection is polled each
				// second; on reconnect each file gets five retries and restarts.
				mIsNetworkLost = true;
				foreach (AssetBundleFileInfo info in mABCacheInfoList)
				{
					info.CancelLoading();
				}
				int accumWaitingTime = 0;
				bool msgWindowIsVisible = false;
				while (mIsNetworkLost)
				{
					if (AssetBundleCatalogMgr.IsNetConnected())
					{
						mIsNetworkLost = false;
						foreach (AssetBundleFileInfo info in mABCacheInfoList)
						{
							info.retryCount = 5;
							info.DownloadStart();
						}
						if (msgWindowIsVisible)
						{
							msgWindowIsVisible = false;
						}
						break;
					}
					Debug.LogError("CoCheckNetConnectState net disconnected");
					accumWaitingTime++;
					yield return new WaitForSeconds(1f);
					if (accumWaitingTime == 30)
					{
						// The flag is raised after 30 one-second polls without a connection.
						msgWindowIsVisible = true;
					}
				}
				continue;
			}
			// On a stall with the network up, files still Loading are cancelled and retried, and
			// failed files with retries left are retried; if none qualified, waiting ends.
			bool retry = false;
			foreach (AssetBundleFileInfo info in mABCacheInfoList)
			{
				if (info.downloadStatus == AssetBundleFileInfo.EDownloadStatus.Loading)
				{
					info.CancelLoading();
					info.Retry();
					retry = true;
				}
				if (info.downloadStatus == AssetBundleFileInfo.EDownloadStatus.LoadFailed && info.retryCount > 0)
				{
					info.Retry();
					retry = true;
				}
			}
			if (!retry)
			{
				mKeepWaiting = false;
				break;
			}
		}
	}

	public bool IsAllFinished()
	{
		// True only when the bytes present at DownloadStart equal the total, as when nothing was
		// left to download.
		return mInitSize == mTotalSize;
	}

	private void PreloadAsset(string key)
	{
		// The "RPGAudioController_prefab" key is never preloaded.
		if (key != "RPGAudioController_prefab")
		{
			AssetBundleFileInfo assetBundleFileInfo = SingletonObject<StreamMgr>.Get().GetAssetBundleFileInfo(key);
			if (assetBundleFileInfo != null)
			{
				if (assetBundleFileInfo.IsAssetNeedDownload())
				{
					// The set ignores repeats, so a dependency shared by several keys is counted
					// and downloaded once.
					mABCacheInfoList.Add(assetBundleFileInfo);
				}
				foreach (AssetBundleFileInfo dep in assetBundleFileInfo.depList)
				{
					if (dep.IsAssetNeedDownload())
					{
						mABCacheInfoList.Add(dep);
					}
				}
			}
		}
	}

	private uint GetCurSize()
	{
		uint size = 0u;
		foreach (AssetBundleFileInfo info in mABCacheInfoList)
		{
			size += (uint)info.GetLoadedSize();
		}
		return size;
	}

	public override bool keepWaiting
	{
		get
		{
			if (!mStarted)
			{
				Debug.LogError("AssetListDownloader should call [DownloadStart] first");
				return false;
			}
			// Each poll advances every tracked file's download before reporting the stop decision
			// made by the stall check.
			foreach (AssetBundleFileInfo info in mABCacheInfoList)
			{
				info.DownloadUpdate();
			}
			return mKeepWaiting;
		}
	}

	public float percent
	{
		get
		{
			if (mABCacheInfoList.Count > 0)
			{
				// Example: total 10 MB, 2 MB present at start and 6 MB now gives (6 − 2) / (10 −
				// 2) = 0.5. An empty set gives 0, and a set already complete at start gives 1.
				if (mInitSize < mTotalSize)
				{
					uint curSize = GetCurSize();
					return (float)(curSize - mInitSize) / (mTotalSize - mInitSize);
				}
				return 1f;
			}
			return 0f;
		}
	}
}
