// Stand-in for the Unity engine's core: objects, components, the hierarchy, the lifecycle
// (Awake, OnEnable, Start, Update, OnDisable, OnApplicationFocus), coroutines and frames.
// The host (example/ or a test) builds the scene, calls EngineHost.Load, then EngineHost.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal readonly int id = ++nextId;
		internal bool destroyed;
		string objectName = "";
		public virtual string name { get => objectName; set => objectName = value; }

		static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);
		public override bool Equals(object o) => base.Equals(o);
		public override int GetHashCode() => id;

		/// <summary>
		/// Only objects made with Prefab can be copied here, because Instantiate runs the stored
		/// builder, and the generic form casts to GameObject, so a component throws; Unity's
		/// Instantiate clones any object, scene objects and components included.
		/// </summary>
		public static GameObject Instantiate(GameObject prefab) => EngineHost.Instantiate(prefab);
		public static T Instantiate<T>(T original) where T : Object => (T)(Object)EngineHost.Instantiate((GameObject)(Object)original);
		public static void Destroy(Object obj) => EngineHost.Destroy(obj);
		public override string ToString() => name;
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Setting enabled here only holds back Start and Update; unlike Unity, switching it calls
		/// neither OnEnable nor OnDisable.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, live;

		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return StartCoroutine((IEnumerator)m.Invoke(this, null));
		}

		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopAllCoroutines() => EngineHost.StopCoroutines(this);
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waiting;
		internal float until;
		internal int frame;
		internal bool done;
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Func<GameObject> builder;
		public Transform transform { get; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => !destroyed && builder == null && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			// Every object here gets a RectTransform, while in Unity only UI objects have one and
			// others a plain Transform.
			transform = new RectTransform { gameObject = this };
			components.Add(transform);
			EngineHost.objects.Add(this);
		}

		/// <summary>A prefab: an asset, never in the scene; Instantiate runs the builder.</summary>
		public static GameObject Prefab(string name, Func<GameObject> builder)
		{
			GameObject prefab = new GameObject(name) { builder = builder };
			EngineHost.objects.Remove(prefab);
			return prefab;
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			return EngineHost.objects.FirstOrDefault(o => o.activeInHierarchy && o.PathEndsWith(parts));
		}

		internal bool PathEndsWith(string[] parts)
		{
			Transform t = transform;
			for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
			{
				if (t == null || t.name != parts[i])
				{
					return false;
				}
			}
			return true;
		}

		public string path => transform.parent == null ? name : transform.parent.gameObject.path + "/" + name;

		public void SetActive(bool value)
		{
			if (activeSelf != value)
			{
				EngineHost.ChangeActive(this, () => activeSelf = value);
			}
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T { gameObject = this };
			components.Add(c);
			if (c is MonoBehaviour mb)
			{
				EngineHost.Activate(mb);
			}
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component[] GetComponents() => components.ToArray();

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> result = new List<T>();
			Collect(result, includeInactive);
			return result.ToArray();
		}

		void Collect<T>(List<T> result, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			result.AddRange(components.OfType<T>());
			foreach (Transform child in transform.children.ToList())
			{
				child.gameObject.Collect(result, includeInactive);
			}
		}

		/// <summary>
		/// With no method of that name nothing happens here, whereas Unity's SendMessage logs an
		/// error by default when no component receives it.
		/// </summary>
		public void SendMessage(string methodName, object value = null) => EngineHost.Call(this, methodName, value == null ? new object[0] : new[] { value });
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		/// <summary>
		/// worldPositionStays is ignored: there are no positions to keep, only the parent link and
		/// the active-state recheck.
		/// </summary>
		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			EngineHost.ChangeActive(gameObject, () =>
			{
				parent?.children.Remove(this);
				parent = newParent;
				newParent?.children.Add(this);
			});
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t?.children.FirstOrDefault(c => c.name == part);
			}
			return t;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; } = new Vector2(1, 1);
	}

	/// <summary>The host's side of the engine: loading, frames, focus and the lifecycle calls.</summary>
	public static class EngineHost
	{
		internal static List<GameObject> objects = new List<GameObject>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static bool loaded;
		static int building;
		/// <summary>What the stand-ins said a person would see or hear, and errors, in order.</summary>
		public static List<string> said = new List<string>();
		public static List<Exception> errors = new List<Exception>();
		public static int frameCount;

		public static void Say(string line)
		{
			said.Add(line);
			Console.WriteLine(line);
		}

		public static IEnumerable<GameObject> Objects => objects.Where(o => o.activeInHierarchy);

		public static void Reset()
		{
			foreach (GameObject o in objects) o.destroyed = true;
			objects.Clear();
			coroutines.Clear();
			said.Clear();
			errors.Clear();
			loaded = false;
			frameCount = 0;
			Time.time = 0;
			PlayerPrefs.Reload();
			BluetoothLEHardwareInterface.Reset();
			EventSystems.EventSystem.current = new EventSystems.EventSystem();
			Facebook.Unity.FB.Reset();
		}

		public static void Load()
		{
			loaded = true;
			foreach (MonoBehaviour mb in Behaviours())
			{
				Activate(mb);
			}
		}

		static List<MonoBehaviour> Behaviours() => objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>()).OrderBy(b => b.id).ToList();

		internal static void Activate(MonoBehaviour mb)
		{
			bool should = loaded && building == 0 && !mb.destroyed && mb.gameObject.activeInHierarchy;
			if (should && !mb.live)
			{
				mb.live = true;
				if (!mb.awoken)
				{
					mb.awoken = true;
					Invoke(mb, "Awake");
				}
				if (mb.live) Invoke(mb, "OnEnable");
			}
			else if (!should && mb.live)
			{
				mb.live = false;
				Invoke(mb, "OnDisable");
				StopCoroutines(mb);
			}
		}

		internal static void ChangeActive(GameObject root, Action change)
		{
			change();
			foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true).OrderBy(b => b.id).ToList())
			{
				Activate(mb);
			}
		}

		internal static GameObject Instantiate(GameObject prefab)
		{
			building++;
			GameObject copy;
			try { copy = prefab.builder(); }
			finally { building--; }
			ChangeActive(copy, () => { });
			return copy;
		}

		/// <summary>
		/// Destroy acts at once here, running OnDisable and marking the objects dead during the
		/// call, whereas Unity destroys them at the end of the current frame.
		/// </summary>
		internal static void Destroy(Object obj)
		{
			if (obj is GameObject go)
			{
				if (go.destroyed) return;
				List<MonoBehaviour> all = go.GetComponentsInChildren<MonoBehaviour>(true).ToList();
				go.transform.SetParent(null);
				foreach (GameObject o in go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList())
				{
					o.destroyed = true;
					objects.Remove(o);
				}
				foreach (MonoBehaviour mb in all)
				{
					Activate(mb);
					mb.destroyed = true;
				}
			}
			else if (obj is Component c)
			{
				c.gameObject.components.Remove(c);
				if (c is MonoBehaviour mb)
				{
					mb.destroyed = true;
					Activate(mb);
				}
			}
			obj.destroyed = true;
		}

		/// <summary>One frame: Start for what has not started, Update, then the coroutines.</summary>
		public static void Frame(float deltaTime = 1f / 30f)
		{
			frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			List<MonoBehaviour> pending;
			while ((pending = Behaviours().Where(b => b.live && b.enabled && !b.started).ToList()).Count > 0)
			{
				foreach (MonoBehaviour mb in pending)
				{
					mb.started = true;
					Invoke(mb, "Start");
				}
			}
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (mb.live && mb.enabled && mb.started) Invoke(mb, "Update");
			}
			foreach (Coroutine co in coroutines.ToList())
			{
				bool ready = co.waiting switch
				{
					WWW www => www.isDone,
					Coroutine other => other.done,
					WaitForSeconds _ => Time.time >= co.until,
					_ => frameCount > co.frame
				};
				if (ready && !co.done) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		public static void Focus(bool focus)
		{
			foreach (MonoBehaviour mb in Behaviours().Where(b => b.live))
			{
				Call(mb, "OnApplicationFocus", new object[] { focus });
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner)) co.done = true;
		}

		static void Step(Coroutine co)
		{
			try
			{
				while (co.stack.Count > 0)
				{
					IEnumerator top = co.stack.Peek();
					if (!top.MoveNext())
					{
						co.stack.Pop();
						continue;
					}
					object current = top.Current;
					if (current is IEnumerator nested)
					{
						co.stack.Push(nested);
						continue;
					}
					if (current is Coroutine other && other.done) continue;
					co.waiting = current;
					co.frame = frameCount;
					if (current is WaitForSeconds wait) co.until = Time.time + wait.seconds;
					return;
				}
			}
			catch (Exception e)
			{
				Report(e);
			}
			co.done = true;
		}

		static void Invoke(MonoBehaviour mb, string method) => Call(mb, method, new object[0]);

		/// <summary>Calls a method by name, private ones too, as the engine and native messages do.</summary>
		public static object Call(object target, string method, object[] args)
		{
			if (target is GameObject go)
			{
				object result = null;
				foreach (Component c in go.components.ToList()) result = Call(c, method, args) ?? result;
				return result;
			}
			MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
			if (m == null) return null;
			try
			{
				return m.Invoke(target, args) ?? true;
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
				return true;
			}
		}

		static void Report(Exception e)
		{
			errors.Add(e);
			Console.Error.WriteLine("error: " + e);
		}
	}

	public static class Time
	{
		/// <summary>
		/// Time moves only by the deltaTime passed to each Frame call, not with the clock as in
		/// Unity.
		/// </summary>
		public static float deltaTime { get; internal set; } = 1f / 30f;
		public static float time { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine("log: " + message);
	}

	public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer }

	public static class Application
	{
		public static int targetFrameRate { get; set; }
		/// <summary>
		/// Android here whatever the host runs on; Unity reports the platform the player actually
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string persistentDataPath
		{
			get
			{
				// Taken from the APP_DATA variable or a temp folder and created if missing; Unity
				// gives a per-app folder chosen by the platform.
				string path = Environment.GetEnvironmentVariable("APP_DATA");
				path = string.IsNullOrEmpty(path) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "app-data") : path;
				System.IO.Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/');
		/// <summary>
		/// Only prints the address; no browser opens, unlike Unity.
		/// </summary>
		public static void OpenURL(string url) => EngineHost.Say("browser opens " + url);
	}

	public static class Mathf
	{
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Max(float a, float b) => Math.Max(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static int Min(int a, int b) => Math.Min(a, b);
		public static float Abs(float f) => Math.Abs(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
		public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
		public static float MoveTowards(float current, float target, float maxDelta) => Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => new Vector2(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t));
		/// <summary>
		/// Exact comparison here, as for Color below; Unity's Vector2 and Color equality count
		/// nearly equal values as equal.
		/// </summary>
		public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public override string ToString() => $"({x:0.##}, {y:0.##})";
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color black => new Color(0, 0, 0);
		public static Color white => new Color(1, 1, 1);
		public static Color clear => new Color(0, 0, 0, 0);
		public static Color blue => new Color(0, 0, 1);
		public static Color cyan => new Color(0, 1, 1);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f);
		public static Color green => new Color(0, 1, 0);
		public static Color magenta => new Color(1, 0, 1);
		public static Color red => new Color(1, 0, 0);
		public static Color yellow => new Color(1, 0.92f, 0.016f);
		public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
		public static bool operator !=(Color x, Color y) => !(x == y);
		public override string ToString() => FormattableString.Invariant($"RGBA({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})");
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>Named by a using in the app; the app loads no other scene.</summary>
	public static class SceneManager { }
}
