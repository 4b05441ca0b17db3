/*
 * One asset bundle entry of a catalog, together with the code that loads it. Export and Import
 * read and write its metadata in a fixed binary order. Loading picks a source in a set order: the
 * disk cache file named by md5 comes first, then the packaged StreamingAssets copy (only for Null
 * or Offset encryption), and failing both a UnityWebRequest download. The download goes to a tmp
 * file, is MD5-checked, moved into the cache and loaded. LoadSync, LoadAsync and keepWaiting start
 * this bundle and every entry in depList, then poll DownloadUpdate until all have an AssetBundle
 * or one fails. Retry restarts failed entries while retryCount lasts.
 */
using LitJson;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class AssetBundleFileInfo : CustomYieldInstruction
{
    public enum EDownloadStatus
    {
        Null,
        Loading,
        LoadSuccess,
        LoadFailed
    }

    /// <summary>
    /// Null loads the file as is. Offset skips enscryptParameter leading bytes. Xor reads through
    /// AssetBundleEncryptStream with enscryptParameter as the key.
    /// </summary>
    public enum EscryptType
    {
        Null,
        Offset,
        Des,
        Xor
    }

    public enum FileType
    {
        Unknown = 0,
        UI = 1,
        Icon = 2,
        Sound = 3
    }

    public string fileName = "";

    public int index;

    public int size;

    /// <summary>
    /// Stored as a byte and compared against the FileType values.
    /// </summary>
    public byte fileType;

    public EscryptType enscryptType;

    /// <summary>
    /// A byte count for Offset, or a key for Xor, where only the low 8 bits are used because of the
    /// byte cast.
    /// </summary>
    public int enscryptParameter;

    /// <summary>
    /// Name used to find the packaged copy. GetFileNameWithMd5 builds the download name from
    /// fileName and md5 instead.
    /// </summary>
    public string fileNameWithMd5;

    public int downloadedSize;

    public int netFileSystemIndex;

    public int netFileSystemOffset;

    public string md5 = "";

    /// <summary>
    /// Indexes into the catalog's file list, as ToJson shows. depList holds the resolved entries
    /// that loading uses.
    /// </summary>
    public List<int> depAssetIndexList = new List<int>();

    public List<AssetBundleFileInfo> depList = new List<AssetBundleFileInfo>();

    /// <summary>
    /// Held open for Xor bundles, because LoadFromStream reads from it. Unload closes it.
    /// </summary>
    public FileStream stream;

    public AssetBundle assetBundle;

    public UnityWebRequest webRequest;

    /// <summary>
    /// Number of further attempts Retry may make, each one counted down.
    /// </summary>
    public int retryCount = 5;

    public EDownloadStatus downloadStatus;

    public string errorMsg;

    public bool marked;

    public bool IsScript()
    {
        // Substring matches, so any path containing these words counts.
        return fileName.Contains("script/bundles");
    }

    public bool IsLua()
    {
        return fileName.Contains("lua");
    }

    public bool IsIcon()
    {
        return fileType == (byte)FileType.Icon;
    }

    public bool IsSound()
    {
        return fileType == (byte)FileType.Sound;
    }

    public bool IsUI()
    {
        return fileType == (byte)FileType.UI;
    }

    /// <summary>
    /// Example: [3, 7] gives "3;7;".
    /// </summary>
    public string GetDepIndexListString()
    {
        string str = "";
        foreach (int depAssetIndex in depAssetIndexList)
        {
            str = str + depAssetIndex + ";";
        }
        return str;
    }

    /// <summary>
    /// Example: "ui/main.ab" with md5 "abc" gives "ui/main_md5_abc.ab". A name with no dot logs an
    /// error and returns "".
    /// </summary>
    public string GetFileNameWithMd5()
    {
        int pos = fileName.LastIndexOf('.');
        if (pos != -1)
        {
            return fileName.Insert(pos, "_md5_" + md5);
        }
        Debug.LogError("GetFileNameWithMd5 is wrong:" + fileName);
        return "";
    }

    /// <summary>
    /// Field order must match Import exactly. The dependency count is written even when it is zero.
    /// </summary>
    public void Export(BinaryWriter writer)
    {
        writer.Write(index);
        writer.Write(fileName);
        writer.Write(size);
        writer.Write(md5);
        writer.Write(fileType);
        writer.Write((int)enscryptType);
        writer.Write(enscryptParameter);
        writer.Write(depAssetIndexList.Count);
        if (depAssetIndexList.Count <= 0)
        {
            return;
        }
        foreach (int depAssetIndex in depAssetIndexList)
        {
            writer.Write(depAssetIndex);
        }
    }

    /// <summary>
    /// Appends to depAssetIndexList without clearing it, so importing into a used instance adds to
    /// the old entries.
    /// </summary>
    public void Import(BinaryReader reader)
    {
        index = reader.ReadInt32();
        fileName = reader.ReadString();
        size = reader.ReadInt32();
        md5 = reader.ReadString();
        fileType = reader.ReadByte();
        enscryptType = (EscryptType)reader.ReadInt32();
        enscryptParameter = reader.ReadInt32();
        int depAssetCount = reader.ReadInt32();
        if (depAssetCount <= 0)
        {
            return;
        }
        for (int i = 0; i < depAssetCount; i++)
        {
            depAssetIndexList.Add(reader.ReadInt32());
        }
    }

    /// <summary>
    /// Sizes are given in MB. Example: 2097152 bytes gives 2.0. depSize and depList appear only
    /// when there are dependencies, and each index must be valid in fileList.
    /// </summary>
    public JsonData ToJson(List<AssetBundleFileInfo> fileList)
    {
        float mb = 1048576f;
        JsonData data = new JsonData();
        data["index"] = index;
        data["fileName"] = fileName;
        data["size"] = size / mb;
        data["md5"] = md5;
        data["fileType"] = fileType;
        data["enscryptType"] = (int)enscryptType;
        data["enscryptParameter"] = enscryptParameter;
        int totalDepSize = 0;
        JsonData dataDepList = null;
        if (depAssetIndexList.Count > 0)
        {
            dataDepList = new JsonData();
            foreach (int depAssetIndex in depAssetIndexList)
            {
                AssetBundleFileInfo fileInfo = fileList[depAssetIndex];
                totalDepSize += fileInfo.size;
                JsonData dataAsset = new JsonData();
                dataAsset["index"] = depAssetIndex;
                dataAsset["name"] = fileInfo.fileName;
                dataAsset["size"] = fileInfo.size / mb;
                dataDepList.Add(dataAsset);
            }
        }
        if (dataDepList != null)
        {
            data["depSize"] = totalDepSize / mb;
            data["depList"] = dataDepList;
        }
        return data;
    }

    /// <summary>
    /// Each poll advances all downloads, so progress depends on the coroutine polling this. A failure
    /// ends the wait too, with assetBundle left null.
    /// </summary>
    public override bool keepWaiting
    {
        // Polling starts nothing. LoadAllDependencies must run before this is yielded on, or no
        // request exists and the wait lasts until bundles appear some other way.
        get
        {
            return UpdateAllDependencies() == 0 && !IsAllDependenciesLoaded();
        }
    }

    /// <summary>
    /// Bytes so far while a request is in flight, the full size once loaded or marked successful,
    /// and 0 otherwise.
    /// </summary>
    public int GetLoadedSize()
    {
        if (webRequest != null)
        {
            return (int)webRequest.downloadedBytes;
        }
        if (downloadStatus == EDownloadStatus.LoadSuccess || assetBundle != null)
        {
            return size;
        }
        return 0;
    }

    /// <summary>
    /// Loaded bytes of this bundle and its dependencies against their total size.
    /// </summary>
    public float percent
    {
        // Dependencies without an active request count as fully loaded, even if they have not
        // started. Example: size 100 with 50 loaded, plus a 300-byte dependency with no request,
        // gives (50 + 300) / 400 = 0.875. A zero total gives NaN.
        get
        {
            int total = size;
            int loaded = GetLoadedSize();
            foreach (AssetBundleFileInfo dep in depList)
            {
                total += dep.size;
                if (dep.webRequest != null)
                {
                    loaded += (int)dep.webRequest.downloadedBytes;
                }
                else
                {
                    loaded += dep.size;
                }
            }
            return (float)loaded / total;
        }
    }

    /// <summary>
    /// Acts only while Loading. It marks the entry LoadFailed with no message, so a later Retry can
    /// restart it at the cost of one retry.
    /// </summary>
    public void CancelLoading()
    {
        if (downloadStatus == EDownloadStatus.Loading)
        {
            if (webRequest != null)
            {
                webRequest.Abort();
                webRequest.Dispose();
                webRequest = null;
            }
            downloadStatus = EDownloadStatus.LoadFailed;
            errorMsg = null;
        }
    }

    /// <summary>
    /// Unload(true) also unloads objects loaded from the bundle. downloadStatus is left as it is.
    /// </summary>
    public void Unload()
    {
        if (assetBundle != null)
        {
            assetBundle.Unload(true);
            assetBundle = null;
        }
        if (webRequest != null)
        {
            webRequest.Abort();
            webRequest.Dispose();
            webRequest = null;
        }
        if (stream != null)
        {
            stream.Close();
            stream = null;
        }
    }

    /// <summary>
    /// Busy-waits on the calling thread for up to 10 seconds. It stops at the first failure without
    /// retrying and may return null.
    /// </summary>
    public AssetBundle LoadSync()
    {
        if (IsAllDependenciesLoaded())
        {
            return assetBundle;
        }
        LoadAllDependencies();
        if (IsAllDependenciesLoaded())
        {
            return assetBundle;
        }
        float beginTime = Time.realtimeSinceStartup;
        do
        {
            if (Time.realtimeSinceStartup - beginTime > 10f)
            {
                Debug.LogError("LoadSync failed: use time more then 10 seconds, " + fileName);
                break;
            }
        }
        while (UpdateAllDependencies() <= 0 && !IsAllDependenciesLoaded());
        return assetBundle;
    }

    /// <summary>
    /// Yields between polls for up to two minutes. After a failure it retries the failed entries,
    /// and it stops early only once an entry has failed with no retries left.
    /// </summary>
    public async Task<AssetBundle> LoadAsync()
    {
        if (IsAllDependenciesLoaded())
        {
            return assetBundle;
        }
        LoadAllDependencies();
        if (IsAllDependenciesLoaded())
        {
            return assetBundle;
        }
        float beginTime = Time.realtimeSinceStartup;
        while (true)
        {
            if (Time.realtimeSinceStartup - beginTime > 2 * 60f)
            {
                break;
            }
            if (UpdateAllDependencies() > 0)
            {
                RetryFailedDependencies();
                await Task.Yield();
                if (!IsAnyABLoadFailed())
                {
                    continue;
                }
                break;
            }
            if (!IsAllDependenciesLoaded())
            {
                await Task.Yield();
                continue;
            }
            break;
        }
        return assetBundle;
    }

    /// <summary>
    /// True only for an entry that failed and has no retries left. Failures that can still be
    /// retried return false.
    /// </summary>
    private bool IsAnyABLoadFailed()
    {
        if (downloadStatus == EDownloadStatus.LoadFailed && retryCount <= 0)
        {
            return true;
        }
        foreach (AssetBundleFileInfo dep in depList)
        {
            if (dep.downloadStatus == EDownloadStatus.LoadFailed && dep.retryCount <= 0)
            {
                return true;
            }
        }
        return false;
    }

    private void RetryFailedDependencies()
    {
        if (downloadStatus == EDownloadStatus.LoadFailed)
        {
            Retry();
        }
        foreach (AssetBundleFileInfo dep in depList)
        {
            if (dep.downloadStatus == EDownloadStatus.LoadFailed)
            {
                dep.Retry();
            }
        }
    }

    /// <summary>
    /// Advances this entry and each dependency, then returns how many of them are now LoadFailed.
    /// Zero means nothing has failed yet.
    /// </summary>
    private int UpdateAllDependencies()
    {
        int result = 0;
        DownloadUpdate();
        if (downloadStatus == EDownloadStatus.LoadFailed)
        {
            result++;
        }
        foreach (AssetBundleFileInfo dep in depList)
        {
            dep.DownloadUpdate();
            if (dep.downloadStatus == EDownloadStatus.LoadFailed)
            {
                result++;
            }
        }
        return result;
    }

    /// <summary>
    /// Cached or packaged bundles load at once. Missing ones only start a download, which
    /// DownloadUpdate completes later.
    /// </summary>
    public void LoadAllDependencies()
    {
        LoadAssetBundle();
        foreach (AssetBundleFileInfo dep in depList)
        {
            dep.LoadAssetBundle();
        }
    }

    /// <summary>
    /// Needs this bundle and every dependency bundle to be non-null. With an empty depList, only
    /// this bundle counts.
    /// </summary>
    public bool IsAllDependenciesLoaded()
    {
        if (assetBundle == null)
        {
            return false;
        }
        foreach (AssetBundleFileInfo dep in depList)
        {
            if (dep.assetBundle == null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Only ever sets LoadSuccess. With no local copy, the status stays as it was.
    /// </summary>
    public void InitDownloadStatus()
    {
        if (IsABExistInDisk())
        {
            downloadStatus = EDownloadStatus.LoadSuccess;
        }
        else if ((enscryptType == EscryptType.Null || enscryptType == EscryptType.Offset) && IsABExistInPkg())
        {
            downloadStatus = EDownloadStatus.LoadSuccess;
        }
    }

    public bool IsAssetNeedDownload()
    {
        if (IsABExistInDisk())
        {
            return false;
        }
        if ((enscryptType == EscryptType.Null || enscryptType == EscryptType.Offset) && IsABExistInPkg())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns null while a download is pending or after a load failure.
    /// </summary>
    private AssetBundle LoadAssetBundle()
    {
        if (assetBundle != null)
        {
            return assetBundle;
        }
        if (IsABExistInDisk())
        {
            LoadFromDisk();
        }
        else if ((enscryptType == EscryptType.Null || enscryptType == EscryptType.Offset) && IsABExistInPkg())
        {
            LoadFromPkg();
        }
        else
        {
            DownloadStart();
        }
        return assetBundle;
    }

    public void Retry()
    {
        // Does nothing unless the entry is LoadFailed, and does nothing once retryCount reaches 0.
        if (downloadStatus != EDownloadStatus.LoadFailed)
        {
            return;
        }
        if (retryCount > 0)
        {
            retryCount--;
            Debug.LogError("retry start: leftCount=" + retryCount + ", " + fileName);
            // A file already cached or packaged is loaded from there, as LoadAssetBundle does.
            if (DownloadStart() == null)
            {
                LoadAssetBundle();
            }
        }
    }

    /// <summary>
    /// When a local copy exists, this only marks the entry LoadSuccess and returns null without
    /// loading it. An in-flight request is reused rather than started again.
    /// </summary>
    public UnityWebRequest DownloadStart()
    {
        if (IsABExistInDisk())
        {
            downloadStatus = EDownloadStatus.LoadSuccess;
            return null;
        }
        if ((enscryptType == EscryptType.Null || enscryptType == EscryptType.Offset) && IsABExistInPkg())
        {
            downloadStatus = EDownloadStatus.LoadSuccess;
            return null;
        }
        if (assetBundle != null)
        {
            return null;
        }
        if (webRequest != null)
        {
            return webRequest;
        }
        string url = AppSetting.GetAssetUrl() + GetFileNameWithMd5();
        // A packaged file that cannot be loaded in place, for example an Xor one, is copied from
        // StreamingAssets into the cache through the same request path.
        if (IsABExistInPkg())
        {
            url = string.Format("{0}/LocalAssets/{1}", Application.streamingAssetsPath, fileNameWithMd5);
        }
        webRequest = UnityWebRequest.Get(url);
        // Writes to the tmp_ path, replacing any earlier partial file, so a half-finished download
        // never sits under the final cache name.
        webRequest.downloadHandler = new DownloadHandlerFile(GetDiskTempFileUrl(md5), false);
        webRequest.SendWebRequest();
        downloadStatus = EDownloadStatus.Loading;
        errorMsg = null;
        return webRequest;
    }

    public void DownloadUpdate()
    {
        // Returns early if the entry is finished, already loaded, has no request, or the request
        // is still running.
        if (downloadStatus == EDownloadStatus.LoadSuccess || assetBundle != null || webRequest == null || !webRequest.isDone)
        {
            return;
        }
        if (webRequest.isHttpError || webRequest.isNetworkError)
        {
            downloadStatus = EDownloadStatus.LoadFailed;
            errorMsg = webRequest.error;
            errorMsg = "[AssetBundleFileInfo]download failed:" + webRequest.url + ", size=" + size + ", " + errorMsg;
            Debug.LogError(errorMsg);
            webRequest.Dispose();
            webRequest = null;
            return;
        }
        string diskTempFileUrl = GetDiskTempFileUrl(md5);
        if (File.Exists(diskTempFileUrl))
        {
            try
            {
                string netMd5 = Util.GetFileMd5FromStream(diskTempFileUrl);
                if (netMd5 != md5)
                {
                    downloadStatus = EDownloadStatus.LoadFailed;
                    errorMsg = "[AssetBundleFileInfo]download file failed MD5 not equal:net" + netMd5 + ", espect=" + md5;
                    Debug.LogError(errorMsg);
                    // On an MD5 mismatch the temp file is deleted and the request dropped, so
                    // Retry's DownloadStart downloads again.
                    File.Delete(diskTempFileUrl);
                    webRequest.Dispose();
                    webRequest = null;
                    return;
                }
                // The background prefetch may have stored the same checked file first; then the
                // temp copy is dropped and the cached one loaded.
                if (IsABExistInDisk())
                {
                    File.Delete(diskTempFileUrl);
                }
                else
                {
                    // The move makes the file visible to IsABExistInDisk only after its MD5 has
                    // been checked.
                    File.Move(GetDiskTempFileUrl(md5), GetDiskFileUrl(md5));
                }
                downloadStatus = EDownloadStatus.LoadSuccess;
                LoadFromDisk();
            }
            catch (System.Exception ex)
            {
                // The request is still disposed below, so Retry's DownloadStart can send a fresh
                // one.
                downloadStatus = EDownloadStatus.LoadFailed;
                errorMsg = "[AssetBundleFileInfo]download move temp file failed :" + webRequest.url + ", size=" + size + ", error=" + ex;
                Debug.LogError(errorMsg);
            }
        }
        else
        {
            downloadStatus = EDownloadStatus.LoadFailed;
            errorMsg = "[AssetBundleFileInfo]download failed file not exist:" + webRequest.url;
            Debug.LogError(errorMsg);
        }
        webRequest.Dispose();
        webRequest = null;
    }

    public bool IsABNotInDisk()
    {
        return !IsABExistInDisk();
    }

    public bool IsABExistInDisk()
    {
        // The cache file is named by md5 alone, so entries with identical content share one file.
        return File.Exists(GetDiskFileUrl(md5));
    }

    public bool IsABExistInPkg()
    {
        // Depends on the AssetBundleCatalogMgr singleton's localFileList, matched by
        // fileNameWithMd5.
        return SingletonObject<AssetBundleCatalogMgr>.Get().localFileList.Contains(fileNameWithMd5);
    }

    private void LoadFromDisk()
    {
        string diskFileUrl = GetDiskFileUrl(md5);
        LoadAssetBundleFromFile(diskFileUrl);
    }

    private void LoadFromPkg()
    {
        string localUrl = string.Format("{0}/LocalAssets/{1}", Application.streamingAssetsPath, fileNameWithMd5);
        LoadAssetBundleFromFile(localUrl);
    }

    private void LoadAssetBundleFromFile(string localUrl)
    {
        if (assetBundle != null)
        {
            return;
        }
        try
        {
            if (enscryptType == EscryptType.Null)
            {
                assetBundle = AssetBundle.LoadFromFile(localUrl);
            }
            else if (enscryptType == EscryptType.Offset)
            {
                // Unity's LoadFromFile(path, crc, offset) overload. A crc of 0 skips the CRC
                // check, and reading starts enscryptParameter bytes into the file.
                assetBundle = AssetBundle.LoadFromFile(localUrl, 0u, (ulong)enscryptParameter);
            }
            else if (enscryptType == EscryptType.Xor)
            {
                if (stream == null)
                {
                    // Opened with FileShare.None, so the file cannot be opened elsewhere while the
                    // stream stays open.
                    stream = new AssetBundleEncryptStream((byte)enscryptParameter, localUrl, FileMode.Open, FileAccess.Read, FileShare.None, 4096, false);
                }
                assetBundle = AssetBundle.LoadFromStream(stream);
            }
            // Exceptions thrown above set LoadFailed too, in the catch below.
            if (assetBundle == null)
            {
                downloadStatus = EDownloadStatus.LoadFailed;
                errorMsg = "[AssetBundleFileInfo]LoadFromFile failed:" + fileName;
                // A stream that gave no bundle is closed, so it does not keep the file locked.
                stream?.Close();
                stream = null;
            }
        }
        catch (System.Exception ex)
        {
            downloadStatus = EDownloadStatus.LoadFailed;
            errorMsg = ex + ", " + fileName;
            Debug.LogError(errorMsg);
        }
    }

    public static string GetDiskFileUrl(string md5)
    {
        // Example: persistentDataPath, CACHE_DIR_NAME and md5 "abc" give ".../CACHE_DIR_NAME/abc".
        // The temp name below adds the "tmp_" prefix.
        return string.Format("{0}/{1}/{2}", Application.persistentDataPath, Constant.CACHE_DIR_NAME, md5);
    }

    public static string GetDiskTempFileUrl(string md5)
    {
        return string.Format("{0}/{1}/tmp_{2}", Application.persistentDataPath, Constant.CACHE_DIR_NAME, md5);
    }

    public static void MakeSureCacheDir()
    {
        try
        {
            string path = Application.persistentDataPath + "/" + Constant.CACHE_DIR_NAME;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    /// <summary>
    /// offset and size select the range within bytes to write. FileMode.Create replaces any
    /// existing cache file. Returns false after logging if anything throws.
    /// </summary>
    public static bool WriteSync(string md5, int offset, int size, byte[] bytes)
    {
        string diskFileUrl = GetDiskFileUrl(md5);
        try
        {
            string directoryName = Path.GetDirectoryName(diskFileUrl);
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            // Closed even if Write throws.
            using FileStream fileStream = new FileStream(diskFileUrl, FileMode.Create, FileAccess.Write);
            fileStream.Write(bytes, offset, size);
            fileStream.Close();
            return true;
        }
        catch (System.Exception )
        {
            Debug.LogError("[AssetBundleFileInfo]File write to disk failed:" + diskFileUrl);
            return false;
        }
    }
}
