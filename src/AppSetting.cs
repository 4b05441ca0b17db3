/*
 * Static application settings shared by the startup and asset code. The channel name, local
 * version, SDK name and SDK debug mode are each read once from a Resources text asset, with a
 * fallback, and cached in a static field. The CDN list is loaded from the "cdn" asset on first
 * use. URLs and file names are built by joining the CDN, the channel and the version. The
 * per-channel client setting comes from the "clientsetting" asset, chosen by GetChannelName.
 * Getters that read clientSetting need LoadClientSettingList to have run first, and again after
 * Clear.
 */
using ET;
using ALVELIA;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AppSetting
{
    public const string assetRootDirName = "Bundles/";

    public static int debugRoomID = 0;

    public static string codeVersion { get; set; } = "";

    /// <summary>
    /// Read from Application.dataPath when the class's static fields are initialized, with a
    /// trailing slash so file names can be appended directly.
    /// </summary>
    public static string assetProjFullPath = Application.dataPath + "/";

    public static string assetProjLocalPath = "Assets/";

    public static string currentAssetDirFullPath => assetProjFullPath + assetRootDirName;

    /// <summary>
    /// Example: "Assets/" plus "Bundles/" gives "Assets/Bundles/".
    /// </summary>
    public static string currentAssetDirLocalPath => assetProjLocalPath + assetRootDirName;

    /// <summary>
    /// Null or empty means not yet resolved, so GetChannelName reads it again on the next call.
    /// </summary>
    private static string mChannelName = null;

    private static string mLocalVersion = null;

    private static string sdk = "";

    /// <summary>
    /// -1 marks the value as not loaded yet.
    /// </summary>
    private static int sdkDebugMode = -1;

    public static string OverrideApkPatchUrl = "";

    /// <summary>
    /// An empty list is the sign GetCDN uses to know that the list has not been loaded.
    /// </summary>
    private static List<string> mCDNList = new List<string>();

    /// <summary>
    /// The current CDN. LoadCDNList sets it to the first list entry, and SetCDN can replace it
    /// later.
    /// </summary>
    private static string mCDN = null;

    private static ConfigClientSettingList mClientSettingList = new ConfigClientSettingList();

    private static ConfigClientSetting mClientSetting = null;

    private static int mNewAgentId = 0;

    /// <summary>
    /// The PlayerPrefs key "OverrideChannel" wins over the "channel" resource, which wins over
    /// "debug". Because the cache check uses IsNullOrEmpty, an empty override or empty resource
    /// text is read again on every call.
    /// </summary>
    public static string GetChannelName()
    {
        if (string.IsNullOrEmpty(mChannelName))
        {
            if (PlayerPrefs.HasKey("OverrideChannel"))
            {
                mChannelName = PlayerPrefs.GetString("OverrideChannel");
            }
            else
            {
                TextAsset textAsset = Resources.Load<TextAsset>("channel");
                if (textAsset != null)
                {
                    mChannelName = textAsset.text;
                }
                else
                {
                    mChannelName = "debug";
                }
            }
        }
        return mChannelName;
    }

    public static string GetGameChannelName()
    {
        // Throws if clientSetting is still null, which holds before LoadClientSettingList and
        // after Clear.
        return clientSetting.gameChannel;
    }

    /// <summary>
    /// Only the chosen client setting is dropped. mClientSettingList keeps its loaded rows, so
    /// FindClientSetting still works.
    /// </summary>
    public static void Clear()
    {
        mClientSetting = null;
    }

    public static string GetLocalVersion()
    {
        if (string.IsNullOrEmpty(mLocalVersion))
        {
            TextAsset textAsset = Resources.Load<TextAsset>("localversion");
            if (textAsset != null)
            {
                mLocalVersion = textAsset.text;
            }
            else
            {
                // With no "localversion" resource, the player build's version is used.
                mLocalVersion = Application.version;
            }
        }
        return mLocalVersion;
    }

    public static string GetSDK()
    {
        if (string.IsNullOrEmpty(sdk))
        {
            TextAsset textAsset = Resources.Load<TextAsset>("sdk");
            if (textAsset != null)
            {
                sdk = textAsset.text;
            }
            else
            {
                sdk = "Default";
            }
        }
        return sdk;
    }

    public static int GetSDKDebugMode()
    {
        if (sdkDebugMode == -1)
        {
            TextAsset textAsset = Resources.Load<TextAsset>("sdkDebugMode");
            if (textAsset != null)
            {
                // If the text does not parse, TryParse leaves the value at 0. Text that parses to
                // -1 makes the next call read the asset again.
                int.TryParse(textAsset.text, out sdkDebugMode);
            }
            else
            {
                sdkDebugMode = 0;
            }
        }
        return sdkDebugMode;
    }

    /// <summary>
    /// 返回catalog_渠道_版本号.json
    /// </summary>
    public static string GetCatalogFileName()
    {
        // Example: channel "debug" and a Util.GetVersion result of "1.2" give
        // "catalog_debug_1.2.json".
        return $"catalog_{GetChannelName()}_{Util.GetVersion()}.json";
    }

    public static string GetDefaultApkPatchUrl()
    {
        return $"{GetCDN()}{GetChannelName()}/{Constant.APK_PATCH_NAME}";
    }

    /// <summary>
    /// Entries are split on '|' and trimmed. Example: "a/|b/ " gives ["a/", "b/"], and "a/" becomes
    /// the current CDN. A missing asset falls back to the built-in default. Empty text still yields
    /// one empty entry, so the default is not added in that case.
    /// </summary>
    private static List<string> LoadCDNList()
    {
        mCDNList.Clear();
        TextAsset textAsset = Resources.Load<TextAsset>("cdn");
        if (textAsset)
        {
            string[] cdnList = textAsset.text.Split('|');
            if (cdnList != null && cdnList.Length != 0)
            {
                foreach (string cdn in cdnList)
                {
                    mCDNList.Add(cdn.Trim());
                }
            }
        }
        if (mCDNList.Count == 0)
        {
            mCDNList.Add("https://cdn.example/");
        }
        mCDN = mCDNList[0];
        return mCDNList;
    }

    /// <summary>
    /// Loads the list lazily. A SetCDN call made before the first GetCDN is overwritten here,
    /// because the list is still empty at that point.
    /// </summary>
    public static string GetCDN()
    {
        if (mCDNList.Count == 0)
        {
            LoadCDNList();
        }
        return mCDN;
    }

    public static string GetLauncherCDN()
    {
        // Entries are joined without a separator, so a CDN entry needs its own trailing slash.
        // Example: "X/", channel "debug" and version "1.2" give "X/debug/1.2/".
        return GetCDN()+GetChannelName()+"/"+Util.GetVersion() + "/";
    }

    public static string GetProductName()
    {
        return clientSetting.productName;
    }

    public static string GetAssetUrl()
    {
        // Uses the client setting's gameChannel, while GetPkgUrl uses GetChannelName. The two can
        // differ.
        return GetCDN() + GetGameChannelName() + "/pc/asset/";
    }

    public static string GetPkgUrl()
    {
        return GetCDN() + GetChannelName() + "/asset/";
    }

    public static string GetMaintainTimeUrl()
    {
        return GetCDN() +"maintaintime/global_maintain_time.txt";
    }

    public static void SetCDN(string cdn)
    {
        mCDN = cdn;
    }

    public static string GetPkgAssetUrl()
    {
        // Same folder that AssetBundleFileInfo reads packaged bundles from.
        return Application.streamingAssetsPath + "/LocalAssets/";
    }

    public static void LoadClientSettingList(ConfigClientSettingList clientSettingList)
    {
        // YooAssetHelper returns a pair whose second item is the asset. When the asset is missing,
        // the list is left unchanged.
        TextAsset textAsset = YooAssetHelper.LoadAssetByPath<TextAsset>("clientsetting").Item2;
        if (textAsset != null)
        {
            clientSettingList.LoadContent("clientsetting", textAsset.text);
        }
    }

    public static ConfigClientSetting clientSetting
    {
        get { return mClientSetting; }
    }

    public static void LoadClientSettingList()
    {
        LoadClientSettingList(mClientSettingList);
        // Sets mClientSetting to null when no row's name matches the channel.
        mClientSetting = mClientSettingList.FindClientSetting(GetChannelName());
    }

    public static ConfigClientSetting FindClientSetting(string channelName)
    {
        if (mClientSettingList != null)
        {
            return mClientSettingList.FindClientSetting(channelName);
        }
        return null;
    }

    public static int NewAgentId
    {
        get { return mNewAgentId; }
        set { mNewAgentId = value; }
    }

    public static bool checkLoadFromCommand = false;

    public static bool isDebugLevel = false;

    /// <summary>
    /// Captured once, when the class's static fields are initialized. Later resolution changes are
    /// not reflected.
    /// </summary>
    public static int DeviceScreenWidth = Screen.width;

    public static int DeviceScreenHeight = Screen.height;

    public static bool showServerPos = false;

    public static bool fullScreen = true;

    public static bool RecordSceneAssetList = true;

    public static bool text2DOutline = true;

    public static bool assetBackgroundLoad = true;

    public static bool checkRemoteCatalogChanged = true;

    public static bool autoLoginEnabled = true;

    public static bool autoLogin = false;

    public static int loginType = 0;

    public static bool maintainTimeCheckEnabled = true;

    public static int canvasDepthDelta = 500;

    /// <summary>
    /// Flips the stored "AttributeWindow" flag between 0 and 1. A missing key counts as 0 and
    /// becomes 1.
    /// </summary>
    public static void UIBattleAttributeWindowSet()
    {
        if (PlayerPrefs.HasKey("AttributeWindow") && PlayerPrefs.GetInt("AttributeWindow") == 1)
        {
            PlayerPrefs.SetInt("AttributeWindow", 0);
        }
        else
        {
            PlayerPrefs.SetInt("AttributeWindow", 1);
        }
    }

    public static string GetFileSystemNameRuntime()
    {
        // Example: channel "debug", version "1.2" and the constant name give "debug_1.2_" followed
        // by the constant.
        return string.Format("{0}_{1}_{2}", GetChannelName(), Util.GetVersion(), Constant.FILE_SYSTEM_NAME);
    }

    public static string GetFileSystemNameMd5Runtime()
    {
        return string.Format("{0}_{1}_{2}", GetChannelName(), Util.GetVersion(), Constant.FILE_SYSTEM_NAME_MD5);
    }

    public static string GetApkPatchFileName()
    {
        return $"{GetChannelName()}_{Util.GetVersion()}.apk";
    }

    public static string GetUserAgreementUrl()
    {
        return clientSetting.GetUserAgreementUrl();
    }

    public static string GetPrivacyPolicyUrl()
    {
        return clientSetting.GetPrivacyPolicyUrl();
    }

    public static string GetVersion()
    {
        return clientSetting.GetVersion();
    }

    public static void LoadConf()
    {
    }
}
