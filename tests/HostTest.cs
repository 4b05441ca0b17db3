/*
 * Base class for every test. The constructor resets Host, points Application's folders into a
 * fresh temporary directory and copies in clientsetting.txt. It then nulls AppSetting's private
 * static caches by reflection and starts capturing log messages; Dispose undoes the subscription
 * and the folder. The assembly attribute turns off parallel runs because all of this is
 * process-wide static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh engine stand-in (no objects, prefs or queued continuations), its own
/// temporary data, streaming and persistent folders, and AppSetting's caches emptied.
/// </summary>
public abstract class HostTest : IDisposable
{
	/// <summary>
	/// Each instance gets its own directory, deleted on Dispose.
	/// </summary>
	protected readonly string temp = Directory.CreateTempSubdirectory("client-test-").FullName;
	protected readonly List<string> errors = new List<string>();
	protected readonly List<string> logs = new List<string>();
	protected readonly SamplePackage package;
	/// <summary>
	/// Null unless StartCdn ran, which Dispose allows for.
	/// </summary>
	protected Stubs.CdnServer cdn;

	protected HostTest()
	{
		Host.Reset();
		Application.dataPath = temp + "/Assets";
		Application.streamingAssetsPath = temp + "/Assets/StreamingAssets";
		Application.persistentDataPath = temp + "/persistent";
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Application.isEditor = false;
		Directory.CreateDirectory(temp + "/Assets/Resources");
		// The settings file built next to the test binaries is copied into Resources for
		// AppSetting.LoadClientSettingList to find.
		File.Copy(AppContext.BaseDirectory + "Assets/Resources/clientsetting.txt", temp + "/Assets/Resources/clientsetting.txt");
		var flags = BindingFlags.Static | BindingFlags.NonPublic;
		// Nulling these makes AppSetting load them afresh from this test's folders instead of
		// keeping an earlier test's values.
		foreach (var name in new[] { "mChannelName", "mLocalVersion", "mCDN", "mClientSetting" })
			typeof(AppSetting).GetField(name, flags).SetValue(null, null);
		typeof(AppSetting).GetField("sdk", flags).SetValue(null, "");
		typeof(AppSetting).GetField("sdkDebugMode", flags).SetValue(null, -1);
		((List<string>)typeof(AppSetting).GetField("mCDNList", flags).GetValue(null)).Clear();
		AppSetting.assetBackgroundLoad = true;
		// Removed in Dispose; left attached, a finished test would keep collecting later tests'
		// messages.
		Application.logMessageReceived += OnLog;
		package = new SamplePackage(temp);
	}

	/// <summary>The CDN stand-in serving the package's CDN folder, set as AppSetting's CDN.</summary>
	protected void StartCdn()
	{
		Directory.CreateDirectory(package.cdnRoot);
		cdn = new Stubs.CdnServer(package.cdnRoot);
		// GetCDN runs first, then SetCDN replaces its result with the local server's url.
		AppSetting.GetCDN();
		AppSetting.SetCDN(cdn.url);
	}

	protected static Dictionary<string, string> Assets(params string[] nameThenText)
	{
		var assets = new Dictionary<string, string>();
		// Arguments pair up as name then text, so an odd count would index past the end.
		for (int i = 0; i < nameThenText.Length; i += 2) assets[nameThenText[i]] = nameThenText[i + 1];
		return assets;
	}

	private void OnLog(string condition, string stackTrace, LogType type)
	{
		logs.Add(condition);
		// Every message goes to logs, and errors and exceptions also go to errors, which tests
		// search for expected failures.
		if (type == LogType.Error || type == LogType.Exception) errors.Add(condition);
	}

	/// <summary>Runs frames until the task is done, as the game's main thread would.</summary>
	protected static T Await<T>(System.Threading.Tasks.Task<T> task)
	{
		Assert.True(Host.RunUntil(() => task.IsCompleted, 10));
		return task.Result;
	}

	protected void WriteResource(string name, string text) => File.WriteAllText(temp + "/Assets/Resources/" + name, text);

	public virtual void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		Host.Reset();
		cdn?.Dispose();
		// Deleting can fail with an IOException while files are still open; it is ignored so the
		// test can still end.
		try { Directory.Delete(temp, true); } catch (IOException) { }
	}
}
