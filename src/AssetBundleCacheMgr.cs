/*
 * Keeps one cache entry per bundle MD5 and serves asset bundle load requests from it.
 * LoadAssetBundle answers at once for entries that already succeeded or failed and queues the
 * caller on entries still loading. For a new entry it loads the bundle from the package, then from
 * the disk cache, or else asks AssetBundleDownloadThreadMgr to download it, passing this manager
 * as the loader to call back. OnSuccess and OnFailed settle an entry and notify every queued
 * loader. BeginMark, Mark and EndMark form a mark-and-sweep pass, and Clear unloads every bundle
 * when the singleton is destroyed.
 */
using System.Collections.Generic;

/// <summary>
/// One cache entry: the file description, the loaded bundle (null until loaded), the load status
/// and the loaders waiting on the result.
/// </summary>
public class AssetBundleCacheInfo
{
    public AssetBundleFileInfo fileInfo;
    public UnityEngine.AssetBundle ab;
    public EAssetBundleLoadStatus status;
    public bool marked = false;

    /// <summary>
    /// A set, so a loader added twice is still notified only once.
    /// </summary>
    public HashSet<IAssetBundleLoader> cbList = new HashSet<IAssetBundleLoader>();

    public void OnSuccess()
    {
        for( var it = cbList.GetEnumerator(); it.MoveNext(); )
        {
            var cb = it.Current;
            cb.OnSuccess(fileInfo);
        }
        // Cleared after notifying, so each waiter hears one outcome and is not called again on a
        // later result.
        cbList.Clear();
    }

    public void OnFailed()
    {
        for( var it = cbList.GetEnumerator(); it.MoveNext(); )
        {
            var cb = it.Current;
            cb.OnFailed(fileInfo);
        }
        cbList.Clear();
    }

    /// <summary>
    /// While Loading, this reports the bytes downloaded so far; in any other status it reports the
    /// full file size.
    /// </summary>
    public int GetLoadedSize()
    {
        if (status == EAssetBundleLoadStatus.Loading)
        {
            return fileInfo.downloadedSize;
        }
        return fileInfo.size;
    }
}

/// <summary>
/// Implements IAssetBundleLoader so it can hand itself to the download manager. Finished downloads
/// then come back through its public OnSuccess and OnFailed, which look the entry up by MD5.
/// </summary>
public class AssetBundleCacheMgr : SingletonObject<AssetBundleCacheMgr>, IAssetBundleLoader
{
    /// <summary>
    /// Keyed by the MD5 of the file, so two requests for the same content share one entry and one
    /// loaded bundle.
    /// </summary>
    private Dictionary<string, AssetBundleCacheInfo> mCacheInfoList = new Dictionary<string, AssetBundleCacheInfo>();
    private List<AssetBundleCacheInfo> mWaitingReleaseList = new List<AssetBundleCacheInfo>();

    protected override void Awake()
    {
        base.Awake();
        CreateCacheDir();
    }

    protected void CreateCacheDir()
    {
        try
        {
            var dir = UnityEngine.Application.persistentDataPath + "/" + Constant.CACHE_DIR_NAME;
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
                UnityEngine.Debug.Log($"CacheDir create success:{dir}");
            }
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Clear();
    }
    
    //清理所有的AB资源
    public void Clear()
    {
        Dictionary<string, AssetBundleCacheInfo>.Enumerator rator = mCacheInfoList.GetEnumerator();
        while (rator.MoveNext())
        {
            if (rator.Current.Value.ab != null)
            {
                // Unload(false) releases the bundle but keeps objects already loaded from it.
                // Waiters on loading entries are not notified before the map is emptied.
                rator.Current.Value.ab.Unload(false);
            }
        }
        mCacheInfoList.Clear();
    }

