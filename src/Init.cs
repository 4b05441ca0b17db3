using ALVELIA;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// The launcher's start, on the launcher scene's root object: it checks the client version, then
/// downloads the recorded asset list with its progress shown, and offers to start the game.
/// </summary>
public class Init : MonoBehaviour
{
	public static Init Instance;

	public InstallerWindow installerWindow;

	public UICommonAlertWindow alertWindow;

	/// <summary>
	/// Key of the recorded asset list to download before the game starts.
	/// </summary>
	public string assetListName = "";

	public string gameExePath = "";

	private void Awake()
	{
		Instance = this;
		AppSetting.LoadClientSettingList();
		gameObject.AddComponent<AssetBundleMgr>();
		gameObject.AddComponent<StreamMgr>();
		gameObject.AddComponent<VersionMgr>();
	}

	private async void Start()
	{
		string version = Util.GetVersion();
		installerWindow.SetDisplayItems(new string[] { "v" + version, AppSetting.GetChannelName() + " " + version, AppSetting.GetSDK() });
		installerWindow.SwitchLauncherDisplayItem();
		VersionMgr versionMgr = SingletonObject<VersionMgr>.Get();
		await versionMgr.CheckClientVersion();
		if (versionMgr.updateType == VersionMgr.EUpdateType.Big)
		{
			installerWindow.SwitchTo(InstallerWindow.Status.UpdateAgainManully);
			installerWindow.SetUpdateAgainInfo(versionMgr.netVersion);
			return;
		}
		AssetListDownloader downloader = new AssetListDownloader();
		downloader.LoadAssetList(assetListName);
		downloader.DownloadStart();
		while (downloader.keepWaiting)
		{
			installerWindow.slider.value = downloader.percent;
			installerWindow.SetProgressInfo("Downloading", version, AssetListDownloader.GetTotalSizeInString(downloader.totalSize),
				(int)(downloader.percent * 100) + "%", AssetListDownloader.GetTotalSizeInString(downloader.downloadSpeed) + "/s", downloader.GetEstimateTime() + "s");
			await Task.Yield();
		}
		installerWindow.slider.value = 1;
		installerWindow.SwitchTo(InstallerWindow.Status.Ready);
		installerWindow.SetReadyInfo(version);
	}

	public void StartGameUsingProcessStart()
	{
		if (ProcessHelper.StartProcess(gameExePath) != -1)
		{
			Application.Quit();
		}
	}

	public async void ShowQuitConfirm()
	{
		if (await alertWindow.ShowAwaitableSingleConfirm("Quit", "Quit the launcher?", null, "Quit"))
		{
			Application.Quit();
		}
	}

	public void StartUpdateManually()
	{
		Application.OpenURL(SingletonObject<VersionMgr>.Get().GetApkDownloadUrl());
	}
}
