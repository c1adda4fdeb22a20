// Stand-in for the Unity engine, not the engine: only the members that the project, its example
// and its tests call, so the scripts build and run with the .NET SDK. The host (example/, tests/)
// plays the engine's part: it builds GameObjects, sets Application.isPlaying and calls
// Engine.RunFrame once per frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine types this project calls. GameObject.live is the state they all share:
    /// Transform.Find, a scene's root objects and Engine.RunFrame read it, and destroying an object
    /// removes it. Scripts get their messages from AddComponent, SetActive, Destroy and the frame
    /// loop.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, DontSaveInEditor = 4, DontSaveInBuild = 16 }

    public enum TextureFormat { RGBA32 = 4 }

    public enum SpriteMeshType { FullRect, Tight }

    public enum SpriteAlignment { Center }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    public class Object
    {
        private bool mDestroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        /// <summary>A destroyed object compares equal to null, as the engine's do.</summary>
        internal virtual bool alive => !mDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || !a.alive, bNull = (object)b == null || !b.alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => obj != null;

        /// <summary>Destroys at once (the engine waits for the end of the frame).</summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                obj.OnDestroyed();
            }
        }

        internal virtual void OnDestroyed()
        {
            mDestroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // Copies only this one object, shallowly; Unity's Instantiate copies the whole
            // GameObject with its children and components, and a component copied here keeps the
            // original's gameObject.
            var copy = (T)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            copy.OnCloned();
            return copy;
        }

        internal virtual void OnCloned()
        {
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override bool alive => base.alive && gameObject.alive;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Transform parent { get; set; }

        public Transform Find(string childName)
        {
            // Matches only a direct child's exact name; Unity's Find also takes a slash-separated
            // path to deeper children.
            return GameObject.live.FirstOrDefault(g => g.transform.parent == this && g.name == childName)?.transform;
        }
    }

    public class Behaviour : Component
    {
        private bool mEnabled = true;
        internal bool awoken;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                bool changed = mEnabled != value;
                mEnabled = value;
                if (changed && awoken && gameObject.activeSelf)
                {
                    Send(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        /// <summary>Calls the engine message of that name, private ones too, when the script has it.</summary>
        internal void Send(string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = GetType(); type != typeof(Behaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, flags, Type.EmptyTypes);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(this, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        // The engine logs a script's exception and goes on.
                        Debug.LogError(e.InnerException);
                    }
                    return;
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield at once; Engine.RunFrame resumes it.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(this, routine);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Only constructs the object; Unity also sends Awake and OnEnable to a new
            // ScriptableObject.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public sealed class GameObject : Object
    {
        /// <summary>Every live GameObject: the one active scene.</summary>
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            activeSelf = true;
            transform = AddComponent<Transform>();
            live.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; }

        /// <summary>Awake and OnEnable reach a script at once on an active GameObject, else at SetActive(true).</summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (activeSelf && component is Behaviour behaviour)
            {
                Wake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Only this GameObject's own scripts get messages; in Unity its children's scripts are
        /// also enabled or disabled with it.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            activeSelf = value;
            foreach (var behaviour in components.OfType<Behaviour>().ToList())
            {
                if (value && !behaviour.awoken)
                {
                    Wake(behaviour);
                }
                else if (behaviour.enabled && behaviour.awoken)
                {
                    behaviour.Send(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        private static void Wake(Behaviour behaviour)
        {
            behaviour.awoken = true;
            behaviour.Send("Awake");
            if (behaviour.enabled)
            {
                behaviour.Send("OnEnable");
            }
        }

        /// <summary>Children go first; each awoken script gets OnDisable (when it was enabled) and OnDestroy.</summary>
        internal override void OnDestroyed()
        {
            foreach (var child in live.Where(g => g.transform.parent == transform).ToList())
            {
                child.OnDestroyed();
            }
            foreach (var behaviour in components.OfType<Behaviour>().Where(b => b.awoken).ToList())
            {
                if (activeSelf && behaviour.enabled)
                {
                    behaviour.Send("OnDisable");
                }
                behaviour.Send("OnDestroy");
            }
            live.Remove(this);
            base.OnDestroyed();
        }
    }

    /// <summary>The stand-in's own: the engine's frame loop, which the host calls once per frame.</summary>
    public static class Engine
    {
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, float resumeAt)> mRoutines = new List<(MonoBehaviour, IEnumerator, float)>();

        /// <summary>Game time in seconds: the sum of every frame's seconds.</summary>
        private static float time;

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                mRoutines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
        }

        /// <summary>Sends Update to each enabled script of each active GameObject, then resumes each
        /// coroutine whose wait has passed; a destroyed script's coroutines end.</summary>
        public static void RunFrame(float seconds)
        {
            time += seconds;
            var scripts = GameObject.live.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            // Checked as each script's turn comes, so one destroyed earlier in this frame is passed over.
            foreach (var script in scripts.Where(s => s && s.awoken && s.enabled))
            {
                script.Send("Update");
            }
            foreach (var entry in mRoutines.ToList())
            {
                if (!entry.owner || entry.resumeAt <= time)
                {
                    mRoutines.Remove(entry);
                    if (entry.owner)
                    {
                        Resume(entry.owner, entry.routine);
                    }
                }
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] mPixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            // The format and mipChain are ignored: the pixels are always stored as Color32.
            this.width = width;
            this.height = height;
            mPixels = new Color32[width * height];
        }

        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4, TextureFormat.RGBA32, false)
        {
            name = "UnityWhite",
            mPixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray()
        };

        /// <summary>Decodes PNG or JPEG bytes; the size comes from the file, the bottom row first.
        /// False, and the texture unchanged, for bytes it cannot decode.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // markNonReadable is ignored here, so GetPixels32 still works afterwards; in Unity
            // true drops the CPU-side copy of the pixels.
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            mPixels = new Color32[width * height];
            for (int i = 0; i < mPixels.Length; i++)
            {
                int at = ((height - 1 - i / width) * width + i % width) * 4;
                mPixels[i] = new Color32(image.Data[at], image.Data[at + 1], image.Data[at + 2], image.Data[at + 3]);
            }
            return true;
        }

        public void SetPixels32(Color32[] colors)
        {
            mPixels = (Color32[])colors.Clone();
        }

        public Color32[] GetPixels32() => (Color32[])mPixels.Clone();

        /// <summary>
        /// Does nothing here; Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's corner, as the engine gives it.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border = default)
        {
            // extrude and meshType are ignored.
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border
            };
        }
    }

    public class Material : Object
    {
        private Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetTexture(string propertyName, Texture value)
        {
            mTextures[propertyName] = value;
        }

        public Texture GetTexture(string propertyName)
        {
            return mTextures.TryGetValue(propertyName, out var texture) ? texture : null;
        }

        internal override void OnCloned()
        {
            mTextures = new Dictionary<string, Texture>(mTextures);
        }
    }

    public class MeshRenderer : Component
    {
        public Material[] sharedMaterials { get; set; }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        // Each edge setter keeps the opposite edge where it is.
        public float xMin { get { return x; } set { width += x - value; x = value; } }
        public float xMax { get { return x + width; } set { width = value - x; } }
        public float yMin { get { return y; } set { height += y - value; y = value; } }
        public float yMax { get { return y + height; } set { height = value - y; } }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 one => new Vector2(1, 1);

        public static Vector2 operator *(Vector2 v, float d) => new Vector2(v.x * d, v.y * d);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        /// <summary>
        /// The context is ignored; Unity uses it to point at the object in the editor.
        /// </summary>
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>Set by the host: true in play mode, false in edit mode.</summary>
        public static bool isPlaying { get; set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Does nothing and returns nothing; Unity unloads unreferenced assets and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }

        /// <summary>Reads the file at the path, relative to the working folder, as a TextAsset;
        /// null when there is none.</summary>
        public static T Load<T>(string path) where T : Object
        {
            // Only a TextAsset is ever built, so any other T gives null; Unity searches the
            // Resources folders by a path without extension.
            return File.Exists(path) ? new TextAsset(File.ReadAllBytes(path)) { name = Path.GetFileNameWithoutExtension(path) } as T : null;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Component
    {
        public Texture texture { get; set; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>A texture's width × height × 4 bytes; 0 for anything else.</summary>
        public static long GetRuntimeMemorySizeLong(Object obj) => obj is Texture texture ? 4L * texture.width * texture.height : 0;

        /// <summary>
        /// Counts the .NET managed heap, not the engine's native allocations that Unity reports.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects() => GameObject.live.Where(g => g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
