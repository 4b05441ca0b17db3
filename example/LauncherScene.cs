using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The launcher scene's objects as the scene file would hold them: the installer window with its
/// three panels, the alert window (hidden until shown), a draggable title bar, and Init on the root
/// with its fields set before it wakes.
/// </summary>
public sealed class LauncherScene
{
	public const string AssetListName = "Launcher_list";

	public const string LocalVersion = "1.0.1";

	/// <summary>Where the sample CDN keeps the full client; its MD5 file lies beside it.</summary>
	public const string DownloadPath = "debug/pc/client.zip";

	public readonly Init init;

	public readonly InstallerWindow window;

	public readonly UICommonAlertWindow alert;

	public readonly WindowMoveHandler titleBar;

	/// <param name="downloadPage">The full client's download page, a setting of the client table.</param>
	public LauncherScene(string gameExePath, string downloadPage)
	{
		var windowObject = new GameObject("InstallerWindow", false);
		window = windowObject.AddComponent<InstallerWindow>();
		window.InProgressRoot = new GameObject("InProgressRoot");
		window.ReadyRoot = new GameObject("ReadyRoot");
		window.UpdateExistRoot = new GameObject("UpdateExistRoot");
		window.slider = window.InProgressRoot.AddComponent<Slider>();
		window.txtGeneral = window.InProgressRoot.AddComponent<Text>();
		window.txtVersionInProgress = window.InProgressRoot.AddComponent<Text>();
		window.txtDownVolume = window.InProgressRoot.AddComponent<Text>();
		window.txtDownVolumePercent = window.InProgressRoot.AddComponent<Text>();
		window.txtDownSpeed = window.InProgressRoot.AddComponent<Text>();
		window.txtRestTime = window.InProgressRoot.AddComponent<Text>();
		window.btnStart = window.ReadyRoot.AddComponent<Button>();
		window.txtVersionReady = window.ReadyRoot.AddComponent<Text>();
		window.btnUpdateManually = window.UpdateExistRoot.AddComponent<Button>();
		window.txtUpdateExistVersion = window.UpdateExistRoot.AddComponent<Text>();
		window.btnClose = windowObject.AddComponent<Button>();
		window.btnMinimize = windowObject.AddComponent<Button>();
		window.txtLauncherVersion = windowObject.AddComponent<Text>();
		titleBar = windowObject.AddComponent<WindowMoveHandler>();

		alert = AlertWindow();

		var root = new GameObject("Launcher", false);
		init = root.AddComponent<Init>();
		init.installerWindow = window;
		init.alertWindow = alert;
		init.assetListName = AssetListName;
		init.gameExePath = gameExePath;
		root.SetActive(true);
		AppSetting.clientSetting.appWebUrl = downloadPage;
		windowObject.SetActive(true);
	}

	/// <summary>The alert window, hidden until it is shown.</summary>
	public static UICommonAlertWindow AlertWindow()
	{
		var alertObject = new GameObject("UICommonAlertWindow", false);
		var alert = alertObject.AddComponent<UICommonAlertWindow>();
		alert.titleText = alertObject.AddComponent<Text>();
		alert.contentText = alertObject.AddComponent<Text>();
		alert.btnText = alertObject.AddComponent<Text>();
		alert.btnConfirm = alertObject.AddComponent<Button>();
		alert.btnClose = alertObject.AddComponent<Button>();
		return alert;
	}

	/// <summary>Done with the version check and the download: Ready or the update panel shows.</summary>
	public bool settled => window.ReadyRoot.activeSelf || window.UpdateExistRoot.activeSelf;

