using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Stubs;
using UnityEngine;

/// <summary>
/// Hosts the launcher as Unity would: makes a sample package and CDN in a temporary folder, starts
/// the CDN stand-in on 127.0.0.1, builds the launcher scene and runs frames. Typed lines click:
/// start, close, minimize, update, version, drag, and the alert's confirm and cancel. It prints the
/// screen whenever it changes and ends when the launcher quits or the input ends.
/// Usage: dotnet run --project example [-- CDN_VERSION]   (a version above 1.0.1 offers an update)
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string root = Directory.CreateTempSubdirectory("launcher-").FullName;
		var package = new SamplePackage(root);
		Directory.CreateDirectory(package.cdnRoot);
		using var cdn = new CdnServer(package.cdnRoot);
		LauncherScene.MakeSample(package, cdn.url, args.Length > 0 ? args[0] : LauncherScene.LocalVersion);

		bool quit = false;
		Application.quitting += () => quit = true;
		var commands = new ConcurrentQueue<string>();
		bool inputEnded = false;
		new Thread(() =>
		{
			for (string line; (line = Console.ReadLine()) != null;) commands.Enqueue(line.Trim());
			inputEnded = true;
		}) { IsBackground = true }.Start();

		var scene = new LauncherScene(Path.Combine(AppContext.BaseDirectory, "game.exe"), cdn.url + LauncherScene.DownloadPath);
		Console.WriteLine("CDN " + cdn.url + ", commands: start close minimize update version drag confirm cancel");
		string shown = null;
		while (!quit)
		{
			Host.Frame();
			Show(scene, ref shown);
			// A button on the panel still to come (start, update) waits until the launcher settles.
			while (commands.TryPeek(out string command) && (scene.settled || (command != "start" && command != "update")))
			{
				commands.TryDequeue(out _);
				if (command != "" && !scene.Click(command)) Console.WriteLine("> '" + command + "' is not on screen");
				Show(scene, ref shown);
			}
			if (inputEnded && commands.IsEmpty) break;
			Thread.Sleep(10);
		}
		Console.WriteLine(quit ? "== launcher quit" : "== input ended");
		Host.Reset();
		Directory.Delete(root, true);
		return 0;
	}

	private static void Show(LauncherScene scene, ref string shown)
	{
		string screen = scene.Snapshot();
		if (screen != shown) Console.WriteLine("== " + (shown = screen));
	}
}
