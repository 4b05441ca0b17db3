/*
 * Drives a LauncherScene against a stub CDN server across Host frames, checking the download
 * progress screens, the version label's debug form, the close confirmation, game start and the
 * update panel. Open must run first in each test. It creates the CDN root, starts the stub server,
 * writes a sample package for the given CDN version, hooks Application.quitting so that quit
 * records a shutdown, and builds the scene. Dispose unhooks that handler before the base cleanup.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class LauncherTests : HostTest
{
	private bool quit;
	private LauncherScene scene;

	/// <summary>
	/// gameExePath defaults to empty, so tests that never start the game pass no executable. The
	/// closing Host.Frame runs the scene's first frame before any click.
	/// </summary>
	private void Open(string cdnVersion, string gameExePath = "")
	{
		Directory.CreateDirectory(package.cdnRoot);
		cdn = new Stubs.CdnServer(package.cdnRoot);
		LauncherScene.MakeSample(package, cdn.url, cdnVersion);
		Application.quitting += OnQuit;
		scene = new LauncherScene(gameExePath, cdn.url + LauncherScene.DownloadPath);
		Host.Frame();
	}

	public override void Dispose()
	{
		Application.quitting -= OnQuit;
		base.Dispose();
	}

	private void OnQuit() => quit = true;

	/// <summary>
	/// A snapshot is taken at every RunUntil step, so the list keeps each screen shown until
	/// settled becomes true. The assert fails the test if that takes more than 20 steps.
	/// </summary>
	private List<string> RunUntilSettled()
	{
		var screens = new List<string>();
		Assert.True(Host.RunUntil(() => { screens.Add(scene.Snapshot()); return scene.settled; }, 20));
		return screens;
	}

	[Fact]
	public void DownloadShowsProgressThenReady()
	{
		Open(LauncherScene.LocalVersion);
		List<string> screens = RunUntilSettled();
		// The screen list is searched because the 100% downloading screen is passing and is no
		// longer shown once settled is true.
		Assert.Contains(screens, s => s.Contains("Downloading 1.0.1") && s.Contains("100%"));
		Assert.Equal("1.0.1", scene.window.txtVersionReady.text);
		Assert.Equal(1f, scene.window.slider.value);

		Assert.Equal("v1.0.1", scene.window.txtLauncherVersion.text);
		// One click shows the debug form. Three clicks in all bring back the plain form.
		scene.Click("version");
		Assert.Equal("debug 1.0.1", scene.window.txtLauncherVersion.text);
		scene.Click("version");
		scene.Click("version");
		Assert.Equal("v1.0.1", scene.window.txtLauncherVersion.text);
		// With the CDN version equal to the local one there is no update, so the update click
		// returns false.
		Assert.False(scene.Click("update"));
	}

	[Fact]
	public void CloseAsksAndOnlyConfirmQuits()
	{
		Open(LauncherScene.LocalVersion);
		scene.Click("close");
		Assert.True(scene.alert.gameObject.activeSelf);
		scene.Click("cancel");
		Host.Frame();
		Assert.False(quit);
		Assert.False(scene.alert.gameObject.activeSelf);

		scene.Click("close");
		scene.Click("confirm");
		// Quitting comes in later frames, so it is polled for up to 5 steps.
		Assert.True(Host.RunUntil(() => quit, 5));
	}

	[Fact]
	public void StartRunsTheGameAndQuits()
	{
		string game = Path.Combine(temp, "game.exe");
		File.Copy(Path.Combine(System.AppContext.BaseDirectory, "game.exe"), game);
		// The game started by the scene inherits GAME_SECONDS of 1 from this process's
		// environment.
		System.Environment.SetEnvironmentVariable("GAME_SECONDS", "1");
		Open(LauncherScene.LocalVersion, game);
		RunUntilSettled();
		Assert.True(scene.Click("start"));
		// quit is checked straight after the click, so start has already quit by the time Click
		// returns.
		Assert.True(quit);
	}

	[Fact]
	public void ANewerClientShowsTheUpdatePanelAndItsPage()
	{
		// The CDN version is newer than the local one, which turns the start button off and shows
		// the update panel.
		Open("1.2.0");
		RunUntilSettled();
		Assert.True(scene.window.UpdateExistRoot.activeSelf);
		Assert.Equal("1.2.0", scene.window.txtUpdateExistVersion.text);
		Assert.False(scene.Click("start"));
		scene.Click("update");
		// The update click is seen only through the log, where the OpenURL line carries the
		// download page address.
		Assert.Contains("OpenURL: " + cdn.url + LauncherScene.DownloadPath, logs);
	}
}
