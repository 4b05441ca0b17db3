/*
 * Unity components register themselves as a static instance of T in Awake. They get a one-time
 * Init on the first Get that finds them, and OnDestroy clears the reference again.
 */
using UnityEngine;

public class SingletonBase : MonoBehaviour {
  public bool       __mInited = false;
  public virtual void Init() { }
}

public class SingletonObject<T> : SingletonBase
where T : SingletonBase {
  protected static T instance = null;
  public    static T GetInstance() { return Get(); }
  public    static T Get() {
    // Unity's bool test treats a destroyed object as false; the flag is set before Init, so a Get
    // called from inside Init does not run it again.
    if (instance && (instance.__mInited == false)) {
      instance.__mInited = true;
      instance.Init();
    }
    return instance;
  }
  public static bool CheckInstance() { return instance != null; }
  protected virtual void Awake() {
    if (instance != null) {
      // A second instance is logged but still replaces the first as the stored reference.
      UnityEngine.Debug.LogError("SingletonObject multiple:" + typeof(T).Name);
    }
    instance = this as T;
  }

  protected virtual void OnDestroy() {
    instance = null;
  }
}