    /// <summary>
    /// Starts a sweep by unmarking every entry. Call Mark for each MD5 still needed, then EndMark.
    /// The return value is the entry count before the sweep.
    /// </summary>
    public int BeginMark()
    {
        foreach (var pair in mCacheInfoList)
        {
            pair.Value.marked = false;
        }
        return mCacheInfoList.Count;
    }

    public void Mark(string md5)
    {
        var info = GetLoadedAssetBundle(md5);
        if (info != null)
        {
            info.marked = true;
        }
    }

    public int EndMark()
    {
        mWaitingReleaseList.Clear();
        foreach (var pair in mCacheInfoList)
        {
            // Entries with no bundle, such as ones still loading, are never released here.
            if (pair.Value.ab != null && !pair.Value.marked)
            {
                mWaitingReleaseList.Add(pair.Value);
            }
        }

        // Entries are first collected into a list and only then removed, because removing keys
        // while enumerating the dictionary would throw.
        int unloadCount = mWaitingReleaseList.Count;
        foreach (var info in mWaitingReleaseList)
        {
            // Unload(true) also destroys objects loaded from the bundle, so nothing marked should
            // still use them.
            info.ab.Unload(true);
            mCacheInfoList.Remove(info.fileInfo.md5);
        }

        return unloadCount;
    }

    public AssetBundleCacheInfo GetLoadedAssetBundle(string md5)
    {
        AssetBundleCacheInfo info;
        if (mCacheInfoList.TryGetValue(md5, out info))
        {
            return info;
        }
        return null;
    }

    public AssetBundleCacheInfo LoadAssetBundle(AssetBundleFileInfo fileInfo, IAssetBundleLoader cb, bool isSync)
    {
        if (fileInfo == null || cb == null)
        {
            UnityEngine.Debug.LogError("LoadAssetBundle cb is null");
            return null;
        }

        AssetBundleCacheInfo info;
        if (mCacheInfoList.TryGetValue(fileInfo.md5, out info))
        {
            if (info.status == EAssetBundleLoadStatus.Success)
            {
                cb.OnSuccess(info.fileInfo);
            }
            else if (info.status == EAssetBundleLoadStatus.Failed)
            {
                cb.OnFailed(info.fileInfo);
            }
            else
            {
                // For a synchronous request on an entry that is still loading, the download runs
                // now, with this manager as the callback. Afterwards a non-null bundle means
                // success; otherwise cb is told it failed.
                if (isSync)
                {
                    SingletonObject<AssetBundleDownloadThreadMgr>.Get().Download(fileInfo, this, isSync);
                    if (info.ab != null)
                    {
                        cb.OnSuccess(info.fileInfo);
                    }
                    else
                    {
                        cb.OnFailed(info.fileInfo);
                    }
                }
                else
                {
                    info.cbList.Add(cb);
                }
            }
            return info;
        }

        info = new AssetBundleCacheInfo();
        info.status = EAssetBundleLoadStatus.Loading;
        info.fileInfo = fileInfo;
        info.cbList.Add(cb);
        info.ab = null;
        // The entry is stored before any load is tried, so OnSuccess(fileInfo) and OnFailed can
        // find it by MD5 even when loading finishes inside this call.
        mCacheInfoList[fileInfo.md5] = info;

        // The packaged copy comes first, then the cached file on disk, and only then a download.
        if (IsABExistInPkg(fileInfo.fileNameWithMd5))
        {
            OnSuccess(info, true);
        }
        else if (IsABExist(fileInfo.md5))
        {
            OnSuccess(fileInfo);
        }
        else
        {
            SingletonObject<AssetBundleDownloadThreadMgr>.Get().Download(fileInfo, this, isSync);
        }

        return info;
    }

