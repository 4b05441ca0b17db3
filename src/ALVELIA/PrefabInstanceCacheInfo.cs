using UnityEngine;

namespace ALVELIA
{
    /// <summary>
    /// Marks an instance as belonging to a pool; destroyed starts true until the pool hands it out.
    /// </summary>
    public class PrefabInstanceCacheInfo : MonoBehaviour {
        public PrefabCacheInfo cacheInfo;
        public bool destroyed = true;
        private void OnDisable() {
            var cacheMgr = SingletonObject<PrefabCacheManager>.Get();
            // Only returns itself to the pool when disabled inside DestroyObject; other disables
            // leave it alone.
            if (cacheMgr != null && cacheMgr.IsDestroyingObject()) {
                cacheInfo.DestroyObject(this);
            }
            return;
        }
    }
}
