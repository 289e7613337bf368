// Stand-in for the Unity engine: only the types and members this project calls, behaving as Unity
// does for those calls. There is no player: the host runs each frame with EngineLoop.Frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SkiaSharp;
using UnityEngine.Networking;

namespace UnityEngine
{
    public enum HideFlags { None, DontSave }

#pragma warning disable 660, 661
    public class Object
    {
        /// <summary>
        /// Here a component's name is its own field, null unless set; in Unity a component's name
        /// is its game object's name.
        /// </summary>
        public string name;
        public HideFlags hideFlags;
        internal bool mDestroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.mDestroyed; }
        public static bool operator ==(Object a, Object b) { return a ? ReferenceEquals(a, b) : !b; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        // Destroyed at the end of the frame.
        public static void Destroy(Object o) { EngineLoop.sPendingDestroy.Add(o); }
        public static void DestroyObject(Object o) { Destroy(o); }
        // There is one scene and it is never unloaded.
        public static void DontDestroyOnLoad(Object o) { }

        /// <summary>
        /// Unity's Instantiate copies each component's field values and appends "(Clone)" to the
        /// copy's name; this stub adds new, default components of the same types and keeps the
        /// name.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject clone = new GameObject(original.name);
            clone.transform.parent = parent;
            foreach (Component c in original.mComponents.Skip(1)) clone.AddComponent(c.GetType());
            foreach (Transform child in original.transform) Instantiate(child.gameObject, clone.transform);
            return clone;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> mComponents = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent(typeof(Transform));
        }

        public Transform transform { get { return (Transform)mComponents[0]; } }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public T GetComponent<T>() { return mComponents.OfType<T>().FirstOrDefault(); }

        internal IEnumerable<Object> SelfAndBelow()
        {
            return new Object[] { this }.Concat(mComponents).Concat(transform.Cast<Transform>().SelectMany(t => t.gameObject.SelfAndBelow()));
        }

        /// <summary>
        /// Only Awake runs here; Unity also calls OnEnable at once and Start before the first
        /// Update, and this stub calls neither Start nor Update.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            mComponents.Add(c);
            c.SendMessage("Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        // Calls the method of that name on this component, private ones included.
        internal void SendMessage(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) m.Invoke(this, null);
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform mParent;
        List<Transform> mChildren = new List<Transform>();
        /// <summary>
        /// A plain field here; in Unity, position is the world position derived from the parent
        /// chain.
        /// </summary>
        public Vector3 position;

        public Transform parent
        {
            get { return mParent; }
            set
            {
                if (!ReferenceEquals(mParent, null)) mParent.mChildren.Remove(this);
                mParent = value;
                if (!ReferenceEquals(value, null)) value.mChildren.Add(this);
            }
        }

        public int childCount { get { return mChildren.Count; } }
        public Transform GetChild(int index) { return mChildren[index]; }
        public IEnumerator GetEnumerator() { return mChildren.GetEnumerator(); }
    }

    public class RectTransform : Transform { }
    public class CanvasRenderer : Component { }

    public sealed class Coroutine
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoutine;
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class MonoBehaviour : Component
    {
        // Runs to the first yield now, then a step each frame; a yielded CustomYieldInstruction
        // holds it while keepWaiting.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { mOwner = this, mRoutine = routine };
            if (routine.MoveNext()) EngineLoop.sCoroutines.Add(coroutine);
            return coroutine;
        }

        public void Invoke(string methodName, float time)
        {
            StartCoroutine(InvokeWhenDue(methodName, EngineLoop.sTime + time));
        }