    /// <summary>
    /// 同步加载本地AB
    /// </summary>
    /// <param name="fileInfo">文件信息</param>
    /// <returns></returns>
    public UnityEngine.AssetBundle LoadAssetBundleFromLocal(AssetBundleFileInfo fileInfo)
    {
        if (fileInfo == null)
        {
            UnityEngine.Debug.LogError("LoadAssetBundle cb is null");
            return null;
        }

        // An existing entry's bundle is returned as it stands, which is null while that entry is
        // still loading.
        AssetBundleCacheInfo info;
        if (mCacheInfoList.TryGetValue(fileInfo.md5, out info))
        {
            return info.ab;
        }

        // Only the disk cache is checked here, not the package. The new entry has no waiters, so
        // the load just fills info.ab or removes the entry on failure.
        if (IsABExist(fileInfo.md5))
        {
            info = new AssetBundleCacheInfo();
            info.status = EAssetBundleLoadStatus.Loading;
            info.fileInfo = fileInfo;
            info.ab = null;
            mCacheInfoList[fileInfo.md5] = info;
            OnSuccess(fileInfo);
            return info.ab;
        }
        return null;
    }

    public void OnSuccess(AssetBundleFileInfo fileInfo)
    {
        AssetBundleCacheInfo cacheInfo;
        if (mCacheInfoList.TryGetValue(fileInfo.md5, out cacheInfo))
        {
            OnSuccess(cacheInfo, false);
        }
        else
        {
            UnityEngine.Debug.LogErrorFormat("AssetBundleCacheMgr OnSuccess cacheInfo not found:{0}", fileInfo.fileName);
        }
    }
    
    private void OnSuccess(AssetBundleCacheInfo cacheInfo, bool isInPkg)
    {
        string fileUrl = "";
        // A packaged file is read from LocalAssets under streamingAssetsPath by its name with MD5;
        // a downloaded one is read from the path the file writer gives for its MD5.
        if (isInPkg)
        {
            fileUrl = string.Format("{0}/LocalAssets/{1}", UnityEngine.Application.streamingAssetsPath, cacheInfo.fileInfo.fileNameWithMd5);
        }
        else
        {
            fileUrl = AssetBundleDownloadAsyncFileWriter.GetDiskFileUrl(cacheInfo.fileInfo.md5);
        }
        cacheInfo.ab = UnityEngine.AssetBundle.LoadFromFile(fileUrl);
        // A file that gives no bundle fails the entry, and its waiters are told so.
        if (cacheInfo.ab == null)
        {
            OnFailed(cacheInfo.fileInfo);
            return;
        }
        cacheInfo.status = EAssetBundleLoadStatus.Success;
        cacheInfo.OnSuccess();
    }

    public void OnFailed(AssetBundleFileInfo fileInfo)
    {
        AssetBundleCacheInfo cacheInfo;
        if (mCacheInfoList.TryGetValue(fileInfo.md5, out cacheInfo))
        {
            cacheInfo.status = EAssetBundleLoadStatus.Failed;
            cacheInfo.OnFailed();
            // Dropped, so a later request loads the bundle again.
            mCacheInfoList.Remove(fileInfo.md5);
        }
        else
        {
            UnityEngine.Debug.LogErrorFormat("AssetBundleCacheMgr OnFailed cacheInfo not found:{0}", fileInfo.fileName);
        }
    }

    /// <summary>
    /// True only when the file is neither in the package list nor in the disk cache, meaning it
    /// still has to be downloaded.
    /// </summary>
    public static bool IsABNotInDisk(AssetBundleFileInfo info)
    {
        return !IsABExistInPkg(info.fileNameWithMd5) && !IsABExist(info.md5);
    }

    public static bool IsABExist(string md5)
    {
        return System.IO.File.Exists(AssetBundleDownloadAsyncFileWriter.GetDiskFileUrl(md5));
    }

    public static bool IsABExistInPkg(string fileNameWithMd5)
    {
        // What counts as packaged is decided by the catalog's localFileList, not by checking
        // streamingAssets on disk.
        return SingletonObject<AssetBundleCatalogMgr>.Get().localFileList.Contains(fileNameWithMd5);
    }
}
