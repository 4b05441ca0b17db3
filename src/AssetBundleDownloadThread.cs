using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One download worker of AssetBundleDownloadThreadMgr: it fills a small group of files, sends
/// them together and, when all are done, stores those whose MD5 matches and hands the failed ones
/// back to the manager for a retry.
/// </summary>
public class AssetBundleDownloadThread : MonoBehaviour
{
	private const int MAX_GROUP_FILE_COUNT = 5;

	public const int MAX_RETRY_COUNT = 10;

	private ThreadFileGroupInfo mCurGroup;

	private bool mBusy;

	/// <summary>
	/// False without taking the file when the worker is busy or its group is full; a full group
	/// is started here, so a false always leaves the worker busy.
	/// </summary>
	public bool StartDownloadAsync(string url, AssetBundleFileInfo fileInfo, IAssetBundleLoader cb)
	{
		if (mBusy)
		{
			return false;
		}
		if (mCurGroup == null)
		{
			mCurGroup = new ThreadFileGroupInfo();
		}
		if (mCurGroup.fileList.Count >= MAX_GROUP_FILE_COUNT)
		{
			StartDownloadCurGroup();
			return false;
		}
		mCurGroup.fileList.Add(new ThreadFileGroupInfo.ThreadFileInfo { url = url, fileInfo = fileInfo, cb = cb });
		return true;
	}

	public void StartDownloadCurGroup()
	{
		if (mBusy || mCurGroup == null)
		{
			return;
		}
		foreach (ThreadFileGroupInfo.ThreadFileInfo file in mCurGroup.fileList)
		{
			file.webRequest = UnityWebRequest.Get(file.url);
			file.webRequest.SendWebRequest();
		}
		mBusy = true;
	}

	public void RetryGroup(ThreadFileGroupInfo group)
	{
		mCurGroup = group;
		StartDownloadCurGroup();
	}

	public void UpdateWebRequest()
	{
		if (!mBusy)
		{
			return;
		}
		bool allDone = true;
		foreach (ThreadFileGroupInfo.ThreadFileInfo file in mCurGroup.fileList)
		{
			file.fileInfo.downloadedSize = (int)file.webRequest.downloadedBytes;
			allDone &= file.webRequest.isDone;
		}
		if (!allDone)
		{
			return;
		}
		ThreadFileGroupInfo group = mCurGroup;
		mCurGroup = null;
		mBusy = false;
		ThreadFileGroupInfo failedGroup = new ThreadFileGroupInfo { curRetryCount = group.curRetryCount + 1 };
		foreach (ThreadFileGroupInfo.ThreadFileInfo file in group.fileList)
		{
			if (Finish(file))
			{
				file.cb.OnSuccess(file.fileInfo);
			}
			else if (failedGroup.curRetryCount >= MAX_RETRY_COUNT)
			{
				file.cb.OnFailed(file.fileInfo);
			}
			else
			{
				failedGroup.fileList.Add(file);
			}
		}
		if (failedGroup.fileList.Count > 0)
		{
			SingletonObject<AssetBundleDownloadThreadMgr>.Get().Retry(failedGroup);
		}
	}

	/// <summary>
	/// Blocks until the file is downloaded, or the same file already in flight on this worker is,
	/// then stores it and calls back before returning.
	/// </summary>
	public void StartDownloadSync(string url, AssetBundleFileInfo fileInfo, IAssetBundleLoader cb)
	{
		ThreadFileGroupInfo.ThreadFileInfo file = FindFile(fileInfo);
		if (file != null)
		{
			mCurGroup.fileList.Remove(file);
		}
		else
		{
			file = new ThreadFileGroupInfo.ThreadFileInfo { url = url, fileInfo = fileInfo, cb = cb };
		}
		if (file.webRequest == null)
		{
			file.webRequest = UnityWebRequest.Get(url);
			file.webRequest.SendWebRequest();
		}
		while (!file.webRequest.isDone)
		{
			Thread.Sleep(1);
		}
		bool success = Finish(file);
		if (file.cb != cb)
		{
			Notify(file.cb, fileInfo, success);
		}
		Notify(cb, fileInfo, success);
	}

	public void Stop()
	{
		if (mCurGroup != null)
		{
			foreach (ThreadFileGroupInfo.ThreadFileInfo file in mCurGroup.fileList)
			{
				file.webRequest?.Abort();
			}
		}
		mCurGroup = null;
		mBusy = false;
	}

	public bool IsBusy()
	{
		return mBusy;
	}

	public bool IsDownloadingFile(AssetBundleFileInfo fileInfo)
	{
		return FindFile(fileInfo) != null;
	}

	private ThreadFileGroupInfo.ThreadFileInfo FindFile(AssetBundleFileInfo fileInfo)
	{
		return mCurGroup?.fileList.Find(file => file.fileInfo == fileInfo);
	}

	private static void Notify(IAssetBundleLoader cb, AssetBundleFileInfo fileInfo, bool success)
	{
		if (success)
		{
			cb.OnSuccess(fileInfo);
		}
		else
		{
			cb.OnFailed(fileInfo);
		}
	}

	/// <summary>
	/// Stores the downloaded data in the cache when its MD5 is the catalog's.
	/// </summary>
	private static bool Finish(ThreadFileGroupInfo.ThreadFileInfo file)
	{
		using UnityWebRequest webRequest = file.webRequest;
		if (webRequest.isHttpError || webRequest.isNetworkError)
		{
			Debug.LogError("[AssetBundleDownloadThread]download failed:" + webRequest.url + ", " + webRequest.error);
			return false;
		}
		byte[] bytes = webRequest.downloadHandler.data;
		string md5 = Util.CalcFileMd5(bytes);
		if (md5 != file.fileInfo.md5)
		{
			Debug.LogError("[AssetBundleDownloadThread]download file failed MD5 not equal:net" + md5 + ", espect=" + file.fileInfo.md5);
			return false;
		}
		return AssetBundleDownloadAsyncFileWriter.WriteSync(file.fileInfo.md5, 0, bytes.Length, bytes);
	}
}
