using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using Object = UnityEngine.Object;

namespace ALVELIA
{
    //始终保留几个预制体实例
    public class PrefabCacheInfo
    {
        public Queue<PrefabInstanceCacheInfo> cacheObjects = new Queue<PrefabInstanceCacheInfo>(32);
        public GameObject prefab;
        private HashSet<PrefabInstanceCacheInfo> mDisableObjectList = new HashSet<PrefabInstanceCacheInfo>();
        public float lastGetTime = 0;

        public void ClearCache()
        {
            foreach (var obj in cacheObjects)
            {
                Object.Destroy(obj.gameObject);
            }
            cacheObjects.Clear();
        }

        public GameObject GetObject(Transform par)
        {
            lastGetTime = Time.realtimeSinceStartup;
            PrefabInstanceCacheInfo info = null;
            if (cacheObjects.Count > 0)
            {
                info = cacheObjects.Dequeue();
            }

            if (info == null)
            {
                var obj = Object.Instantiate(prefab, par);
                info = obj.AddComponent<PrefabInstanceCacheInfo>();
                info.cacheInfo = this;
            }
            else
            {
                // Keeps its local position and scale under par, as a fresh Instantiate does.
                info.transform.SetParent(par, false);
            }
            info.destroyed = false;
            info.gameObject.SetActive(true);
            return info.gameObject;
        }

        public void DestroyObject(PrefabInstanceCacheInfo obj)
        {
            if (obj != null && !obj.destroyed)
            {
                obj.destroyed = true;
                obj.gameObject.SetActive(false);

                mDisableObjectList.Add(obj);
            }
        }

        public void UpdateDisableObject()
        {
            if (mDisableObjectList.Count > 0)
            {
                foreach (var obj in mDisableObjectList)
                {
                    //因为有可能在DestroyObject动态设置了true，这里不能简单的循环判false
                    if (obj != null)
                    {
                        obj.transform.SetParent(null, false);
                        cacheObjects.Enqueue(obj);
                    }
                }
                mDisableObjectList.Clear();
            }
        }

        #region 纹理资源相关
#if UNITY_EDITOR
        public static string GetAssetPath(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            string[] guids = AssetDatabase.FindAssets(key);
            for (int i = 0; i < guids.Length; i++)
            {
                string guid = guids[i];
                string path = AssetDatabase.GUIDToAssetPath(guid);

                path = path.Replace("Assets/Resources/", "");
                path = path.Replace(".jpg", "");

                path = path.Replace(".png", "");
                path = path.Replace(".mp4", "");
                path = path.Replace(".prefab", "");
                if (path.EndsWith(key))
                {
                    return path;
                }
            }

            return null;
        }
#endif
        #endregion
    }
}
