using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// The bundle catalog of this channel and version, and the names of the bundles shipped in
/// StreamingAssets/LocalAssets. Catalog entries load themselves and their dependencies.
/// </summary>
public class AssetBundleCatalogMgr : SingletonObject<AssetBundleCatalogMgr>
{
	public HashSet<string> localFileList = new HashSet<string>();

	private List<AssetBundleFileInfo> mFileList = new List<AssetBundleFileInfo>();

	private Dictionary<string, AssetBundleFileInfo> mFileDict = new Dictionary<string, AssetBundleFileInfo>();

	private int mPopIndex;

	/// <summary>
	/// The catalog file holds a count, then the entries as AssetBundleFileInfo.Export wrote them;
	/// dependencies are positions in that list.
	/// </summary>
	public void Load()
	{
		string filelistPath = Application.streamingAssetsPath + "/" + Constant.STREAMING_ASSETS_FILElIST;
		if (File.Exists(filelistPath))
		{
			foreach (string line in File.ReadAllLines(filelistPath))
			{
				if (!string.IsNullOrWhiteSpace(line))
				{
					localFileList.Add(line.Trim());
				}
			}
		}
		string catalogPath = Application.streamingAssetsPath + "/" + AppSetting.GetFileSystemNameRuntime();
		if (!File.Exists(catalogPath))
		{
			Debug.LogError("AssetBundleCatalogMgr catalog not found:" + catalogPath);
			return;
		}
		using (BinaryReader reader = new BinaryReader(File.OpenRead(catalogPath)))
		{
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				AssetBundleFileInfo info = new AssetBundleFileInfo();
				info.Import(reader);
				info.fileNameWithMd5 = info.GetFileNameWithMd5();
				mFileList.Add(info);
				mFileDict[info.fileName.ToLower()] = info;
			}
		}
		foreach (AssetBundleFileInfo info in mFileList)
		{
			foreach (int depIndex in info.depAssetIndexList)
			{
				info.depList.Add(mFileList[depIndex]);
			}
		}
	}

	public AssetBundleFileInfo FindInfo(string name)
	{
		mFileDict.TryGetValue(name.ToLower(), out AssetBundleFileInfo info);
		return info;
	}

	public AssetBundleFileInfo LoadAssetBundleSync(string name)
	{
		AssetBundleFileInfo info = FindInfo(name);
		if (info == null)
		{
			return null;
		}
		Mark(info);
		info.LoadSync();
		return info.assetBundle != null ? info : null;
	}

	public async Task<AssetBundleFileInfo> LoadAssetBundleAsync(string name)
	{
		AssetBundleFileInfo info = FindInfo(name);
		if (info == null)
		{
			return null;
		}
		Mark(info);
		await info.LoadAsync();
		return info.assetBundle != null ? info : null;
	}

	/// <summary>
	/// Keeps the bundle and its dependencies through the next ReleaseUnused.
	/// </summary>
	public static void Mark(AssetBundleFileInfo info)
	{
		info.marked = true;
		foreach (AssetBundleFileInfo dep in info.depList)
		{
			dep.marked = true;
		}
	}

	/// <summary>
	/// Unloads the bundles not asked for since the last call.
	/// </summary>
	public void ReleaseUnused()
	{
		foreach (AssetBundleFileInfo info in mFileList)
		{
			if (info.assetBundle != null && !info.marked)
			{
				info.Unload();
			}
			info.marked = false;
		}
	}

	public void Clear()
	{
		foreach (AssetBundleFileInfo info in mFileList)
		{
			info.Unload();
		}
	}

	/// <summary>
	/// Each entry still to download is handed out once, for the background prefetch.
	/// </summary>
	public AssetBundleFileInfo PopUnloadedFileInfo()
	{
		if (!AppSetting.assetBackgroundLoad)
		{
			return null;
		}
		while (mPopIndex < mFileList.Count)
		{
			AssetBundleFileInfo info = mFileList[mPopIndex++];
			if (info.IsAssetNeedDownload())
			{
				return info;
			}
		}
		return null;
	}

	public static bool IsNetConnected()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}
}
