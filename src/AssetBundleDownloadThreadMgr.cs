/*
 * Schedules asset bundle downloads across a pool of download components added to this GameObject.
 * Sync requests go straight to the async thread already fetching that file, or else to one
 * dedicated sync thread. Async requests wait in a per-frame list that LateUpdate flushes at most
 * every 0.1 s into idle pool threads, growing the pool up to 50. Each LateUpdate pumps the pool's
 * web requests, flushes that list, lets a background thread prefetch one unloaded catalog file
 * when nothing awaits retry, and re-queues one failed group every 2 s. A foreground request
 * cancels any background fetch of the same file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleDownloadThreadMgr : SingletonObject<AssetBundleDownloadThreadMgr>
{
	/// <summary>
	/// Pool cap: once 50 threads exist and all are busy, GetThread returns null and pending files
	/// stay cached for a later flush.
	/// </summary>
	private const int MAX_THREAD = 50;

	private List<AssetBundleDownloadThread> mAsyncThreadList = new List<AssetBundleDownloadThread>(MAX_THREAD);

	/// <summary>
	/// Groups handed back through Retry; RetryGroup handles only the head, at most once per 2 s
	/// interval.
	/// </summary>
	private Queue<ThreadFileGroupInfo> mGroupList = new Queue<ThreadFileGroupInfo>();

	private AssetBundleDownloadThread mSyncThread;

	private AssetBundleBackgroundDownloadThread mBackgroundThread;

	/// <summary>
	/// Async requests gathered between flushes; a sync request for the same file removes its entry
	/// so the file is not fetched twice.
	/// </summary>
	private List<FileInfo> mCurrentFrameCachedFileInfoList = new List<FileInfo>();

	/// <summary>
	/// When true, every request targets the single "netfs.yxlr" URL and flushed batches are sorted
	/// by netFileSystemIndex.
	/// </summary>
	private bool mUseNetFS;

	private float mUpdateBackgroundThreadTime;

	private float mUpdateRetryGroupTime;

	public int threadCount => mAsyncThreadList.Count;

	public void Retry(ThreadFileGroupInfo group)
	{
		mGroupList.Enqueue(group);
	}

	/// <summary>
	/// Drops queued retry groups and stops the sync thread and every pool thread; the cached list
	/// and the background thread are left as they are.
	/// </summary>
	public void Clear()
	{
		mGroupList.Clear();
		if (mSyncThread != null)
		{
			mSyncThread.Stop();
		}
		foreach (AssetBundleDownloadThread thread in mAsyncThreadList)
		{
			thread.Stop();
		}
	}

	/// <summary>
	/// Linear search by reference equality on the file info; returns -1 when the file is not
	/// cached.
	/// </summary>
	private int FindCurrentFileInfo(AssetBundleFileInfo fileInfo)
	{
		for (int i = 0; i < mCurrentFrameCachedFileInfoList.Count; i++)
		{
			if (mCurrentFrameCachedFileInfoList[i].fileInfo == fileInfo)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Lets a sync request reuse a pool thread that is already fetching the file instead of
	/// starting a second download.
	/// </summary>
	private AssetBundleDownloadThread FindDownloadingFileThread(AssetBundleFileInfo fileInfo)
	{
		foreach (AssetBundleDownloadThread thread in mAsyncThreadList)
		{
			if (thread.IsDownloadingFile(fileInfo))
			{
				return thread;
			}
		}
		return null;
	}

	public void Download(AssetBundleFileInfo fileInfo, IAssetBundleLoader cb, bool isSync)
	{
		// Foreground requests take priority, so a background prefetch of the same file is
		// cancelled first.
		if (mBackgroundThread != null && mBackgroundThread.IsBusy())
		{
			mBackgroundThread.TryCancel(fileInfo);
		}
		if (isSync)
		{
			if (mSyncThread == null)
			{
				// The sync thread is created lazily on the first sync request and reused
				// afterwards.
				mSyncThread = gameObject.AddComponent<AssetBundleDownloadThread>();
			}
			// An async request for this file still waiting for the flush is dropped, because the
			// sync download below covers it.
			int index = FindCurrentFileInfo(fileInfo);
			if (index != -1)
			{
				mCurrentFrameCachedFileInfoList.RemoveAt(index);
			}
			// Only when no pool thread is already on this file does the request fall back to the
			// dedicated sync thread.
			AssetBundleDownloadThread thread = FindDownloadingFileThread(fileInfo);
			if (thread == null)
			{
				thread = mSyncThread;
			}
			if (mUseNetFS)
			{
				thread.StartDownloadSync(AppSetting.GetAssetUrl() + "netfs.yxlr", fileInfo, cb);
			}
			else
			{
				thread.StartDownloadSync(AppSetting.GetAssetUrl() + fileInfo.GetFileNameWithMd5(), fileInfo, cb);
			}
		}
		else
		{
			// Async requests only queue here; they start at the next flush in
			// UpdateBackgroundThread.
			mCurrentFrameCachedFileInfoList.Add(new FileInfo { fileInfo = fileInfo, cb = cb });
		}
	}

	private void StartDownloadCurrentFrameCachedFileList()
	{
		if (mCurrentFrameCachedFileInfoList.Count == 0)
		{
			return;
		}
		// With no thread free, the flush is skipped and every cached file waits for the next one.
		AssetBundleDownloadThread thread = GetThread();
		if (thread == null)
		{
			return;
		}
		if (mUseNetFS)
		{
			// Ordered by netFileSystemIndex; equal indexes compare as 0, as List.Sort requires.
			mCurrentFrameCachedFileInfoList.Sort(delegate(FileInfo info1, FileInfo info2)
			{
				return info1.fileInfo.netFileSystemIndex.CompareTo(info2.fileInfo.netFileSystemIndex);
			});
		}
		// Files are taken from the front; when the thread refuses one (AddFileToThread returns
		// false), another thread is fetched and the same file is tried again. Example: three files
		// where the first thread accepts two; the third goes to the next idle thread. Whatever
		// remains when no thread is left stays cached.
		while (mCurrentFrameCachedFileInfoList.Count > 0 && thread != null)
		{
			FileInfo fileInfo = mCurrentFrameCachedFileInfoList[0];
			if (AddFileToThread(thread, fileInfo))
			{
				mCurrentFrameCachedFileInfoList.RemoveAt(0);
			}
			else
			{
				thread = GetThread();
			}
		}
		// StartDownloadCurGroup is called only on the thread held when the loop ends.
		if (thread != null)
		{
			thread.StartDownloadCurGroup();
		}
	}

	private bool AddFileToThread(AssetBundleDownloadThread thread, FileInfo fileInfo)
	{
		if (mUseNetFS)
		{
			return thread.StartDownloadAsync(AppSetting.GetAssetUrl() + "netfs.yxlr", fileInfo.fileInfo, fileInfo.cb);
		}
		return thread.StartDownloadAsync(AppSetting.GetAssetUrl() + fileInfo.fileInfo.GetFileNameWithMd5(), fileInfo.fileInfo, fileInfo.cb);
	}

	/// <summary>
	/// Reuses the first idle thread in pool order and creates a new one only when none is idle.
	/// </summary>
	private AssetBundleDownloadThread GetThread()
	{
		foreach (AssetBundleDownloadThread thread in mAsyncThreadList)
		{
			if (!thread.IsBusy())
			{
				return thread;
			}
		}
		// Under the cap the new thread is added to the pool and returned; at the cap the result is
		// null.
		if (mAsyncThreadList.Count < MAX_THREAD)
		{
			AssetBundleDownloadThread thread = gameObject.AddComponent<AssetBundleDownloadThread>();
			mAsyncThreadList.Add(thread);
			return thread;
		}
		return null;
	}

	private void UpdateBackgroundThread()
	{
		if (mBackgroundThread == null)
		{
			mBackgroundThread = gameObject.AddComponent<AssetBundleBackgroundDownloadThread>();
		}
		// Throttles flushing and prefetching to once per 0.1 s of real time, which Time.timeScale
		// does not affect.
		if (Time.realtimeSinceStartup - mUpdateBackgroundThreadTime > 0.1f)
		{
			mUpdateBackgroundThreadTime = Time.realtimeSinceStartup;
			StartDownloadCurrentFrameCachedFileList();
			// Background prefetch runs only while no failed group waits for retry and the
			// background thread is idle, and it starts one file per tick.
			if (mGroupList.Count == 0 && !mBackgroundThread.IsBusy())
			{
				AssetBundleCatalogMgr catalogMgr = SingletonObject<AssetBundleCatalogMgr>.Get();
				if (catalogMgr != null)
				{
					AssetBundleFileInfo fileInfo = catalogMgr.PopUnloadedFileInfo();
					if (fileInfo != null)
					{
						mBackgroundThread.StartDownload(AppSetting.GetAssetUrl() + fileInfo.GetFileNameWithMd5(), fileInfo);
					}
				}
			}
		}
	}

	private void RetryGroup()
	{
		// The retry check runs once per 2 s of real time and handles one group each time.
		if (Time.realtimeSinceStartup - mUpdateRetryGroupTime > 2f)
		{
			mUpdateRetryGroupTime = Time.realtimeSinceStartup;
			if (mGroupList.Count > 0)
			{
				ThreadFileGroupInfo group = mGroupList.Peek();
				// A group that has used up MAX_RETRY_COUNT is discarded; any other stays at the
				// head until an idle thread takes it, so later groups wait behind it.
				if (group.curRetryCount >= AssetBundleDownloadThread.MAX_RETRY_COUNT)
				{
					mGroupList.Dequeue();
				}
				else
				{
					AssetBundleDownloadThread thread = GetThread();
					if (thread != null)
					{
						thread.RetryGroup(group);
						mGroupList.Dequeue();
					}
				}
			}
		}
	}

	/// <summary>
	/// Web requests are pumped before new work is handed out, so threads that finished this frame
	/// count as idle in GetThread.
	/// </summary>
	private void LateUpdate()
	{
		for (int i = 0; i < mAsyncThreadList.Count; i++)
		{
			mAsyncThreadList[i].UpdateWebRequest();
		}
		UpdateBackgroundThread();
		RetryGroup();
	}

	/// <summary>
	/// Pairs a requested file with the loader to notify, kept until the file is handed to a thread.
	/// </summary>
	public struct FileInfo
	{
		public AssetBundleFileInfo fileInfo;

		public IAssetBundleLoader cb;
	}
}