	/// <summary>What is on screen: the visible panel and its texts, and the alert when shown.</summary>
	public string Snapshot()
	{
		var text = new StringBuilder("[" + window.txtLauncherVersion.text + "] ");
		if (window.InProgressRoot.activeSelf)
			text.Append($"{window.txtGeneral.text} {window.txtVersionInProgress.text}: {window.txtDownVolume.text} {window.txtDownVolumePercent.text} {window.txtDownSpeed.text} {window.txtRestTime.text} left, slider {window.slider.value:0.00}");
		if (window.ReadyRoot.activeSelf) text.Append("Ready " + window.txtVersionReady.text + " [start]");
		if (window.UpdateExistRoot.activeSelf) text.Append("New version " + window.txtUpdateExistVersion.text + " [update]");
		if (alert.gameObject.activeSelf) text.Append($" | alert {alert.titleText.text}: {alert.contentText.text} [confirm: {alert.btnText.text}] [cancel]");
		return text.ToString();
	}

	/// <summary>Clicks what the command names; false when it is not on screen.</summary>
	public bool Click(string command)
	{
		switch (command)
		{
			case "start": return Press(window.btnStart);
			case "update": return Press(window.btnUpdateManually);
			case "close": return Press(window.btnClose);
			case "minimize": return Press(window.btnMinimize);
			case "confirm": return Press(alert.btnConfirm);
			case "cancel": return Press(alert.btnClose);
			case "version":
				window.OnLauncherVersionClicked();
				return true;
			case "drag":
				var left = new PointerEventData { pointerId = -1 };
				((IPointerDownHandler)titleBar).OnPointerDown(left);
				Host.Frame();
				((IPointerUpHandler)titleBar).OnPointerUp(left);
				return true;
		}
		return false;
	}

	private static bool Press(Button button)
	{
		if (!button.gameObject.activeInHierarchy) return false;
		button.onClick.Invoke();
		return true;
	}

	/// <summary>
	/// The launcher's sample package and CDN: the key map, the recorded asset list (shipped), its
	/// bundles on the CDN, the client version file, the update info and the full client's MD5.
	/// </summary>
	public static void MakeSample(SamplePackage package, string cdnUrl, string cdnVersion)
	{
		Application.dataPath = package.dataPath;
		Application.streamingAssetsPath = package.streamingAssetsPath;
		Application.persistentDataPath = package.persistentDataPath;
		Directory.CreateDirectory(package.dataPath + "/Resources");
		File.Copy(System.AppContext.BaseDirectory + "Assets/Resources/clientsetting.txt", package.dataPath + "/Resources/clientsetting.txt", true);
		Put(package.dataPath + "/Resources/cdn.txt", cdnUrl);
		Put(package.dataPath + "/Resources/localversion.txt", LocalVersion);
		package.AddKeyMap(AssetListName + "|launcher|txt|Bundles/lists", "Title_txt|title|txt|Bundles/ui", "Music_txt|music|txt|Bundles/audio");
		package.AddBundle("lists.assetbundle", new Dictionary<string, string> { ["launcher.txt"] = "Title_txt|0.2\nMusic_txt|1.5" }, true);
		var common = package.AddBundle("common.assetbundle", new Dictionary<string, string> { ["font.txt"] = "font" }, true);
		package.AddBundle("ui.assetbundle", new Dictionary<string, string> { ["title.txt"] = "Title" }, false, deps: common);
		var music = new StringBuilder();
		for (uint i = 1; music.Length < 400000; i = i * 1103515245 + 12345) music.Append(i.ToString("x8"));
		package.AddBundle("audio.assetbundle", new Dictionary<string, string> { ["music.txt"] = music.ToString() }, false);
		package.Write();
		Put(package.cdnRoot + "/debug/pc/debugversion.yxlr", cdnVersion + "\n");
		Put(package.cdnRoot + "/debug/updateinfo.yxlr", "A new full client " + cdnVersion + " is out.");
		Put(package.cdnRoot + "/" + DownloadPath + ".md5", "0123456789abcdef0123456789abcdef");
	}

	private static void Put(string path, string text) => SamplePackage.Put(path, Encoding.UTF8.GetBytes(text));
}
