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
            // Only returns itself to the pool when disabled inside DestroyObject, such as with a
            // pooled parent, through the manager so its pool is registered for LateUpdate; other
            // disables leave it alone.
            if (cacheMgr != null && cacheMgr.IsDestroyingObject()) {
                cacheMgr.DestroyObject(gameObject);
            }
            return;
        }
    }
}
