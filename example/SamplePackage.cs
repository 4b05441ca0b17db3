using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// A sample package and CDN in one folder, made through the project's own formats: zip bundles,
/// the catalog written with AssetBundleFileInfo.Export, filelist.yxlr, and the CDN's asset folder.
/// </summary>
public sealed class SamplePackage
{
	public readonly string root;

	public readonly List<AssetBundleFileInfo> catalog = new List<AssetBundleFileInfo>();

	private readonly List<string> mShipped = new List<string>();

	public SamplePackage(string root)
	{
		this.root = root;
	}

	public string dataPath => root + "/Assets";

	public string streamingAssetsPath => dataPath + "/StreamingAssets";

	public string persistentDataPath => root + "/persistent";

	public string cdnRoot => root + "/cdn";

	/// <summary>
	/// A zip bundle of the given text assets, shipped in the package or put on the CDN of the
	/// channel, stored as the encryption type asks.
	/// </summary>
	public AssetBundleFileInfo AddBundle(string fileName, Dictionary<string, string> assets, bool shipped,
		AssetBundleFileInfo.EscryptType type = AssetBundleFileInfo.EscryptType.Null, int parameter = 0, params AssetBundleFileInfo[] deps)
	{
		var zip = new MemoryStream();
		using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
		{
			foreach (var asset in assets)
			{
				using var entry = archive.CreateEntry(asset.Key).Open();
				entry.Write(Encoding.UTF8.GetBytes(asset.Value));
			}
		}
		byte[] bytes = zip.ToArray();
		if (type == AssetBundleFileInfo.EscryptType.Offset)
		{
			bytes = [.. new byte[parameter], .. bytes];
		}
		else if (type == AssetBundleFileInfo.EscryptType.Xor)
		{
			for (int i = 0; i < bytes.Length; i++) bytes[i] ^= (byte)parameter;
		}
		var info = new AssetBundleFileInfo
		{
			index = catalog.Count, fileName = fileName, size = bytes.Length, md5 = Util.CalcFileMd5(bytes),
			enscryptType = type, enscryptParameter = parameter
		};
		foreach (var dep in deps) info.depAssetIndexList.Add(dep.index);
		catalog.Add(info);
		string name = info.GetFileNameWithMd5();
		if (shipped) mShipped.Add(name);
		Put(shipped ? streamingAssetsPath + "/LocalAssets/" + name : CdnAssetPath(info), bytes);
		return info;
	}

	/// <summary>
	/// The shipped Bundles.assetbundle holding the bundle_assets map, a "key|name|ext|Bundles/bundle"
	/// line a key.
	/// </summary>
	public AssetBundleFileInfo AddKeyMap(params string[] lines)
	{
		return AddBundle("Bundles.assetbundle", new Dictionary<string, string> { ["bundle_assets.txt"] = string.Join("\n", lines) }, true);
	}

	/// <summary>Where the CDN serves a bundle for the debug channel.</summary>
	public string CdnAssetPath(AssetBundleFileInfo info) => cdnRoot + "/debug/pc/asset/" + info.GetFileNameWithMd5();

	/// <summary>The catalog under AppSetting's file-system name, and the list of shipped bundles.</summary>
	public void Write()
	{
		Directory.CreateDirectory(streamingAssetsPath);
		using (var writer = new BinaryWriter(File.Create(streamingAssetsPath + "/" + AppSetting.GetFileSystemNameRuntime())))
		{
			writer.Write(catalog.Count);
			foreach (var info in catalog) info.Export(writer);
		}
		File.WriteAllLines(streamingAssetsPath + "/" + Constant.STREAMING_ASSETS_FILElIST, mShipped);
	}

	public static void Put(string path, byte[] bytes)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, bytes);
	}
}
