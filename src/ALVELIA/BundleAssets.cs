/*
 * Maps asset keys to the bundle or folder that holds them, read from a text table with one
 * key|name|ext|bundle line per asset. Load fills the map, RemoveRootDir and RemoveAtFlag rewrite
 * each stored bundle name in place, and GetStreamName looks an entry up.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ALVELIA
{
    public class BundleAssetInfo
    {
        public string key;
        public string name;
        public string ext;
        //不带扩展名的文件名，
        public string bundleName;
    }

    // one bundle can contains many asset
    public class BundleAssets
    {
        public void AddKey(string key, string name, string ext, string streamName)
        {
            BundleAssetInfo info = new BundleAssetInfo();
            info.key = key;
            info.name = name;
            info.ext = ext;
            info.bundleName = streamName;

            // Assigning through the indexer means a repeated key replaces the earlier entry.
            mAssetsDic[key] = info;
        }

        public BundleAssetInfo GetStreamName(string key)
        {
            // Null, empty and unknown keys all give null.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            BundleAssetInfo streamName;
            if (mAssetsDic.TryGetValue(key, out streamName))
            {
                return streamName;
            }
            return null;
        }

        public void Load(TextAsset textBundleAssets)
        {
            if (textBundleAssets != null)
            {
                string[] lines = textBundleAssets.text.Split('\n');
                if (lines != null)
                {
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Trim removes the trailing carriage return of CRLF text. Lines without
                        // exactly four fields, blank ones included, are skipped.
                        string[] items = lines[i].Trim().Split('|');
                        if (items.Length == 4)
                        {
                            AddKey(items[0], items[1], items[2], items[3]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cuts through the first '/': "Resources/ui/main" becomes "ui/main". A name with no '/'
        /// gives IndexOf -1, so Substring(0) keeps it whole.
        /// </summary>
        public void RemoveRootDir()
        {
            foreach (var kv in mAssetsDic)
            {
                var info = kv.Value;


                //移除开头的一级目录才是Resources的目录
                info.bundleName = info.bundleName.Substring(info.bundleName.IndexOf('/') + 1);

            }
        }

        /// <summary>
        /// Removes every '@' from each bundle name, wherever it appears.
        /// </summary>
        public void RemoveAtFlag()
        {
            foreach (var kv in mAssetsDic)
            {
                var info = kv.Value;
                info.bundleName = info.bundleName.Replace("@", "");
            }
        }

        private Dictionary<string, BundleAssetInfo> mAssetsDic = new Dictionary<string, BundleAssetInfo>();
    }
}
