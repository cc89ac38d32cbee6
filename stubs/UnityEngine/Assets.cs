// Stand-ins for Unity's assets and devices: art is not written here, so Resources gives a blank
// placeholder for art types (Sprite, Texture, AudioClip) and null where no asset exists unless the
// host has added one; Camera, Canvas, Animator and AudioSource are plain holders (nothing is drawn
// or played); there is no Android here, so the Java bridge does nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class AudioClip : Object { }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public byte[] bytes { get; private set; }
        public Texture2D(int width, int height) { }
        public bool LoadImage(byte[] data)
        {
            bytes = data;
            return data != null && data.Length > 0;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Type[] art = { typeof(Sprite), typeof(Texture), typeof(Texture2D), typeof(AudioClip) };

        /// <summary>
        /// For the host: makes an asset loadable under path. A GameObject becomes a prefab: it
        /// leaves the scenes, so only its clones take part in the game.
        /// </summary>
        public static void Add(string path, Object asset)
        {
            assets[path] = asset;
            if (asset is GameObject go) foreach (var t in go.GetComponentsInChildren<Transform>(true)) Engine.Unregister(t.gameObject);
        }

        public static T Load<T>(string path) where T : Object
        {
            if (assets.TryGetValue(path, out var asset))
                return asset as T ?? (asset as GameObject)?.GetComponent<T>();
            if (art.Contains(typeof(T)))
                return (T)Activator.CreateInstance(typeof(T), typeof(T) == typeof(Texture2D) ? new object[] { 1, 1 } : new object[0]);
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return assets.Where(a => a.Key.StartsWith(path + "/")).Select(a => a.Value).OfType<T>().ToArray();
        }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class Canvas : Behaviour { }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName) { return 0; }
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get { return false; } }
        public void Play() { }
    }

    public class ScriptableObject : Object { }

    public class RuntimeAnimatorController : Object
    {
        public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];
    }

    public struct AnimatorStateInfo { }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, int> integers = new Dictionary<string, int>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            return runtimeAnimatorController == null ? new T[0] : runtimeAnimatorController.behaviours.OfType<T>().ToArray();
        }
        public void SetInteger(string name, int value) { integers[name] = value; }
        public void SetTrigger(string name) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
