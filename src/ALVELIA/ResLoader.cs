/*
 * Passes an asset request by key to the stream of the singleton StreamMgr.
 */
using System.Threading.Tasks;

namespace ALVELIA
{
    public static class ResLoader
    {
        public static Task<T> LoadAssetAsync<T>(string key) where T : UnityEngine.Object
        {
            return SingletonObject<StreamMgr>.Get().stream.GetAssetAsync<T>(key);
        }
    }
}
