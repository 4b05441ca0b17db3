using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Writes bytes[offset..offset+size] to the cache file of md5 on a worker thread; waiting on it
/// lasts until the file is written.
/// </summary>
public class AssetBundleDownloadAsyncFileWriter : CustomYieldInstruction
{
	private Task<bool> mTask;

	public AssetBundleDownloadAsyncFileWriter(string md5, int offset, int size, byte[] bytes)
	{
		mTask = Task.Run(() => WriteSync(md5, offset, size, bytes));
	}

	public override bool keepWaiting => !mTask.IsCompleted;

	public static bool WriteSync(string md5, int offset, int size, byte[] bytes)
	{
		return AssetBundleFileInfo.WriteSync(md5, offset, size, bytes);
	}

	public static string GetDiskFileUrl(string md5)
	{
		return AssetBundleFileInfo.GetDiskFileUrl(md5);
	}
}
