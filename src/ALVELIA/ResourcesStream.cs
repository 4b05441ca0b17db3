/*
 * Serves assets from Unity Resources, using the bundle_assets table to turn a key into a Resources
 * path.
 */
using UnityEngine;

namespace ALVELIA
{
    // 资产包数据加载相关
    public class ResourcesStream : BaseStream
    {
        public override T GetAsset<T>(string key)
        {
            var stream = mBundleAssets.GetStreamName(key);
            if (stream != null)
            {
                // Joins bundleName, already without its root folder, and name: bundleName "ui" and
                // name "btn" load "ui/btn".
                var obj = Resources.Load<T>(stream.bundleName + "/" + stream.name);
                return obj;
            }

            return null;
        }

        public override void LoadBundleAssets()
        {
            base.LoadBundleAssets();

            // A new map replaces any earlier one. If bundle_assets is missing, the map stays empty
            // and GetAsset returns null for every key.
            mBundleAssets = new BundleAssets();
            var textBundleAssets = Resources.Load<TextAsset>("bundle_assets");
            if (textBundleAssets != null)
            {
                mBundleAssets.Load(textBundleAssets);
                mBundleAssets.RemoveRootDir();
            }
        }
    }
}
