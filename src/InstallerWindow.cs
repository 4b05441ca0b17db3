/*
 * Drives the installer window's three panels: download progress, ready-to-start, and a new version
 * to be updated by hand. Awake resets the slider and shows the progress panel. Start then wires
 * the buttons to handlers on Init.Instance, plus a local minimize handler. Outside code pushes
 * text through the Set*Info methods and picks a panel with SwitchTo. The launcher version label
 * cycles through strings handed in by SetDisplayItems.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

public class InstallerWindow : MonoBehaviour {
  /// <summary>
  /// Each value selects exactly one of the three root objects in SwitchTo.
  /// </summary>
  public enum Status {
    InProgress,
    Ready,
    UpdateAgainManully
  }

  public Slider         slider;
  public Button         btnStart;
  public Text           txtGeneral;
  public Text           txtVersionInProgress;
  public Text           txtDownSpeed;
  public Text           txtDownVolume;
  public Text           txtDownVolumePercent;
  public Text           txtRestTime;
  public Button         btnClose;
  public Button         btnMinimize;
  public Text           txtVersionReady;
  public Text           txtUpdateExistVersion;
  public Button         btnUpdateManually;
  public Text           txtLauncherVersion;
  public GameObject     ReadyRoot;
  public GameObject     InProgressRoot;
  public GameObject     UpdateExistRoot;
  private Status        status;
  /// <summary>
  /// Must be set through SetDisplayItems before the label is cycled; a null array throws, and an
  /// empty one fails on the modulo by zero length.
  /// </summary>
  private string[]      launcherVersionDisplayItems;
  /// <summary>
  /// Grows by one on every cycle; the modulo in SwitchLauncherDisplayItem maps it back into the
  /// array.
  /// </summary>
  private int           launcherVersionSelectIndex;
  /// <summary>
  /// Win32 nCmdShow values passed to ShowWindow; only the minimized one is used here.
  /// </summary>
  private const int     SW_SHOWMINIMIZED = 2; 
  private const int     SW_SHOWMAXIMIZED = 3;
  private const int     SW_SHOWRESTORE   = 1;

  [DllImport("user32.dll",EntryPoint="ShowWindow")]
  public static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

  [DllImport("user32.dll")]
  private static extern IntPtr GetForegroundWindow();

  private void Awake() {
    slider.value = 0;
    SwitchTo(Status.InProgress);
  }
  public void SetDisplayItems(string[] items) {
    launcherVersionDisplayItems = items; 
  }
  void Start() {
    // The handlers are read from Init.Instance once here, so that instance must exist when Start
    // runs.
    btnStart.onClick.AddListener(Init.Instance.StartGameUsingProcessStart);
    btnClose.onClick.AddListener(Init.Instance.ShowQuitConfirm);
    btnUpdateManually.onClick.AddListener(Init.Instance.StartUpdateManually);
    btnMinimize.onClick.AddListener(OnClickMinimize);
  }
  /// <summary>
  /// Turns on one root and turns off the other two, so panels never overlap; a value outside the
  /// enum leaves all three as they are.
  /// </summary>
  public void SwitchTo(Status status) {
    switch(status) {
      case Status.InProgress:
        InProgressRoot.SetActive(true);
        ReadyRoot.SetActive(false);
        UpdateExistRoot.SetActive(false);
        break;
      case Status.Ready:
        InProgressRoot.SetActive(false);
        ReadyRoot.SetActive(true);
        UpdateExistRoot.SetActive(false);
        break;
      case Status.UpdateAgainManully:
        InProgressRoot.SetActive(false);
        ReadyRoot.SetActive(false);
        UpdateExistRoot.SetActive(true);
        break;
    }
  }
  public void SwitchLauncherDisplayItem() {
    // Post-increment shows the current slot and then advances, e.g. with three items successive
    // calls show items 0, 1, 2, 0.
    txtLauncherVersion.text = launcherVersionDisplayItems[launcherVersionSelectIndex++ % launcherVersionDisplayItems.Length];  
  } 
  public void OnLauncherVersionClicked() {
    SwitchLauncherDisplayItem(); 
  }
  /// <summary>
  /// Arguments come in a different order from the assignments below: volume, then percent, then
  /// speed, then remaining time.
  /// </summary>
  public void SetProgressInfo(string generalStr, string strVerion, string txtDownVolumeStr,string strDownVolumePercent,string txtDownSpeedStr,string txtRestTimeStr) {
    txtGeneral.text             = generalStr; 
    txtVersionInProgress.text   = strVerion;
    txtDownSpeed.text           = txtDownSpeedStr;
    txtRestTime.text            = txtRestTimeStr;
    txtDownVolume.text          = txtDownVolumeStr;
    txtDownVolumePercent.text   = strDownVolumePercent;
  }
  public void SetReadyInfo(string versionReady) {
    txtVersionReady.text = versionReady;
  }
  public void SetUpdateAgainInfo(string versionNewExist) {
    txtUpdateExistVersion.text = versionNewExist;
  }
  public void OnClickMinimize() {
    // Minimizes whichever window is in the foreground, which is this one when the button is
    // clicked while it has focus.
    IntPtr curWindow = GetForegroundWindow();
    ShowWindow(curWindow, SW_SHOWMINIMIZED); 
  }
  void OnDestroy() {
    btnStart.onClick.RemoveAllListeners();
    btnClose.onClick.RemoveAllListeners();
    btnMinimize.onClick.RemoveAllListeners();
  }

}
