/*
 * Windows process helpers: one overload pair starts an executable and returns its process id, one
 * kills processes by image name through taskkill, and one checks for a running image by scanning
 * tasklist output. Each method catches any exception, logs it through Unity, and returns its
 * fallback: -1 for the starters, nothing for the kill, false for the check.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.IO;
public static class ProcessHelper {
    public static int StartProcess(string exePath) {
        try { 
            // Starts only when the path is non-empty and names an existing file; otherwise falls
            // through to -1.
            if (!(string.IsNullOrEmpty(exePath) || !(File.Exists(exePath)))) {
                // Disposing releases only this Process handle; the started program keeps running
                // and is tracked by the returned id.
                using var process = Process.Start(exePath);
                // A program that has already exited by this check yields -1 even though it did
                // start.
                if (process != null && (process.HasExited == false))
                    return process.Id;
            }
        } catch (Exception e) {
            Debug.LogException(e);
        } 
        return -1;
    }

    public static int StartProcess(string exePath, string arguments) {
        try { 
            if (!(string.IsNullOrEmpty(exePath) || !(File.Exists(exePath)))) {
                // With shell execute off the file is run directly, and null arguments become an
                // empty string.
                using var process = Process.Start(new ProcessStartInfo() {
                    FileName            = exePath, 
                    Arguments           = arguments ?? string.Empty,
                    UseShellExecute     = false
                }); 
                if (process != null && (process.HasExited == false))
                    return process.Id;
            }
        } catch (Exception e) {
            Debug.LogException(e);
        } 
        return -1;
    }
    public static void KillProcess(string exeName) { 
        try { 
            var processInfo = new ProcessStartInfo {
                FileName = "taskkill.exe",
                Arguments = "/im \"" + (exeName ?? string.Empty).Replace("\"", string.Empty) + "\" /f",
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }; 
            using var process = Process.Start(processInfo);
            // Blocks the caller until taskkill finishes.
            process?.WaitForExit(); 
        } catch (Exception e) {
            Debug.LogException(e);
        } 
    } 
    public static bool IsGameInstanceRunning(string exeName) {
        try { 
            using var process = Process.Start(new ProcessStartInfo() {
                FileName = "tasklist.exe",
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true
            }); 
            // The whole output is read before waiting, so a full redirected pipe cannot stall
            // tasklist.
            var outputStr = process?.StandardOutput.ReadToEnd();
            if (process != null && (process.HasExited == false)) {
                process.WaitForExit();
            }
            // A plain case-sensitive substring test, so "game" also matches "gameserver.exe"; a
            // null name throws inside Contains and ends as false.
            if (!String.IsNullOrEmpty(outputStr) &&  outputStr.Contains(exeName)) {
                return true; 
            }
        } catch (Exception e) {
            Debug.LogException(e);
        } 
        return false; 
    }
}
