/*
 * Starts copies of the stub game.exe through ProcessHelper and checks that they are found running
 * by file name and that they end after KillProcess. Empty or missing paths return -1. Each test
 * instance copies the stub under a random six-digit name, so running checks match only its own
 * processes.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ProcessTests : HostTest
{
	/// <summary>
	/// Next(100000, 999999) always gives six digits, for example g123456.exe.
	/// </summary>
	private readonly string name = "g" + new Random().Next(100000, 999999) + ".exe";
	private readonly string game;

	public ProcessTests()
	{
		// The tests put stubs/ (copied beside them) on PATH, as the start command does.
		string path = Environment.GetEnvironmentVariable("PATH");
		// The StartsWith guard stops the directory from being prepended again by each new test
		// instance in the same process.
		if (!path.StartsWith(AppContext.BaseDirectory)) Environment.SetEnvironmentVariable("PATH", AppContext.BaseDirectory + ":" + path);
		// Every stub this class starts inherits GAME_SECONDS of 20.
		Environment.SetEnvironmentVariable("GAME_SECONDS", "20");
		game = Path.Combine(temp, name);
		File.Copy(Path.Combine(AppContext.BaseDirectory, "game.exe"), game);
	}

	[Fact]
	public void StartedProcessRunsUntilKilled()
	{
		Assert.True(ProcessHelper.StartProcess(game) > 0);
		Assert.True(ProcessHelper.StartProcess(game, "--windowed \"a b\"") > 0);
		Assert.True(ProcessHelper.IsGameInstanceRunning(name));
		ProcessHelper.KillProcess(name);
		// The kill takes effect in later steps, so the running check is polled for up to 5 steps.
		Assert.True(Host.RunUntil(() => !ProcessHelper.IsGameInstanceRunning(name), 5));
	}

	[Fact]
	public void AnEmptyOrMissingPathStartsNothing()
	{
		Assert.Equal(-1, ProcessHelper.StartProcess(""));
		Assert.Equal(-1, ProcessHelper.StartProcess(temp + "/missing.exe", "x"));
		Assert.False(ProcessHelper.IsGameInstanceRunning(name));
	}
}