        IEnumerator InvokeWhenDue(string methodName, double due)
        {
            while (EngineLoop.sTime < due) yield return null;
            SendMessage(methodName);
        }
    }

    public static class EngineLoop
    {
        internal static double sTime;
        internal static List<Coroutine> sCoroutines = new List<Coroutine>();
        internal static List<Object> sPendingDestroy = new List<Object>();
        static MainThreadContext sMainThread = new MainThreadContext();

        // Advances game time and runs one frame: coroutines and due invokes, callbacks posted to the
        // main thread, then the objects destroyed during the frame.
        public static void Frame(float seconds)
        {
            SynchronizationContext.SetSynchronizationContext(sMainThread);
            sTime += seconds;
            foreach (Coroutine c in sCoroutines.ToArray())
            {
                CustomYieldInstruction wait = c.mRoutine.Current as CustomYieldInstruction;
                if (c.mOwner && (wait == null || !wait.keepWaiting) && !c.mRoutine.MoveNext()) sCoroutines.Remove(c);
            }
            sMainThread.Run();
            for (int i = 0; i < sPendingDestroy.Count; i++) DestroyNow(sPendingDestroy[i]);
            sPendingDestroy.Clear();
            sCoroutines.RemoveAll(c => !c.mOwner);
        }

        // OnDestroy runs on every behaviour below the object before any of them turns null.
        static void DestroyNow(Object o)
        {
            if (!o) return;
            GameObject go = o as GameObject;
            List<Object> dying = go != null ? go.SelfAndBelow().ToList() : new List<Object> { o };
            if (go != null) go.transform.parent = null;
            foreach (MonoBehaviour behaviour in dying.OfType<MonoBehaviour>())
            {
                behaviour.SendMessage("OnDestroy");
            }
            dying.ForEach(d => d.mDestroyed = true);
        }

        class MainThreadContext : SynchronizationContext
        {
            ConcurrentQueue<Action> mPosted = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback d, object state) { mPosted.Enqueue(() => d(state)); }

            internal void Run()
            {
                Action posted;
                while (mPosted.TryDequeue(out posted)) posted();
            }
        }
    }

    public static class Resources
    {
        // Builds Resources/path.prefab beside the build output: a line an object, "Name: Full.Type.Name, ...",
        // indented four spaces under its parent.
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
            List<Transform> parents = new List<Transform>();
            // A missing prefab file throws here, while Unity's Resources.Load returns null for a
            // path it cannot find.
            foreach (string line in File.ReadAllLines(file))
            {
                int depth = (line.Length - line.TrimStart().Length) / 4;
                string[] parts = line.Trim().Split(':');
                GameObject go = new GameObject(parts[0]);
                if (depth > 0) go.transform.parent = parents[depth - 1];
                parents.RemoveRange(depth, parents.Count - depth);
                parents.Add(go.transform);
                foreach (string type in parts[1].Split(',').Select(t => t.Trim()).Where(t => t != ""))
                {
                    go.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(type)).First(t => t != null));
                }
            }
            return parents[0].gameObject as T;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English }

    public static class Application
    {
        /// <summary>
        /// persistentDataPath and systemLanguage are settable fields here; in Unity both are
        /// read-only properties set by the player.
        /// </summary>
        public static string persistentDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public static SystemLanguage systemLanguage = SystemLanguage.English;

        // No browser here: prints the URL.
        public static void OpenURL(string url) { Console.WriteLine("Application.OpenURL " + url); }
    }

    public static class Random
    {
        static System.Random sRandom = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) { return sRandom.Next(minInclusive, maxExclusive); }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color green { get { return new Color(0, 1, 0, 1); } }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Decodes a PNG, JPG or GIF with SkiaSharp and takes its size.
        public bool LoadImage(byte[] data)
        {
            using (SKBitmap bitmap = SKBitmap.Decode(data))
            {
                if (bitmap == null) return false;
                width = bitmap.Width;
                height = bitmap.Height;
                return true;
            }
        }
    }

    public class WWW : CustomYieldInstruction
    {
        UnityWebRequest mRequest = null;

        public WWW(string url)
        {
            mRequest = UnityWebRequest.Get(url);
            mRequest.SendWebRequest();
        }

        public override bool keepWaiting { get { return !mRequest.isDone; } }
        public string error { get { return mRequest.error; } }
        public byte[] bytes { get { return mRequest.downloadHandler.data; } }
        public string text { get { return mRequest.downloadHandler.text; } }

        public Texture2D texture
        {
            get
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(bytes);
                return texture;
            }
        }
    }

    // Stand-in for the renderer: prints each draw.
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { Draw("DrawSphere", center, radius); }
        public static void DrawWireSphere(Vector3 center, float radius) { Draw("DrawWireSphere", center, radius); }
        static void Draw(string shape, Vector3 center, float radius) { Console.WriteLine("Gizmos." + shape + " " + center + " radius " + radius + " " + color); }
    }

    // Stand-in for the Android activity that hosts the game: prints the call.
    public class AndroidJavaClass
    {
        string mClassName;
        public AndroidJavaClass(string className) { mClassName = className; }
        public void CallStatic(string methodName, params object[] args) { Console.WriteLine(mClassName + "." + methodName + "(" + string.Join(", ", args) + ")"); }
    }
}
