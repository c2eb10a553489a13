// STAND-IN for the Unity engine (UnityEngine). Unity cannot run here, so this file gives only the
// members that the game's scripts call, written from those calls, plus the frame loop (Player) that
// the example and the tests drive with a fixed, simulated time step. It is not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = string.Empty;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o == null); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        /// <summary>Copies a prefab or scene object; references inside the copy point into the copy.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject or a Component can be copied here. Any other Object, such as a
            // ScriptableObject, has no object to clone and throws, whereas Unity copies it.
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = Player.Clone(source, parent);
            if (original is GameObject)
            {
                return copy as T;
            }
            return copy.GetComponent(original.GetType()) as T;
        }

        /// <summary>Destroy takes effect at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Player.destroyQueue.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // A child passed here makes its whole root hierarchy persistent, whereas Unity applies
            // DontDestroyOnLoad only to root objects and only warns for a child.
            GameObject go = target as GameObject ?? (target as Component).gameObject;
            while (go.transform.parent != null)
            {
                go = go.transform.parent.gameObject;
            }
            go.persistent = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Player.objects.ToList())
            {
                if (go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectOfType(typeof(T)) as T; }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool persistent;
        /// <summary>A prefab (an asset) is not in any scene: it never wakes and is never found.</summary>
        internal bool asset;

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!active || destroyed) return false;
                return transform.parent == null ? !asset : transform.parent.gameObject.activeInHierarchy;
            }
        }

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // Every object gets a RectTransform in this stub, even where Unity would give a plain
            // Transform.
            transform = new RectTransform();
            transform.gameObject = this;
            components.Add(transform);
            Player.objects.Add(this);
        }

        /// <summary>Stand-in only: makes a prefab, an object that stays out of the scene.</summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.asset = true;
            return prefab;
        }

        /// <summary>As in Unity, only the thread that runs the frames may call it.</summary>
        public void SetActive(bool value)
        {
            if (Player.mainThread != null && System.Threading.Thread.CurrentThread != Player.mainThread)
            {
                throw new InvalidOperationException("SetActive can only be called from the main thread.");
            }
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            Player.ActiveChanged(this, was);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy && !Player.loading)
            {
                Player.Wake(this);
            }
            return c;
        }

        public static GameObject Find(string name)
        {
            return Player.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public void SendMessage(string methodName)
        {
            // A method that no behaviour has is skipped silently, whereas Unity's SendMessage by
            // default reports an error when nothing receives it.
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
            {
                Player.Call(b, methodName);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }

        public Vector3 position
        {
            // Only offsets are added, and the parents' rotation and scale are ignored, unlike
            // Unity. For example, a parent at (2,0,0) with localScale 2 and a child at local
            // (1,0,0) gives (3,0,0) here, where Unity gives (4,0,0).
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        /// <summary>
        /// worldPositionStays is ignored. localPosition is kept, so the world position moves with
        /// the new parent even when Unity would keep it.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            Player.ActiveChanged(gameObject, was);
        }

        public Transform GetChild(int index) { return children[index]; }

        /// <summary>Finds a child by name or by a '/' path, inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part && !c.destroyed);
                if (current == null) return null;
            }
            return current;
        }

        public Transform FindChild(string path) { return Find(path); }
        public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Math.Max(0, Math.Min(index, parentTransform.children.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Anchors and pivot play no part, so anchoredPosition is simply localPosition, unlike
        /// Unity's RectTransform.
        /// </summary>
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Player.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine((IEnumerator)Player.Call(this, methodName)); }
        public void Invoke(string methodName, float time) { Player.invokes.Add(new Player.Invocation { owner = this, method = methodName, time = Time.time + time }); }
        public void CancelInvoke(string methodName) { Player.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object waitingFor;
        internal float resumeAt;
        internal int startFrame;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>Downloads an address (file or http) in the background; a coroutine may yield it.</summary>
    public class WWW : CustomYieldInstruction
    {
        private readonly System.Threading.Tasks.Task task;
        public byte[] bytes;
        public string error;

        public WWW(string url)
        {
            task = System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    using (System.Net.WebResponse response = System.Net.WebRequest.Create(url).GetResponse())
                    using (MemoryStream memory = new MemoryStream())
                    {
                        response.GetResponseStream().CopyTo(memory);
                        bytes = memory.ToArray();
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            });
        }

        public override bool keepWaiting { get { return !task.IsCompleted; } }
    }

    [Serializable]
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
        public static float Lerp(float a, float b, float t) { t = t < 0 ? 0 : t > 1 ? 1 : t; return a + (b - a) * t; }
        public static float Abs(float f) { return Math.Abs(f); }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed portrait sizes, where Unity reports the actual display.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Tags are ignored: the first active Camera found is returned, whereas Unity's Camera.main
        /// looks for an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }

        /// <summary>An orthographic camera of 10 world units across the screen's height.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // The camera's own position and size are ignored and z passes through unchanged,
            // whereas in Unity z is the distance in front of the camera.
            float unitsPerPixel = 10f / Screen.height;
            return new Vector3((position.x - Screen.width / 2f) * unitsPerPixel, (position.y - Screen.height / 2f) * unitsPerPixel, position.z);
        }
    }

    public class Logger
    {
        public bool logEnabled = true;
    }

    public static class Debug
    {
        public static Logger logger = new Logger();

        /// <summary>The player log: standard error.</summary>
        public static void Log(object message)
        {
            if (logger.logEnabled)
            {
                Console.Error.WriteLine(message);
            }
        }
    }

    public enum SystemLanguage { English, German, Spanish, French, Indonesian, Italian, Portuguese, Russian, SerboCroatian, Turkish, Unknown }

    public static class Application
    {
        public static string bundleIdentifier = "com.storygame.chapters";
        public static List<string> openedURLs = new List<string>();

        public static void OpenURL(string url)
        {
            // The address is only recorded and logged, and nothing is opened, unlike Unity.
            openedURLs.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        public static int loadedLevel { get { return SceneManagement.SceneManager.activeBuildIndex; } }
        public static string loadedLevelName { get { return SceneManagement.SceneManager.activeName; } }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), bundleIdentifier);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>From the environment's LANG, e.g. "de_DE.UTF-8".</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = (Environment.GetEnvironmentVariable("LANG") ?? string.Empty).ToLowerInvariant();
                switch (lang.Length >= 2 ? lang.Substring(0, 2) : lang)
                {
                    case "en": return SystemLanguage.English;
                    case "de": return SystemLanguage.German;
                    case "es": return SystemLanguage.Spanish;
                    case "fr": return SystemLanguage.French;
                    case "id": return SystemLanguage.Indonesian;
                    case "it": return SystemLanguage.Italian;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    case "sr": return SystemLanguage.SerboCroatian;
                    case "tr": return SystemLanguage.Turkish;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
    }

    /// <summary>Kept in memory; Save writes a file under persistentDataPath that the next start reads.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            values[line.Substring(0, tab)] = line.Substring(tab + 1);
                        }
                    }
                }
                return values;
            }
        }

        /// <summary>Stand-in only: forgets the memory copy, as a new start of the app does.</summary>
        public static void Reload() { values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { string v; return Values.TryGetValue(key, out v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
        /// <summary>
        /// Values reach the file only through Save, whereas Unity also writes them when the
        /// application quits.
        /// </summary>
        public static void Save() { File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "\t" + kv.Value)); }
    }

    public class TextAsset : Object
    {
        public string text;
        public TextAsset(string text) { this.text = text; }
    }

    public class Texture : Object { }
    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are dropped, so this Texture2D holds no size or pixels, unlike Unity's.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object { }

    public static class Resources
    {
        /// <summary>Loads a text asset from Resources/ beside the build.</summary>
        public static Object Load(string path)
        {
            // Only text files in a Resources folder beside the build are found, and always as a
            // TextAsset, whereas Unity loads assets of any type from its built Resources.
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (string extension in new[] { ".xml", ".txt", ".bytes", "" })
            {
                string file = Path.Combine(folder, path + extension);
                if (File.Exists(file))
                {
                    return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
                }
            }
            return null;
        }
    }

    public class AudioSource : Behaviour
    {
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only a flag is set and no sound plays. isPlaying stays true until Stop, whereas in Unity
        /// it turns false when a non-looping clip finishes.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    /// <summary>Sends OnBecameVisible/OnBecameInvisible when its object comes on or goes off screen.</summary>
    public class SpriteRenderer : Component
    {
        /// <summary>
        /// Here visible only follows whether the object is active in the hierarchy, whereas Unity
        /// decides it by whether a camera renders the sprite.
        /// </summary>
        internal bool visible;
    }

    /// <summary>Keeps the state played per layer and plays the animation events the scene gives a state.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, string> states = new Dictionary<int, string>();
        internal Dictionary<string, List<KeyValuePair<float, Action>>> events = new Dictionary<string, List<KeyValuePair<float, Action>>>();
        internal List<Player.Invocation> pending = new List<Player.Invocation>();

        /// <summary>Stand-in only: the scene's animation event, called that many seconds into the state.</summary>
        public void AddEvent(string state, float time, Action callback)
        {
            if (!events.ContainsKey(state)) events[state] = new List<KeyValuePair<float, Action>>();
            events[state].Add(new KeyValuePair<float, Action>(time, callback));
        }

        /// <summary>Stand-in only: the state last played on a layer.</summary>
        public string CurrentState(int layer = 0) { string s; return states.TryGetValue(layer, out s) ? s : string.Empty; }

        public void Play(string stateName) { Play(stateName, 0, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            // normalizedTime is ignored, so events always count from the moment of the call, and a
            // negative layer becomes 0.
            layer = Math.Max(layer, 0);
            states[layer] = stateName;
            pending.RemoveAll(p => p.layer == layer);
            if (events.ContainsKey(stateName))
            {
                foreach (KeyValuePair<float, Action> e in events[stateName])
                {
                    pending.Add(new Player.Invocation { time = Time.time + e.Key, action = e.Value, layer = layer });
                }
            }
        }

        /// <summary>
        /// No blend takes place: CrossFade switches at once on layer 0, just like Play.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName, 0, 0f); }
        /// <summary>
        /// Update does nothing here, whereas Unity's Animator.Update advances the animator by
        /// deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        /// <summary>
        /// Parameters and layer weights are not kept, unlike Unity.
        /// </summary>
        public void SetInteger(string name, int value) { }
        public void SetLayerWeight(int layerIndex, float weight) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    /// <summary>
    /// Stand-in only: the player's frame loop. Wakes objects, runs Start and Update, coroutines,
    /// invokes, animation events and visibility, then the deferred destroys, one simulated step a
    /// frame.
    /// </summary>
    public static class Player
    {
        public const float Step = 1f / 30f;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static bool loading;
        internal static System.Threading.Thread mainThread;
        public static int frameCount;
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public Action action;
            public float time;
            public int layer;
        }

        /// <summary>Ends the running app: every object goes, time restarts and PlayerPrefs are read again.</summary>
        public static void Reset()
        {
            mainThread = System.Threading.Thread.CurrentThread;
            foreach (GameObject go in objects.ToList()) DestroyNow(go);
            destroyQueue.Clear();
            coroutines.Clear();
            invokes.Clear();
            Time.time = 0f;
            frameCount = 0;
            PlayerPrefs.Reload();
            SceneManagement.SceneManager.Reset();
        }

        /// <summary>Runs frames for the given simulated seconds.</summary>
        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += Step) Frame();
        }

        /// <summary>Runs frames until the condition holds, at most the given simulated seconds.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            for (float t = 0; t < seconds; t += Step)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        public static void Frame()
        {
            mainThread = System.Threading.Thread.CurrentThread;
            SceneManagement.SceneManager.LoadPending();
            Time.deltaTime = Step;
            Time.time += Step;
            frameCount++;

            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.started && b.awoken && b.enabled && b.gameObject.activeInHierarchy && !b.destroyed)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.started && b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) Call(b, "Update");
            }
            foreach (Invocation i in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (!i.owner.destroyed) Call(i.owner, i.method);
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { coroutines.Remove(c); continue; }
                if (c.startFrame == frameCount) continue;
                // A yielded Coroutine, or any value other than WaitForSeconds or a
                // CustomYieldInstruction, resumes on the next frame here, whereas Unity waits for
                // a yielded Coroutine to finish.
                if (c.waitingFor is WaitForSeconds && Time.time < c.resumeAt) continue;
                if (c.waitingFor is CustomYieldInstruction && ((CustomYieldInstruction)c.waitingFor).keepWaiting) continue;
                Advance(c);
            }
            foreach (Animator a in objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Animator>()).ToList())
            {
                foreach (Invocation e in a.pending.Where(e => e.time <= Time.time).ToList())
                {
                    a.pending.Remove(e);
                    e.action();
                }
            }
            foreach (SpriteRenderer r in objects.ToList().SelectMany(g => g.components.OfType<SpriteRenderer>()).ToList())
            {
                bool visible = r.gameObject.activeInHierarchy;
                if (visible != r.visible)
                {
                    r.visible = visible;
                    r.gameObject.SendMessage(visible ? "OnBecameVisible" : "OnBecameInvisible");
                }
            }
            foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        internal static void DestroyNow(Object o)
        {
            GameObject go = o as GameObject;
            if (go == null)
            {
                o.destroyed = true;
                if (o is Component) ((Component)o).gameObject.components.Remove((Component)o);
                return;
            }
            go.transform.SetParent(null);
            foreach (GameObject g in Hierarchy(go))
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
                objects.Remove(g);
            }
        }

        internal static List<GameObject> Hierarchy(GameObject root)
        {
            List<GameObject> list = new List<GameObject> { root };
            foreach (Transform child in root.transform.children.ToList()) list.AddRange(Hierarchy(child.gameObject));
            return list;
        }

        /// <summary>Awake for every behaviour that has just become active for the first time.</summary>
        internal static void Wake(GameObject root)
        {
            // Only Awake is sent. OnEnable and OnDisable, which Unity sends on activation, are
            // never called in this stub.
            foreach (GameObject g in Hierarchy(root))
            {
                if (!g.activeInHierarchy) continue;
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!b.awoken)
                    {
                        b.awoken = true;
                        Call(b, "Awake");
                    }
                }
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (!wasActive && go.activeInHierarchy && !loading) Wake(go);
        }

        internal static object Call(MonoBehaviour b, string method)
        {
            Type type = b.GetType();
            string key = type.FullName + "." + method;
            MethodInfo info;
            if (!methods.TryGetValue(key, out info))
            {
                for (Type t = type; t != null && info == null; t = t.BaseType)
                {
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = info;
            }
            if (info == null) return null;
            try
            {
                return info.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine, owner = owner, startFrame = frameCount };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        private static void Advance(Coroutine c)
        {
            if (!c.routine.MoveNext())
            {
                coroutines.Remove(c);
                return;
            }
            c.waitingFor = c.routine.Current;
            c.startFrame = frameCount;
            if (c.waitingFor is WaitForSeconds) c.resumeAt = Time.time + ((WaitForSeconds)c.waitingFor).seconds;
        }

        /// <summary>Copies a hierarchy and points the copy's references to objects in the source at their copies.</summary>
        internal static GameObject Clone(GameObject source, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasLoading = loading;
            loading = true;
            GameObject copy = CloneObject(source, map);
            foreach (Object o in map.Values.ToList()) FixReferences(o, map);
            copy.transform.SetParent(parent);
            loading = wasLoading;
            if (copy.activeInHierarchy && !loading) Wake(copy);
            return copy;
        }

        private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                // MemberwiseClone copies every field, private and non-serialized ones included.
                // Collection contents stay shared with the source, apart from the Object lists
                // that FixReferences rebuilds, whereas Unity's Instantiate copies only serialized
                // fields, deeply.
                Component clone = (Component)c.ShallowCopy();
                if (clone is MonoBehaviour) { ((MonoBehaviour)clone).awoken = false; ((MonoBehaviour)clone).started = false; }
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                CloneObject(child.gameObject, map).transform.SetParent(copy.transform);
            }
            return copy;
        }

        private static void FixReferences(Object o, Dictionary<Object, Object> map)
        {
            if (o is GameObject || o is Transform) return;
            for (Type t = o.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(o);
                    Object found;
                    // Arrays are not generic types, so Object arrays keep pointing at the source's
                    // objects here, unlike Unity, which remaps references inside arrays too.
                    if (value is Object && map.TryGetValue((Object)value, out found)) f.SetValue(o, found);
                    else if (value is IList && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                    {
                        IList list = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in (IList)value) list.Add(item is Object && map.ContainsKey((Object)item) ? map[(Object)item] : item);
                        f.SetValue(o, list);
                    }
                    else if (value is Events.UnityEvent) f.SetValue(o, ((Events.UnityEvent)value).CopyFor(map));
                }
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction a in listeners.ToList()) a(); }

        /// <summary>A prefab copy's listeners call the copy's components.</summary>
        internal UnityEvent CopyFor(Dictionary<Object, Object> map)
        {
            UnityEvent copy = (UnityEvent)MemberwiseClone();
            copy.listeners = listeners.Select(a => a.Target is Object && map.ContainsKey((Object)a.Target) ?
                (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), map[(Object)a.Target], a.Method) : a).ToList();
            return copy;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<string, KeyValuePair<int, Action>> scenes = new Dictionary<string, KeyValuePair<int, Action>>();
        private static string pending;
        internal static int activeBuildIndex = -1;
        internal static string activeName = string.Empty;

        /// <summary>Stand-in only: a scene of the build, with its index and the code that builds its objects.</summary>
        public static void Register(string name, int buildIndex, Action build)
        {
            scenes[name] = new KeyValuePair<int, Action>(buildIndex, build);
        }

        /// <summary>The scene is built at the start of the next frame, as Unity loads it.</summary>
        public static void LoadScene(string sceneName) { pending = sceneName; }

        internal static void Reset() { pending = null; activeBuildIndex = -1; activeName = string.Empty; }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            foreach (GameObject go in Player.objects.Where(g => g.transform.parent == null && !g.persistent && !g.asset).ToList())
            {
                Player.DestroyNow(go);
            }
            // Prefabs are destroyed with the scene here, whereas Unity's prefab assets outlive a
            // scene load.
            foreach (GameObject go in Player.objects.Where(g => g.asset).ToList()) Player.DestroyNow(go);
            activeBuildIndex = scenes[name].Key;
            activeName = name;
            List<GameObject> before = Player.objects.ToList();
            Player.loading = true;
            scenes[name].Value();
            Player.loading = false;
            foreach (GameObject go in Player.objects.Except(before).Where(g => g.transform.parent == null).ToList()) Player.Wake(go);
        }
    }
}
