using UnityEngine;
using UnityEngine.UI;
using System;
using Cysharp.Threading.Tasks;

/// <summary>
/// 使用方法
/// <code>
/// async UniTask<string> OnClickReplace() {
///   GameObject uiTemp = UIManager.Instance.ShowBasePanel("SettingRoot/SnapShotReplaceTip");
///   UniTaskCompletionSource<string> uniTaskCompletionSource = new UniTaskCompletionSource<string>();
///   uiTemp.GetComponent<UICommonAlertWindow>().ShowSingleConfirm("警告", "ui.topview.dealwcoin_succued_aleart_message", () => {
///     uniTaskCompletionSource.TrySetResult("confi");
///   }, autoHideAfterConfirm: false);
///   return await uniTaskCompletionSource.Task;
/// }
/// </code>
/// </summary>
public class UICommonAlertWindow : MonoBehaviour {
  public Text           titleText;
  public Text           contentText;
  public Button         btnConfirm;
  public Text           btnText;
  public Button         btnClose;
  private Action        _confirmCallback;
  private Action        _closeCallback;
  private bool          _autoHideAfterConfirm;

  /// <summary>
  /// Buttons are wired once; each Show call only swaps the callbacks they invoke.
  /// </summary>
  protected void Awake() {
    btnConfirm.onClick.AddListener(OnConfirm);
    btnClose.onClick.AddListener(_OnClose);
  }
  private void _OnClose() {
    // Closing always hides the window, whether or not a close callback was set.
    _closeCallback?.Invoke();
    gameObject.SetActive(false);
  }
  public void ShowSingleConfirm(string title, string content, Action confirmCallback, string btnName = "",
  bool autoHideAfterConfirm = true) {
    // An earlier awaitable call still pending is completed as closed before its callbacks go.
    _closeCallback?.Invoke();
    titleText.text = title;
    contentText.text = content;
    _confirmCallback = confirmCallback;
    btnText.text = btnName;
    _autoHideAfterConfirm = autoHideAfterConfirm;
    gameObject.SetActive(true);

    // Clears any close callback left by an earlier awaitable call, so closing here does not
    // complete a stale task.
    this._closeCallback = null;
  }
  public async UniTask<bool> ShowAwaitableSingleConfirm(string title, string content, Action confirmCallback, string btnName = "",
  bool autoHideAfterConfirm = true) {
    var tsc = new UniTaskCompletionSource<bool>();
    // An earlier awaitable call still pending is completed as closed before its callbacks go.
    _closeCallback?.Invoke();
    titleText.text = title;
    contentText.text = content;
    // The task is completed before the caller's callback runs; TrySetResult ignores later clicks
    // once a result is set.
    _confirmCallback = () => {
      tsc.TrySetResult(true);
      confirmCallback?.Invoke();
    };
    // Closing resolves the awaited result to false.
    _closeCallback = () => {
      tsc.TrySetResult(false);
    };
    btnText.text = btnName;
    _autoHideAfterConfirm = autoHideAfterConfirm;
    gameObject.SetActive(true);

    // The task stays pending until the user confirms or closes; the window alone never times it
    // out.
    return await tsc.Task; 
  }
  public void OnConfirm() {
    _confirmCallback?.Invoke();

    // With auto hide off, the window stays open and the confirm callback is responsible for hiding
    // it.
    if (_autoHideAfterConfirm) {
      gameObject.SetActive(false);
    }
  }
}
