/*
 * Checks a remote version against the local one and, if a full-package update is needed, fetches
 * its update text and package checksum. CheckClientVersion downloads a version string from the CDN
 * channel path. It splits that string and Util.GetVersion() on '.' and compares the parts in
 * UpdateType. When the result is Big, it starts two independent coroutines that fill updateInfo
 * and netApkMd5 later. GetGame_VersionYXLR is a separate coroutine that the caller must start
 * itself. Results are exposed only through read-only properties, and the object survives scene
 * loads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Cysharp.Threading.Tasks;

namespace ALVELIA
{
    public class VersionMgr:SingletonObject<VersionMgr> {

        //由打包脚本生成的网络资源版本号
        string mNetVersion = "";
        //由打包脚本生成的网络apk的md5
        string mNetApkMd5 = "";
        //由打包脚本生成的更新信息
        string mUpdateInfo = "";
        //热更版本
        string mGame_VersionYXLR = "";

        /// <summary>
        /// 版本更新类型
        /// </summary>
        public enum EUpdateType
        {
            None,
            /// <summary>
            /// 整包更新
            /// </summary>
            Big,
        }
        /// <summary>
        /// Only UpdateType changes this. Once it is Big, later CheckClientVersion calls return
        /// immediately, so it stays Big.
        /// </summary>
        EUpdateType mUpdateType = EUpdateType.None;

        void Start() {
            DontDestroyOnLoad(gameObject);
        }

        public string netVersion { get { return mNetVersion; } }
        public string netApkMd5 { get { return mNetApkMd5; } }
        public string updateInfo { get { return mUpdateInfo; } }
        public string Game_VersionYXLR { get { return mGame_VersionYXLR; } }
        public EUpdateType updateType { get { return mUpdateType; } }

        /// <summary>
        /// 检测是否需要更新整包
        /// </summary>
        /// <returns></returns>
        public async UniTask CheckClientVersion()
        {
            if (updateType != EUpdateType.None)
            {
                return;
            }

            string channelName = AppSetting.GetChannelName();
            // Builds CDN + channel + "/pc/" + channel + VERSION_NAME + Util.TimeStamp(); the
            // platform segment is fixed to pc here.
            string versionURL = AppSetting.GetCDN() + channelName + "/pc/" + channelName + Constant.VERSION_NAME + Util.TimeStamp();
            Debug.Log("versionURL=" + versionURL);
            using UnityWebRequest webRequest = UnityWebRequest.Get(versionURL);
            await webRequest.SendWebRequest();
            // On a failed request the fields and the update type are left unchanged, so the check
            // reports no update.
            if (webRequest.isDone && webRequest.result == UnityWebRequest.Result.Success)
            {
                // Trimmed so that trailing whitespace or a newline in the file does not become
                // part of the last version token.
                mNetVersion = webRequest.downloadHandler.text.Trim();
                StringList netVersion = new StringList();
                netVersion.Parse(mNetVersion, '.');
                StringList curVersion = new StringList();
                curVersion.Parse(Util.GetVersion(), '.');
                Debug.Log("NetVersion=" + mNetVersion);
                Debug.Log("LocalVersion=" + Util.GetVersion());
                UpdateType(netVersion, curVersion);
                if (mUpdateType == EUpdateType.Big)
                {
                    // Both coroutines run concurrently and finish after CheckClientVersion
                    // returns, so updateInfo and netApkMd5 may still be empty when the caller
                    // reads them.
                    StartCoroutine(GetUpdateInfo());
                    StartCoroutine(GetNetApkMd5());
                }
            }
        }

        IEnumerator GetUpdateInfo() {
            string url = string.Format("{0}{1}/{2}{3}", AppSetting.GetCDN(), AppSetting.GetChannelName(),
                Constant.UPDATE_INFO_NAME, Util.TimeStamp());            
            Debug.Log("UpdateInfo=" + url);
            using var webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();
            if (webRequest.isDone && !webRequest.isHttpError && !webRequest.isNetworkError) {
                // On failure the previous value is kept, unlike the checksum and YXLR fetches,
                // which reset to empty.
                mUpdateInfo = webRequest.downloadHandler.text;
            }
        }

        IEnumerator GetNetApkMd5() {
            //获取网络apk的md5  后缀为apk.md5
            string url = GetApkDownloadUrl() + ".md5" + Util.TimeStamp();
            Debug.Log("download apk md5:" + url);
            using var webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();
            if (webRequest.isDone && !webRequest.isHttpError && !webRequest.isNetworkError) {
                Debug.Log(webRequest.downloadHandler.text);
                mNetApkMd5 = webRequest.downloadHandler.text;
            }
            else {
                mNetApkMd5 = "";
            }
        }

        public IEnumerator GetGame_VersionYXLR() {
            string url = AppSetting.GetAssetUrl() + AppSetting.GetGameChannelName() + Constant.VERSION_NAME + Util.TimeStamp();
            Debug.Log("GetGame_VersionYXLR=" + url);
            using var webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();
            if (webRequest.isDone && !webRequest.isHttpError && !webRequest.isNetworkError) {
                Debug.Log(webRequest.downloadHandler.text);
                // Stored untrimmed, unlike mNetVersion.
                mGame_VersionYXLR = webRequest.downloadHandler.text;
            }
            else {
                mGame_VersionYXLR = "";
            }
            Debug.Log("Game_VersionYXLR=" + mGame_VersionYXLR);

        }

        /// <summary>
        /// 对比版本
        /// </summary>
        /// <param name="netVersionTokenList"></param>
        /// <param name="curVersionTokenList"></param>
        private void UpdateType(StringList netVersionTokenList, StringList curVersionTokenList)
        {
            //按版本号的优先级逐级进行比较，第一处不一致的版本号决定结果
            int max_index = Mathf.Min(netVersionTokenList.variables.Count, curVersionTokenList.variables.Count);

            // Compares parts one by one up to the shorter length. For net 1.2.5 against local
            // 1.2.3, the first difference is at index 2, and 5 > 3 gives Big. For net 1.2 against
            // local 1.2.3, no difference is found, so the type is left unchanged. Non-numeric
            // parts read as 0.
            for (int i = 0; i < max_index; i++)
            {
                var net_v = netVersionTokenList.variables[i].intValue;
                var local_v = curVersionTokenList.variables[i].intValue;
                if (net_v != local_v)
                {
                    if (net_v > local_v)
                    {
                        mUpdateType = EUpdateType.Big;
                    }
                    else if (local_v > net_v)
                    {
                        mUpdateType = EUpdateType.None;
                    }
                    return;
                }
            }
        }
        public string GetApkDownloadUrl() {
            return AppSetting.clientSetting.appWebUrl;
        }
    }
}
