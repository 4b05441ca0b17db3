using YooAsset;

namespace ET
{
    public static class YooAssetHelper
    {
        /// <summary>
        /// Item2 is the loaded asset, null when there is none at the path.
        /// </summary>
        public static (AssetHandle, T) LoadAssetByPath<T>(string path) where T : UnityEngine.Object
        {
            AssetHandle handle = YooAssets.LoadAssetSync<T>(path);
            return (handle, handle.AssetObject as T);
        }
    }
}
