/*
 * Drives the launcher scene's alert window through its own buttons. It checks that the awaitable
 * confirm yields true on confirm and false on close, and that the callback variant can stay open
 * after confirming.
 */
using UnityEngine;
using Xunit;

public class AlertWindowTests : HostTest
{
	private readonly UICommonAlertWindow window;

	public AlertWindowTests()
	{
		window = LauncherScene.AlertWindow();
	}

	[Fact]
	public void AwaitedConfirmIsTrueAndCloseIsFalse()
	{
		// The awaiter is kept so that IsCompleted and GetResult can be polled. The window must
		// already be showing when the call returns.
		var confirmed = window.ShowAwaitableSingleConfirm("Quit", "Sure?", null, "OK").GetAwaiter();
		Assert.True(window.gameObject.activeSelf);
		Assert.Equal("Sure?", window.contentText.text);
		window.btnConfirm.onClick.Invoke();
		// The result is read only after frames have been pumped until the awaiter completes,
		// within 5 seconds.
		Assert.True(Host.RunUntil(() => confirmed.IsCompleted, 5));
		Assert.True(confirmed.GetResult());
		Assert.False(window.gameObject.activeSelf);

		var closed = window.ShowAwaitableSingleConfirm("Quit", "Sure?", null).GetAwaiter();
		window.btnClose.onClick.Invoke();
		Assert.True(Host.RunUntil(() => closed.IsCompleted, 5));
		Assert.False(closed.GetResult());
	}

	[Fact]
	public void SingleConfirmCallsBackAndStaysOpenWithoutAutoHide()
	{
		int calls = 0;
		// With autoHideAfterConfirm false, confirming runs the callback once and leaves the window
		// open. Closing then hides it without calling back.
		window.ShowSingleConfirm("Note", "Saved", () => calls++, "OK", autoHideAfterConfirm: false);
		window.btnConfirm.onClick.Invoke();
		Assert.Equal(1, calls);
		Assert.True(window.gameObject.activeSelf);
		Assert.Equal("OK", window.btnText.text);

		window.btnClose.onClick.Invoke();
		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(1, calls);
	}
}
