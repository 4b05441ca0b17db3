/*
 * Wraps asynchronous asset loads as CustomYieldInstruction objects so coroutines can yield on
 * them. Each loader starts an async void Load in its constructor, which awaits
 * ResLoader.LoadAssetAsync for its type, stores the result in obj and then sets mLoadFinished, the
 * flag keepWaiting reads. Load runs synchronously up to its first incomplete await, so a load that
 * completes at once finishes inside the constructor. AsyncWaitTaskFinished does the same for any
 * Task, and AsyncSceneLoader is a base whose progress and update members do nothing here.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace ALVELIA
{
    public class AsyncPrefabLoader : CustomYieldInstruction
    {
        public GameObject obj;
        private bool mLoadFinished = false;
        private string mDefaultResName;
        public override bool keepWaiting
        {
            get
            {
                return !mLoadFinished;
            }
        }
    }

    public class AsyncAssetLoader<T> : CustomYieldInstruction where T : UnityEngine.Object
    {
        public T obj;
        private bool mLoadFinished = false;
        public override bool keepWaiting
        {
            get
            {
                return !mLoadFinished;
            }
        }
        public AsyncAssetLoader(string key)
        {
            Load(key);
        }

        /// <summary>
        /// obj is assigned before the flag is set, so a coroutine that resumes after the wait sees
        /// the result.
        /// </summary>
        protected async void Load(string key)
        {
            obj = await ResLoader.LoadAssetAsync<T>(key);
            mLoadFinished = true;

        }
    }
    public class AsyncTextLoader : CustomYieldInstruction
    {
        public TextAsset obj;
        private bool mLoadFinished = false;
        public override bool keepWaiting
        {
            get
            {
                return !mLoadFinished;
            }
        }
        public AsyncTextLoader(string key)
        {
            Load(key);
        }

        protected async void Load(string key)
        {
            obj = await ResLoader.LoadAssetAsync<TextAsset>(key);
            mLoadFinished = true;

        }
    }

    public class AsyncFontLoader : CustomYieldInstruction
    {
        public Font obj;
        private bool mLoadFinished = false;
        public override bool keepWaiting
        {
            get
            {
                return !mLoadFinished;
            }
        }
        public AsyncFontLoader(string key)
        {
            Load(key);
        }
        protected async void Load(string key)
        {
            obj = await ResLoader.LoadAssetAsync<Font>(key);
            mLoadFinished = true;
        }

    }
    public class AsyncMaterialLoader : CustomYieldInstruction
    {
        public Material obj;
        private bool mLoadFinished = false;
        public override bool keepWaiting
        {
            get
            {
                return !mLoadFinished;
            }
        }
        public AsyncMaterialLoader(string key)
        {
            Load(key);
        }
        protected async void Load(string key)
        {
            obj = await ResLoader.LoadAssetAsync<Material>(key);
            mLoadFinished = true;
        }

    }
    public class AsyncTextureLoader : CustomYieldInstruction
    {
        public Texture obj;
        private bool mLoadFinished = false;
        public override bool keepWaiting
        {
            get
            {
                return !mLoadFinished;
            }
        }
        public AsyncTextureLoader(string key)
        {
            // A null or empty key finishes at once with obj left null, without calling ResLoader.
            if (string.IsNullOrEmpty(key))
            {
                mLoadFinished = true;
                return;
            }
            Load(key);
        }
        protected async void Load(string key)
        {
            obj = await ResLoader.LoadAssetAsync<Texture>(key);
            mLoadFinished = true;
        }

    }

    public class AsyncWaitTaskFinished : CustomYieldInstruction
    {
        private bool mLoadFinished = false;
        public override bool keepWaiting
        {
            get
            {
                return !mLoadFinished;
            }
        }
        /// <summary>
        /// If the task faults, the await throws inside async void; the waiter finishes all the same.
        /// </summary>
        public AsyncWaitTaskFinished(Task task)
        {
            Load(task);
        }
        protected async void Load(Task task)
        {
            try
            {
                await task;
            }
            finally
            {
                mLoadFinished = true;
            }
        }

    }

    public class AsyncSceneLoader : CustomYieldInstruction
    {
        /// <summary>
        /// Protected so a derived loader can end the wait; nothing here sets it.
        /// </summary>
        protected bool mLoadFinished = false;
        public override bool keepWaiting
        {
            get
            {
                return !mLoadFinished;
            }
        }
        /// <summary>
        /// The base reports no progress and does nothing on update; derived loaders override these.
        /// </summary>
        public virtual float PercentComplete
        {
            get { return 0; }
        }
        public virtual void Update()
        {
        }
    }

    public class AsyncVideoLoader : CustomYieldInstruction
    {
        public VideoClip obj;
        private bool mLoadFinished = false;
        public override bool keepWaiting
        {
            get
            {
                return !mLoadFinished;
            }
        }
        public AsyncVideoLoader(string key)
        {
            Load(key);
        }
        protected async void Load(string key)
        {
            obj = await ResLoader.LoadAssetAsync<VideoClip>(key);
            mLoadFinished = true;
        }
    }
}
