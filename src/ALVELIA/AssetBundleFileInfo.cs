/*
 * Describes one asset bundle in a catalog and runs its life at runtime. It finds the bundle in the
 * local disk cache or the app package, downloads it when it is absent, checks the download against
 * its md5 and loads it in one of the encryption modes. Export and Import write and read the
 * catalog fields in one fixed binary order, and ToJson renders them with dependency sizes.
 * LoadAllDependencies starts this bundle and each depList entry, then repeated
 * UpdateAllDependencies calls from keepWaiting, LoadSync or LoadAsync poll the requests, which
 * move finished files into the cache and load them. downloadStatus, webRequest, assetBundle and
 * stream are the shared state these steps read and write, and Retry restarts failed entries until
 * retryCount runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ALVELIA
{
    /// <summary>
    /// As a CustomYieldInstruction, a coroutine can yield on the info itself, and keepWaiting
    /// drives the load.
    /// </summary>
    public class AssetBundleFileInfo : CustomYieldInstruction
    {
        /// <summary>
        /// Starts as "" so the string checks below work before Import fills it.
        /// </summary>
        public string fileName = "";
        public int index;
        /// <summary>
        /// Serves both as the integrity check for downloads and as the name of the cached file; see
        /// GetDiskFileUrl.
        /// </summary>
        public string md5 = "";
        /// <summary>
        /// Size in bytes, used for progress and for the megabyte figures in ToJson.
        /// </summary>
        public int size;
        /// <summary>
        /// Holds a FileType value as a byte, compared by IsIcon, IsSound and IsUI.
        /// </summary>
        public byte fileType;
        public EscryptType enscryptType;
        /// <summary>
        /// Its meaning depends on enscryptType: the number of leading bytes to skip for Offset, and
        /// the key for Xor, where only its low byte is used.
        /// </summary>
        public int enscryptParameter;
        /// <summary>
        /// Matched against the package's local file list and used to build streamingAssets paths.
        /// </summary>
        public string fileNameWithMd5;
        public int downloadedSize;
        public int netFileSystemIndex;
        public int netFileSystemOffset;
        /// <summary>
        /// Indexes of the bundles this one depends on; ToJson uses them directly as positions in
        /// the list it receives.
        /// </summary>
        public List<int> depAssetIndexList = new List<int>();
        //加载时，可以将依赖的文件放入这个，主动管理
        public List<AssetBundleFileInfo> depList = new List<AssetBundleFileInfo>();
        //重试次数，默认5次
        public int retryCount = 5;

        public enum FileType
        {
            Unknown = 0,
            UI = 1,
            Icon = 2,
            Sound = 3,
        }

        /// <summary>
        /// Each index is followed by ';', so [3, 7] gives "3;7;" and an empty list gives "".
        /// </summary>
        public string GetDepIndexListString()
        {
            string str = "";
            foreach (int index in depAssetIndexList)
            {
                str = str + index.ToString() + ";";
            }
            return str;
        }
        public enum EscryptType
        {
            Null = 0,
            Offset = 1,     //偏移
            Des = 2,        //DES加密
            Xor = 3,        //异或加密
        }
        /// <summary>
        /// Inserts "_md5_" plus md5 before the last dot: "ui/main.ab" with md5 "ab12" becomes
        /// "ui/main_md5_ab12.ab". A name with no dot logs an error and yields "".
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

        public bool IsScript()
        {
            // Both checks are plain substring tests on the path, so "lua" anywhere in fileName
            // counts.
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
        /// The field order here is the binary format. Import reads the same order and types, so a
        /// change to one must be matched in the other. Strings use BinaryWriter's length-prefixed
        /// encoding, and enscryptType is written as a 32-bit int.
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

            // The count comes before the indexes so Import knows how many Int32 values follow; an
            // empty list writes just the count.
            writer.Write(depAssetIndexList.Count);
            if (depAssetIndexList.Count > 0)
            {
                foreach (int depAssetIndex in depAssetIndexList)
                {
                    writer.Write(depAssetIndex);
                }
            }
        }
        /// <summary>
        /// Indexes read here are appended to depAssetIndexList rather than replacing it, so a fresh
        /// instance is expected.
        /// </summary>
        public void Import(BinaryReader reader)
        {
            index = reader.ReadInt32();
            fileName = reader.ReadString();
            size = reader.ReadInt32();
            md5 = reader.ReadString();

            // fileType takes one byte here, matching the byte write in Export, while the enum
            // fields take four.
            fileType = reader.ReadByte();

            enscryptType = (EscryptType)reader.ReadInt32();
            enscryptParameter = reader.ReadInt32();

            int depAssetCount = reader.ReadInt32();
            if (depAssetCount > 0)
            {
                for (int i = 0; i < depAssetCount; i++)
                {
                    depAssetIndexList.Add(reader.ReadInt32());
                }
            }
        }
        /// <summary>
        /// Sizes are reported as megabyte floats: 3145728 bytes becomes 3.0.
        /// </summary>
        public LitJson.JsonData ToJson(List<AssetBundleFileInfo> fileList)
        {
            float mb = 1024.0f * 1024.0f;

            LitJson.JsonData data = new LitJson.JsonData();
            data["index"] = index;
            data["fileName"] = fileName;
            data["size"] = size / mb;
            data["md5"] = md5;

            data["fileType"] = fileType;
            data["enscryptType"] = (int)enscryptType;
            data["enscryptParameter"] = enscryptParameter;

            // depSize and depList are added only when there is at least one dependency, so readers
            // must treat them as optional. totalDepSize sums bytes as an int before the one
            // division by mb.
            int totalDepSize = 0;
            LitJson.JsonData dataDepList = null;
            if (depAssetIndexList.Count > 0)
            {
                dataDepList = new LitJson.JsonData();
                foreach (int depAssetIndex in depAssetIndexList)
                {
                    AssetBundleFileInfo fileInfo = fileList[depAssetIndex];
                    totalDepSize = totalDepSize + fileInfo.size;

                    LitJson.JsonData dataAsset = new LitJson.JsonData();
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
        #region 运行时实现
        /// <summary>
        /// Null means nothing has started. InitDownloadStatus and DownloadStart may go straight to
        /// LoadSuccess for files on disk or in the package without loading them.
        /// </summary>
        public enum EDownloadStatus
        {
            Null = 0,
            Loading,
            LoadSuccess,
            LoadFailed,
        }
        /// <summary>
        /// Polling here advances the downloads as a side effect, so the bundle only makes progress
        /// while something is waiting on it. A failure ends the wait too, with assetBundle null.
        /// </summary>
        public override bool keepWaiting
        {
            get
            {
                return UpdateAllDependencies() == 0 && !IsAllDependenciesLoaded();
            }
        }
        /// <summary>
        /// LoadSuccess means the file is available locally, not that assetBundle is loaded;
        /// IsAllDependenciesLoaded checks assetBundle instead.
        /// </summary>
        public EDownloadStatus downloadStatus;
        /// <summary>
        /// Set by the failure paths below; CancelLoading leaves it null.
        /// </summary>
        public string errorMsg;

        public bool marked;

        /// <summary>
        /// An active request reports its bytes so far. Otherwise the full size counts once the file
        /// is present or loaded, and 0 counts before anything has started.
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
        /// This bundle's loaded bytes count with its dependencies', and a dependency without an
        /// active request counts as fully loaded. With size 100 not yet loaded and one finished
        /// 300-byte dependency this gives 300/400 = 0.75.
        /// </summary>
        public float percent
        {
            get
            {
                int total = size;
                int loaded = GetLoadedSize();

                foreach (AssetBundleFileInfo info in depList)
                {
                    total = total + info.size;
                    if (info.webRequest != null)
                    {
                        loaded = loaded + (int)info.webRequest.downloadedBytes;
                    }
                    else
                    {
                        loaded = loaded + info.size;
                    }
                }

                return (float)loaded / total;
            }
        }


        public AssetBundle assetBundle;
        public UnityEngine.Networking.UnityWebRequest webRequest;
        public FileStream stream;     //xor加密时使用

        /// <summary>
        /// Acts only while Loading. The entry ends as LoadFailed with a null errorMsg, so Retry and
        /// RetryFailedDependencies treat a cancel like any other failure.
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
        /// Unload(true) also destroys objects loaded from the bundle. downloadStatus is left as it
        /// is, so a later LoadAssetBundle reloads from the cache or package. Closing stream
        /// releases the Xor source file.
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
        /// Blocks the calling thread, polling for up to 10 seconds of real time. It stops at the
        /// first failure without retrying and returns this bundle's assetBundle, which is null if
        /// the load did not finish.
        /// </summary>
        public AssetBundle LoadSync()
        {
            if (IsAllDependenciesLoaded())
            {
                return assetBundle;
            }
            // Entries found on disk or in the package load synchronously here, so the second check
            // can succeed without polling.
            LoadAllDependencies();

            if (IsAllDependenciesLoaded())
            {
                return assetBundle;
            }

            float begin = Time.realtimeSinceStartup;
            while (true)
            {
                float diff = Time.realtimeSinceStartup - begin;
                if (diff > 10)
                {
                    Debug.LogError("LoadSync failed: use time more then 10 seconds, " + fileName);
                    break;
                }
                int failedCount = UpdateAllDependencies();
                if (failedCount > 0)
                {
                    break;
                }
                if (IsAllDependenciesLoaded())
                {
                    break;
                }
            }
            return assetBundle;
        }

        /// <summary>
        /// Like LoadSync, but it yields between polls, retries failures and allows 120 seconds. It
        /// gives up when a failed entry has no retries left and returns whatever assetBundle holds.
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
                //超过120s还没下载完成，可能是网络问题，导致核心资产无法下载，不强行继续下载了
                float diffSeconds = Time.realtimeSinceStartup - beginTime;
                if (diffSeconds > 120)
                {
                    break;
                }

                int hasOneFailed = UpdateAllDependencies();
                if (hasOneFailed > 0)
                {
                    //重试失败的AB
                    RetryFailedDependencies();

                    // The retried requests get a frame before the failure check. Retry sets them
                    // back to Loading, so only entries whose retries are spent still read as
                    // failed.
                    await Task.Yield();

                    //检查是否有无法下载的AB
                    if (IsAnyABLoadFailed())
                    {
                        break;
                    }
                    continue;
                }
                if (IsAllDependenciesLoaded())
                {
                    break;
                }
                await Task.Yield();
            }
            return assetBundle;
        }

        /// <summary>
        /// True only for an entry that is LoadFailed with retryCount at 0 or below; failed entries
        /// with retries left do not count.
        /// </summary>
        bool IsAnyABLoadFailed()
        {
            if (downloadStatus == EDownloadStatus.LoadFailed)
            {
                if (retryCount <= 0)
                {
                    return true;
                }
            }
            foreach (AssetBundleFileInfo info in depList)
            {
                if (info.downloadStatus == EDownloadStatus.LoadFailed)
                {
                    if (info.retryCount <= 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Retry ignores entries with no retries left, so repeated calls are bounded by retryCount.
        /// </summary>
        void RetryFailedDependencies()
        {
            if (downloadStatus == EDownloadStatus.LoadFailed)
            {
                Retry();
            }
            foreach (AssetBundleFileInfo info in depList)
            {
                if (info.downloadStatus == EDownloadStatus.LoadFailed)
                {
                    info.Retry();
                }
            }
        }

        /// <summary>
        /// Advances this bundle and then each dependency, and returns how many are LoadFailed. 0
        /// means none failed, not that all are done.
        /// </summary>
        int UpdateAllDependencies()
        {
            int failedCount = 0;
            DownloadUpdate();
            if (downloadStatus == EDownloadStatus.LoadFailed)
            {
                failedCount++;
            }

            foreach (AssetBundleFileInfo info in depList)
            {
                info.DownloadUpdate();
                if (info.downloadStatus == EDownloadStatus.LoadFailed)
                {
                    failedCount++;
                }
            }

            return failedCount;
        }

        //初始化时调用，设置成功状态，避免重复下载AB
        public void InitDownloadStatus()
        {
            // Sets only the status and loads nothing. A package copy counts only for Null and
            // Offset, the two types LoadAssetBundle reads straight from the package.
            if (IsABExistInDisk())
            {
                downloadStatus = EDownloadStatus.LoadSuccess;
            }
            else if (enscryptType == EscryptType.Null || enscryptType == EscryptType.Offset)
            {
                if (IsABExistInPkg())
                {
                    downloadStatus = EDownloadStatus.LoadSuccess;
                }
            }
        }
        //检测AB是否需要下载
        public bool IsAssetNeedDownload()
        {
            // Mirrors InitDownloadStatus: true unless the file is cached on disk or, for Null and
            // Offset types, shipped in the package.
            if (IsABExistInDisk())
            {
                return false;
            }
            else if (enscryptType == EscryptType.Null || enscryptType == EscryptType.Offset)
            {
                if (IsABExistInPkg())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks assetBundle on this entry and on every depList entry; with an empty depList only
        /// this bundle matters. downloadStatus is not consulted.
        /// </summary>
        public bool IsAllDependenciesLoaded()
        {
            if (assetBundle == null)
            {
                return false;
            }

            foreach (AssetBundleFileInfo info in depList)
            {
                if (info.assetBundle == null)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Each call goes through LoadAssetBundle, which returns at once for loaded entries and
        /// reuses an in-flight request, so repeated calls start nothing twice.
        /// </summary>
        public void LoadAllDependencies()
        {
            LoadAssetBundle();
            foreach (AssetBundleFileInfo info in depList)
            {
                info.LoadAssetBundle();
            }
        }

        /// <summary>
        /// Tries each source in turn: already loaded, disk cache, package (Null and Offset only),
        /// then a download. The result is null while the download runs; DownloadUpdate loads the
        /// bundle when it finishes.
        /// </summary>
        AssetBundle LoadAssetBundle()
        {
            if (assetBundle != null)
            {
                return assetBundle;
            }

            if (IsABExistInDisk())
            {
                LoadFromDisk();
                return assetBundle;
            }
            if (enscryptType == EscryptType.Null || enscryptType == EscryptType.Offset)
            {
                if (IsABExistInPkg())
                {
                    LoadFromPkg();
                    return assetBundle;
                }
            }

            DownloadStart();
            return assetBundle;
        }

        /// <summary>
        /// Does nothing unless the entry failed and has retries left. Each call spends one retry:
        /// from 5, the fifth call leaves 0 and a sixth is refused.
        /// </summary>
        public void Retry()
        {
            if (downloadStatus != EDownloadStatus.LoadFailed)
            {
                return;
            }

            if (retryCount <= 0)
            {
                return;
            }
            retryCount--;
            Debug.LogError("retry start: leftCount=" + retryCount + ", " + fileName);
            // A file already cached or packaged is loaded from there, as LoadAssetBundle does.
            if (DownloadStart() == null)
            {
                LoadAssetBundle();
            }
        }

        /// <summary>
        /// 不使用ABAB，仅仅下载，无加载失败重试功能
        /// </summary>
        /// <returns></returns>
        public UnityEngine.Networking.UnityWebRequest DownloadStart()
        {
            // Files already on disk or in the package are marked LoadSuccess and return null
            // without being loaded, and DownloadUpdate then skips them. The caller must load them
            // itself, as Retry does.
            if (IsABExistInDisk())
            {
                downloadStatus = EDownloadStatus.LoadSuccess;
                return null;
            }
            if (enscryptType == EscryptType.Null || enscryptType == EscryptType.Offset)
            {
                if (IsABExistInPkg())
                {
                    downloadStatus = EDownloadStatus.LoadSuccess;
                    return null;
                }
            }
            // A loaded bundle or an in-flight request also starts nothing new; the existing
            // request is returned so callers can track it.
            if (assetBundle != null)
            {
                return null;
            }
            if (webRequest != null)
            {
                return webRequest;
            }

            var server = AppSetting.GetAssetUrl();
            string url = server + GetFileNameWithMd5();
            // Reached for a packaged Des or Xor file, since Null and Offset returned above. The
            // package copy goes through the same request into the temp file, so it reaches the
            // disk cache after the md5 check.
            if (IsABExistInPkg())
            {
                url = string.Format("{0}/LocalAssets/{1}", Application.streamingAssetsPath, fileNameWithMd5);
            }


            webRequest = UnityEngine.Networking.UnityWebRequest.Get(url);
            // With append false, DownloadHandlerFile writes the body to the temp path and replaces
            // any earlier temp file. DownloadUpdate verifies that file before it becomes the cache
            // file.
            webRequest.downloadHandler = new UnityEngine.Networking.DownloadHandlerFile(
                GetDiskTempFileUrl(md5),
                false);
            webRequest.SendWebRequest();

            downloadStatus = EDownloadStatus.Loading;
            errorMsg = null;
            return webRequest;
        }

        /// <summary>
        /// Meant to be called on each poll. It acts only after the request finishes, so a running
        /// download leaves the state at Loading.
        /// </summary>
        public void DownloadUpdate()
        {
            if (downloadStatus == EDownloadStatus.LoadSuccess)
            {
                return;
            }
            if (assetBundle != null)
            {
                return;
            }

            if (webRequest != null && webRequest.isDone)
            {
                // On an HTTP or network error the request is dropped, so the next DownloadStart
                // begins a new one.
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

                string tmpFile = GetDiskTempFileUrl(md5);
                if (File.Exists(tmpFile))
                {
                    try
                    {
                        // The temp file is hashed and compared with the catalog md5 before it may
                        // replace the cache file.
                        string net_md5 = Util.GetFileMd5FromStream(tmpFile);
                        if (net_md5 != md5)
                        {
                            downloadStatus = EDownloadStatus.LoadFailed;
                            errorMsg = "[AssetBundleFileInfo]download file failed MD5 not equal:net" + net_md5 + ", espect=" + md5;

                            Debug.LogError(errorMsg);

                            // The bad temp file is removed and the request cleared, so the next
                            // attempt downloads again.
                            File.Delete(tmpFile);
                            webRequest.Dispose();
                            webRequest = null;
                            return;
                        }
                        // The move within the cache directory turns the verified temp file into
                        // the file IsABExistInDisk looks for, and it is loaded at once. If that
                        // load fails, the status goes back to LoadFailed.
                        File.Move(GetDiskTempFileUrl(md5), GetDiskFileUrl(md5));
                        downloadStatus = EDownloadStatus.LoadSuccess;
                        LoadFromDisk();
                    }
                    catch (Exception ex)
                    {
                        // Any exception from hashing, moving or loading marks the entry failed;
                        // the request is still disposed below.
                        downloadStatus = EDownloadStatus.LoadFailed;
                        errorMsg = "[AssetBundleFileInfo]download move temp file failed :" + webRequest.url + ", size=" + size + ", error=" + ex;
                        Debug.LogError(errorMsg);
                    }
                }
                else
                {
                    // A finished request that left no temp file counts as a failure.
                    downloadStatus = EDownloadStatus.LoadFailed;
                    errorMsg = "[AssetBundleFileInfo]download failed file not exist:" + webRequest.url;
                    Debug.LogError(errorMsg);
                }
                // The success, exception and missing-file paths all drop the request here; the
                // error paths above did the same before returning.
                webRequest.Dispose();
                webRequest = null;
            }
        }
        #region 文件操作相关函数

        public bool IsABNotInDisk()
        {
            return !IsABExistInDisk();
        }
        /// <summary>
        /// A cached file is found by md5 alone, so entries with the same md5 share one cache file.
        /// </summary>
        public bool IsABExistInDisk()
        {
            return File.Exists(GetDiskFileUrl(md5));
        }

        public bool IsABExistInPkg()
        {
            // Looks up the md5-suffixed name in the package file list held by the catalog manager.
            return SingletonObject<AssetBundleCatalogMgr>.Get().localFileList.Contains(fileNameWithMd5);
        }

        void LoadFromDisk()
        {
            string url = GetDiskFileUrl(md5);
            LoadAssetBundleFromFile(url);
        }
        void LoadFromPkg()
        {
            string url = string.Format("{0}/LocalAssets/{1}", Application.streamingAssetsPath, fileNameWithMd5);
            LoadAssetBundleFromFile(url);
        }

        /// <summary>
        /// Returns at once if a bundle is loaded. Offset passes crc 0 and skips enscryptParameter
        /// leading bytes. Xor decodes through AssetBundleEncryptStream, keyed by the low byte of
        /// enscryptParameter.
        /// </summary>
        void LoadAssetBundleFromFile(string localUrl)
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
                    assetBundle = AssetBundle.LoadFromFile(localUrl, 0, (ulong)enscryptParameter);
                }
                else if (enscryptType == EscryptType.Xor)
                {
                    if (stream == null)
                    {
                        // The stream is kept in a field rather than disposed, since Unity reads
                        // from it while the bundle stays loaded; Unload closes it.
                        stream = new AssetBundleEncryptStream((byte)enscryptParameter, localUrl, FileMode.Open, FileAccess.Read, FileShare.None, 1024 * 4, false);
                    }
                    assetBundle = AssetBundle.LoadFromStream(stream);
                }

                if (assetBundle == null)
                {
                    downloadStatus = EDownloadStatus.LoadFailed;
                    errorMsg = "[AssetBundleFileInfo]LoadFromFile failed:" + fileName;
                    // A stream that gave no bundle is closed, so it does not keep the file locked.
                    stream?.Close();
                    stream = null;
                }
            }
            catch (Exception e)
            {
                // An exception fails the load as a null bundle does.
                downloadStatus = EDownloadStatus.LoadFailed;
                errorMsg = e + ", " + fileName;
                Debug.LogError(errorMsg);
            }
        }

        /// <summary>
        /// The cache path is persistentDataPath/CACHE_DIR_NAME/md5, with the temp file beside it as
        /// tmp_md5, so File.Move stays within one directory.
        /// </summary>
        public static string GetDiskFileUrl(string md5)
        {
            return string.Format("{0}/{1}/{2}", Application.persistentDataPath, Constant.CACHE_DIR_NAME, md5);
        }

        public static string GetDiskTempFileUrl(string md5)
        {
            return string.Format("{0}/{1}/tmp_{2}", Application.persistentDataPath, Constant.CACHE_DIR_NAME, md5);
        }

        /// <summary>
        /// Errors from creating the directory are only logged; the caller gets no result.
        /// </summary>
        public static void MakeSureCacheDir()
        {
            try
            {
                string dir = Application.persistentDataPath + "/" + Constant.CACHE_DIR_NAME;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Writes size bytes of bytes, starting at offset, as the whole cache file for md5, and
        /// creates the directory if needed. Any exception is logged and returns false.
        /// </summary>
        public static bool WriteSync(string md5, int offset, int size, byte[] bytes)
        {
            string dstFilePath = GetDiskFileUrl(md5);

            try
            {
                string dir = System.IO.Path.GetDirectoryName(dstFilePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // FileMode.Create truncates any existing file. The stream is closed even if Write
                // throws.
                using FileStream fileStream = new FileStream(dstFilePath, FileMode.Create, FileAccess.Write);
                fileStream.Write(bytes, offset, size);
                fileStream.Close();
                return true;
            }
            catch (Exception)
            {
                Debug.LogError("[AssetBundleFileInfo]File write to disk failed:" + dstFilePath);
                return false;
            }
        }
        #endregion
        #endregion
    }

}
