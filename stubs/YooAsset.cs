// Stand-in for the YooAsset asset system, which no registry here serves: the query-service
// interface the project implements and the one load call it makes, served from Resources.
namespace YooAsset
{
    public interface IBuildinQueryServices
    {
        bool Query(string packageName, string fileName, string fileCRC);
    }

    public class AssetHandle
    {
        public UnityEngine.Object AssetObject { get; internal set; }
    }

    public static class YooAssets
    {
        public static AssetHandle LoadAssetSync<TObject>(string location) where TObject : UnityEngine.Object
        {
            return new AssetHandle { AssetObject = UnityEngine.Resources.Load<TObject>(location) };
        }
    }
}
