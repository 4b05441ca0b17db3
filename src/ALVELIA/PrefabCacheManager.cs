/*
 * Pools scene objects per prefab and defers destruction to the end of the frame. Instantiate and
 * DestroyObject both branch on the "Uncache" tag. Tagged objects are created directly, and when
 * destroyed they are deactivated and queued for Destroy in LateUpdate. Other prefabs go through a
 * PrefabCacheInfo created lazily for each prefab. A destroyed pooled instance is handed back to
 * its PrefabCacheInfo, and that pool is queued so LateUpdate calls UpdateDisableObject on it. A
 * depth counter marks when a DestroyObject call is in progress.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ALVELIA
{

    public class PrefabCacheManager : SingletonObject<PrefabCacheManager> {

        /// <summary>
        /// Keyed by prefab reference; an entry is created on the first Instantiate of that prefab
        /// and kept until OnDestroy.
        /// </summary>
        Dictionary<GameObject, PrefabCacheInfo> mPrefabCacheInfos = new Dictionary<GameObject, PrefabCacheInfo>(256);
        const string UNCACHE_TAG = "Uncache";
        List<GameObject> mDestroyingUncacheObjectList = new List<GameObject>();
        /// <summary>
        /// A set, so a pool that receives several instances in one frame gets UpdateDisableObject
        /// only once in LateUpdate.
        /// </summary>
        HashSet<PrefabCacheInfo> mDestroyingCacheList = new HashSet<PrefabCacheInfo>();
        /// <summary>
        /// Nesting depth of DestroyObject; a value above zero means a destroy is in progress, and
        /// IsDestroyingObject reads it.
        /// </summary>
        int mDestroyingStack = 0;


        protected override void OnDestroy() {
            mPrefabCacheInfos.Clear();
            mDestroyingUncacheObjectList.Clear();
            mDestroyingCacheList.Clear();
            base.OnDestroy();
        }

        private void LateUpdate() {
            if (mDestroyingCacheList.Count > 0) {
                foreach(var cacheInfo in mDestroyingCacheList) {
                    cacheInfo.UpdateDisableObject();
                }
                mDestroyingCacheList.Clear();
            }

            if (mDestroyingUncacheObjectList.Count > 0) {
                foreach(var go in mDestroyingUncacheObjectList) {
                    Destroy(go);
                }
                mDestroyingUncacheObjectList.Clear();
            }
        }

        public GameObject Instantiate(GameObject prefab, Transform par) {
            if (prefab == null) {
                return null;
            }
            if (prefab.CompareTag(UNCACHE_TAG)) {
                return InstantiateFromUncache(prefab, par);
            }
            else {
                return InstantiateFromCache(prefab, par);
            }
        }

        private GameObject InstantiateFromUncache(GameObject prefab, Transform par) {
            var go = Object.Instantiate(prefab, par);
            return go;
        }

        private GameObject InstantiateFromCache(GameObject prefab, Transform par) {
            PrefabCacheInfo cacheInfo = GetCacheInfo(prefab);
            return cacheInfo.GetObject(par);
        }

        public void DestroyObject(GameObject obj) {
            if (obj == null) {
                return;
            }
            // Incremented before the tag branch so that nested DestroyObject calls made while this
            // one runs see IsDestroyingObject as true.
            mDestroyingStack++;
            if (obj.CompareTag(UNCACHE_TAG)) {
                DestroyUncacheObject(obj);
            }
            else {
                DestroyObjectFromCache(obj);
            }
            mDestroyingStack--;
        }
        private void DestroyUncacheObject(GameObject obj) {
            obj.SetActive(false);
            mDestroyingUncacheObjectList.Add(obj);
        }

        private void DestroyObjectFromCache(GameObject obj) {
            // An object without the instance component has no pool to return to, so it is
            // deactivated and destroyed right away instead.
            if (obj.TryGetComponent<PrefabInstanceCacheInfo>(out var cachedInfo) == false) {
                obj.SetActive(false);
                Destroy(obj);
                return;
            }
            cachedInfo.cacheInfo.DestroyObject(cachedInfo);
            mDestroyingCacheList.Add(cachedInfo.cacheInfo);
        }

        private PrefabCacheInfo GetCacheInfo(GameObject prefab) {
            PrefabCacheInfo cacheInfo = null;
            if (mPrefabCacheInfos.TryGetValue(prefab, out cacheInfo)) {
                return cacheInfo;
            }
            cacheInfo = new PrefabCacheInfo();
            cacheInfo.prefab = prefab;
            mPrefabCacheInfos[prefab] = cacheInfo;
            return cacheInfo;
        }

        public bool IsDestroyingObject()
        {
            return mDestroyingStack > 0;
        }
    }
}
