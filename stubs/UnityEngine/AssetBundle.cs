// Stand-in for Unity's AssetBundle: here a bundle file is a zip archive, one entry per asset.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, byte[]> mEntries = new Dictionary<string, byte[]>();
        private readonly List<Object> mLoaded = new List<Object>();

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0u, 0ul);

        /// <summary>The archive starts offset bytes into the file; null when it is no bundle.</summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            // The crc argument is never checked here. Unity compares a nonzero crc with the
            // bundle's CRC and fails the load when they differ.
            if (!File.Exists(path)) return null;
            using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            file.Position = (long)offset;
            return LoadFromStream(file);
        }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var copy = new MemoryStream();
            var buffer = new byte[4096];
            for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0;) copy.Write(buffer, 0, n);
            copy.Position = 0;
            try
            {
                using var zip = new ZipArchive(copy, ZipArchiveMode.Read);
                var bundle = new AssetBundle();
                foreach (var entry in zip.Entries)
                {
                    using var data = entry.Open();
                    var bytes = new MemoryStream();
                    data.CopyTo(bytes);
                    bundle.mEntries[entry.FullName] = bytes.ToArray();
                }
                return bundle;
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        /// <summary>By entry name, with or without extension and ignoring case; null when absent.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            foreach (var pair in mEntries)
            {
                string key = pair.Key.ToLowerInvariant(), wanted = name.ToLowerInvariant();
                if (key != wanted && Path.ChangeExtension(key, null) != wanted) continue;
                // Each call builds a new asset object. Unity returns the same object when the same
                // asset is loaded again from a loaded bundle.
                var asset = AssetFactory.Create<T>(Path.GetFileNameWithoutExtension(pair.Key), pair.Value);
                mLoaded.Add(asset);
                return asset;
            }
            return null;
        }

        public string[] GetAllScenePaths() => mEntries.Keys.Where(k => k.EndsWith(".unity")).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var asset in mLoaded) asset.destroyed = true;
            destroyed = true;
        }
    }
}
