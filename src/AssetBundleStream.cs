/*
 * Asset stream backed by asset bundles. LoadBundleAssets reads a key-to-bundle table from
 * "Bundles.assetbundle", and it must run before any lookup because mBundleAssets is unset until
 * then. Each asset lookup maps its key to a bundle name plus EXT, loads that bundle through the
 * catalog manager, sync or async, then loads the named asset from it. A scene load marks the main
 * bundle and starts its dependencies; a coroutine on StreamMgr waits for the bundle and opens its
 * first scene.
 */
using ALVELIA;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AssetBundleStream : BaseStream
{
	/// <summary>
	/// Appended to bundle names for catalog lookups and to file names in Path.
	/// </summary>
	public const string EXT = ".assetbundle";

	private List<AssetBundleFileInfo> mFinishedFileList = new List<AssetBundleFileInfo>();

	public AssetBundleStream()
	{
		if (SingletonObject<AssetBundleCatalogMgr>.Get() == null)
		{
		}
	}

	public override void UnloadAll()
	{
		if (SingletonObject<AssetBundleCatalogMgr>.Get())
		{
			SingletonObject<AssetBundleCatalogMgr>.Get().Clear();
		}
	}

	/// <summary>
	/// Example: "ui" becomes persistentDataPath + "/ui.assetbundle".
	/// </summary>
	public static string Path(string streamName)
	{
		return Application.persistentDataPath + "/" + streamName + EXT;
	}

	/// <summary>
	/// A null key gives an empty string; if hashing throws, the exception is logged and the key is
	/// returned as given, not lower-cased.
	/// </summary>
	public static string GetIconStreamName(string key)
	{
		if (key == null)
		{
			return "";
		}
		try
		{
			return Util.MD5Service(key.ToLower());
		}
		catch (Exception ex)
		{
			Debug.Log(ex);
		}
		return key;
	}

	/// <summary>
	/// Runs from the AsyncBundleSceneLoader constructor; the coroutine starts even when no file
	/// info was found.
	/// </summary>
	public void _LoadSceneAsync(AsyncBundleSceneLoader sceneLoader, string key)
	{
		sceneLoader.mMainAssetLoader = GetAssetBundleFileInfo(key);
		if (sceneLoader.mMainAssetLoader != null)
		{
			AssetBundleCatalogMgr.Mark(sceneLoader.mMainAssetLoader);
			sceneLoader.mMainAssetLoader.LoadAllDependencies();
		}
		SingletonObject<StreamMgr>.Get().StartCoroutine(CoLoadScene(sceneLoader, key));
	}

	private IEnumerator CoLoadScene(AsyncBundleSceneLoader sceneLoader, string key)
	{
		// For an unknown key the bundle wait and scene load are skipped and the coroutine goes
		// straight to clearing isLoading.
		if (mBundleAssets.GetStreamName(key) != null)
		{
			yield return sceneLoader.mMainAssetLoader;
			if (sceneLoader.mMainAssetLoader.assetBundle != null)
			{
				// Only the first scene in the bundle is loaded, by file name;
				// "Assets/Scenes/Town.unity" becomes "Town".
				string sceneName = System.IO.Path.GetFileNameWithoutExtension(sceneLoader.mMainAssetLoader.assetBundle.GetAllScenePaths()[0]);
				sceneLoader.mAsyncOP = SceneManager.LoadSceneAsync(sceneName);
				yield return sceneLoader.mAsyncOP;
			}
			else
			{
				Debug.LogError("加载场景失败:" + key);
			}
		}
		// isLoading is cleared on every path, so a waiting AsyncBundleSceneLoader always resumes.
		sceneLoader.isLoading = false;
	}

	public override AsyncSceneLoader LoadSceneAsync(string key)
	{
		return new AsyncBundleSceneLoader(this, key);
	}

	public override async Task<T> GetAssetAsync<T>(string key)
	{
		// An empty key, an unknown key, or a bundle that the catalog returns as null all give
		// null.
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}
		BundleAssetInfo assetInfo = mBundleAssets.GetStreamName(key);
		if (assetInfo == null)
		{
			return null;
		}
		AssetBundleFileInfo fileInfo = await SingletonObject<AssetBundleCatalogMgr>.Get().LoadAssetBundleAsync(assetInfo.bundleName + EXT);
		if (fileInfo != null)
		{
			return fileInfo.assetBundle.LoadAsset<T>(assetInfo.name);
		}
		return null;
	}

	public override T GetAsset<T>(string key)
	{
		if (key == "UILoginWindow_prefab")
		{
			Debug.Log("");
		}
		BundleAssetInfo assetInfo = mBundleAssets.GetStreamName(key);
		if (assetInfo != null)
		{
			AssetBundleFileInfo fileInfo = SingletonObject<AssetBundleCatalogMgr>.Get().LoadAssetBundleSync(assetInfo.bundleName + EXT);
			if (fileInfo != null)
			{
				return fileInfo.assetBundle.LoadAsset<T>(assetInfo.name);
			}
		}
		return null;
	}

	/// <summary>
	/// All Lua text comes from the single "lua.assetbundle", and the key is used directly as the
	/// asset name, unlike the base class's "_bytes" suffix.
	/// </summary>
	public override TextAsset GetLuaAsset(string key)
	{
		AssetBundleFileInfo fileInfo = SingletonObject<AssetBundleCatalogMgr>.Get().LoadAssetBundleSync("lua.assetbundle");
		if (fileInfo != null)
		{
			return fileInfo.assetBundle.LoadAsset<TextAsset>(key);
		}
		return null;
	}

	public override async Task<bool> IsAssetExistsAsync(string key)
	{
		BundleAssetInfo assetInfo = mBundleAssets.GetStreamName(key);
		if (assetInfo == null)
		{
			return false;
		}
		if (SingletonObject<AssetBundleCatalogMgr>.Get() != null)
		{
			// The bundle name is lower-cased here before the catalog lookup;
			// GetAssetBundleFileInfo passes it unchanged.
			string bundleName = (assetInfo.bundleName + EXT).ToLower();
			return SingletonObject<AssetBundleCatalogMgr>.Get().FindInfo(bundleName) != null;
		}
		return false;
	}

	public override AssetBundleFileInfo GetAssetBundleFileInfo(string key)
	{
		BundleAssetInfo assetInfo = mBundleAssets.GetStreamName(key);
		if (assetInfo == null)
		{
			return null;
		}
		return SingletonObject<AssetBundleCatalogMgr>.Get().FindInfo(assetInfo.bundleName + EXT);
	}

	public override Coroutine LoadLuaScripts(float basePercent, float totalPercent, Action<float, float, float> cb, List<TextAsset> luaList)
	{
		return null;
	}

	/// <summary>
	/// Success and failure both just record the file in mFinishedFileList.
	/// </summary>
	public void OnSuccess(AssetBundleFileInfo ab)
	{
		mFinishedFileList.Add(ab);
	}

	public void OnFailed(AssetBundleFileInfo ab)
	{
		mFinishedFileList.Add(ab);
	}

	public override void ReleaseUnused()
	{
		SingletonObject<AssetBundleCatalogMgr>.Get().ReleaseUnused();
	}

	public override string GetSpecialStreamName(string key)
	{
		return GetIconStreamName(key);
	}

	public override void LoadBundleAssets()
	{
		// The table is replaced first; RemoveAtFlag and RemoveRootDir still run on it even when
		// the bundle or its "bundle_assets" text is missing.
		mBundleAssets = new BundleAssets();
		AssetBundleFileInfo fileInfo = SingletonObject<AssetBundleCatalogMgr>.Get().LoadAssetBundleSync("Bundles.assetbundle");
		if (fileInfo != null)
		{
			TextAsset textAsset = fileInfo.assetBundle.LoadAsset<TextAsset>("bundle_assets");
			if (textAsset != null)
			{
				mBundleAssets.Load(textAsset);
			}
		}
		mBundleAssets.RemoveAtFlag();
		mBundleAssets.RemoveRootDir();
	}
}
