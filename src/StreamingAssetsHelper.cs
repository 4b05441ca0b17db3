/*
 * Answers whether a file ships inside the build by looking it up in a manifest asset loaded from
 * Resources. The first query builds an index from package name to file name to entry.
 * GameQueryServices hands YooAsset's query to that lookup, and the CRC is compared only when its
 * static flag is on.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildinFileManifest : ScriptableObject {
  [System.Serializable]
  public class Element {
    public string PackageName;
    public string FileName;
    public string FileCRC32;
  }

  public List<Element> BuildinFiles = new List<Element>();
}
public class StreamingAssetsDefine {
  /// <summary>
  /// 根目录
  /// </summary>
  public const string RootFolderName  = "yoo";
}
public class GameQueryServices : YooAsset.IBuildinQueryServices {
  /// <summary>
  /// Global switch: when false, a matching package and file name alone count as present.
  /// </summary>
  public static bool CompareFileCRC = false;

  public bool Query(string packageName, string fileName, string fileCRC) {
    bool ok = StreamingAssetsHelper.FileExists(packageName, fileName, fileCRC);
    return ok;
  }
}

public sealed class StreamingAssetsHelper {
  private class PackageQuery {
    public readonly Dictionary<string, BuildinFileManifest.Element> Elements = new Dictionary<string, BuildinFileManifest.Element>(1000);
  }

  private static bool _isInit = false;
  private static readonly Dictionary<string, PackageQuery> _packages = new Dictionary<string, PackageQuery>(10);

  public static void Init() {
    if (_isInit == false) {
      // Set before loading, so a missing manifest leaves the index empty and is never retried.
      _isInit = true;
      var buildinPackageManifest = Resources.Load<BuildinFileManifest>("BuildinFileManifest");
      if (buildinPackageManifest != null) {
        // A file name repeated within one package makes Add throw, and the entries after it are
        // never indexed.
        foreach (var element in buildinPackageManifest.BuildinFiles) {
          if (_packages.TryGetValue(element.PackageName, out var package) == false) {
            package = new PackageQuery();
            _packages.Add(element.PackageName, package);
          }
          package.Elements.Add(element.FileName, element);
        }
      }
    }
  }
  public static bool FileExists(string packageName, string fileName, string fileCRC32) {
    if (_isInit == false)
      Init();
    if (_packages.TryGetValue(packageName, out var package) == false) {
      return false;
    }
    if (package.Elements.TryGetValue(fileName, out var element) == false) {
      return false;
    }
    // With CompareFileCRC on, a listed file whose stored CRC differs from the queried one reports
    // false; with it off, any listed file reports true.
    return GameQueryServices.CompareFileCRC ? element.FileCRC32 == fileCRC32
                                            : true;
  }
}
