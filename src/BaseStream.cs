/*
 * Default stream whose virtual members return empty results, such as null, nothing, or true for
 * existence after a 1 ms delay; subclasses override them. Shared helpers map keys through
 * mBundleAssets, which subclasses fill.
 */
using ALVELIA;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class BaseStream
{
	protected BundleAssets mBundleAssets;

	public virtual void Init(GameObject rootObj)
	{
		// Only logs the CDN asset URL; no state is set.
		string cdn = AppSetting.GetCDN() + "asset";
		Debug.Log("CDN=" + cdn);
	}

	public virtual void UnloadAll()
	{
	}

	protected string ToFullPath(string key)
	{
		// Requires mBundleAssets to be set; an unknown key yields an empty string rather than
		// null.
		BundleAssetInfo assetInfo = mBundleAssets.GetStreamName(key);
		if (assetInfo == null)
		{
			return "";
		}
		return assetInfo.bundleName;
	}

	public static void CheckStreamName(ref string streamName)
	{
		// Removes one trailing slash: "ui/" becomes "ui", "ui//" becomes "ui/", and an empty
		// string is left as is.
		if (streamName.Length > 0 && streamName[streamName.Length - 1] == '/')
		{
			streamName = streamName.Remove(streamName.Length - 1);
		}
	}

	public virtual AsyncSceneLoader LoadSceneAsync(string key)
	{
		return null;
	}

	public virtual void LoadSceneSync(string key)
	{
	}

	public virtual T GetAsset<T>(string key) where T : UnityEngine.Object
	{
		return null;
	}

	public virtual async Task<T> GetAssetAsync<T>(string key) where T : UnityEngine.Object
	{
		await Task.Delay(1);
		return null;
	}

	public virtual TextAsset GetLuaAsset(string key)
	{
		// Default Lua lookup appends "_bytes" to the key, so "main" loads "main_bytes".
		return GetAsset<TextAsset>(key + "_bytes");
	}

	public virtual Coroutine LoadLuaScripts(float basePercent, float totalPercent, Action<float, float, float> cb, List<TextAsset> luaList)
	{
		return null;
	}

	public virtual void ReleaseAllLuaScripts()
	{
	}

	public virtual void LoadAllShaders()
	{
	}

	public virtual async Task<bool> IsAssetExistsAsync(string key)
	{
		await Task.Delay(1);
		// Reports every key as existing.
		return true;
	}

	public virtual AssetBundleFileInfo GetAssetBundleFileInfo(string key)
	{
		return null;
	}

	public virtual void Preload(string key)
	{
	}

	public virtual Coroutine GetAssetListCoroutine()
	{
		return null;
	}

	public virtual void ReleaseUnused()
	{
	}

	public virtual string GetSpecialStreamName(string key)
	{
		return key;
	}

	public BundleAssets GetAssetList()
	{
		return mBundleAssets;
	}

	public virtual void LoadBundleAssets()
	{
	}
}
