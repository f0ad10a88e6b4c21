// Stand-in for the Unity engine: only what the game's scripts call, and what the host (example/Player) needs
// to run them. Not Unity: the host builds the scenes, and frames run on a game clock that the host advances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public static void Destroy(Object obj) { Engine.destroyed.Add(obj); }

		public static GameObject Instantiate(GameObject original) { return Engine.Instantiate(original, null); }

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) { return Instantiate(original, position, rotation, null); }

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
		{
			var clone = Engine.Instantiate(original, parent);
			clone.transform.position = position;
			return clone;
		}
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public bool activeSelf = true;
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal bool gone;

		public GameObject(string name)
		{
			this.name = name;
			// Every object here gets a RectTransform, so casting its transform to RectTransform
			// always works; in Unity a new GameObject gets a plain Transform.
			transform = AddComponent<RectTransform>();
			Engine.roots.Add(transform);
		}

		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component, new() { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

		public T GetComponentInChildren<T>() { return Engine.Tree(this).SelectMany(g => g.components.OfType<T>()).FirstOrDefault(); }

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return Engine.Scene().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }

		internal GameObject Copy()
		{
			var copy = (GameObject)MemberwiseClone();
			copy.name = name + "(Clone)";
			copy.components = components.Select(c => c.Copy(copy)).ToList();
			copy.transform = (Transform)copy.components[components.IndexOf(transform)];
			copy.transform.parent = null;
			copy.transform.children = new List<Transform>();
			foreach (var child in transform.children)
			{
				var childCopy = child.gameObject.Copy();
				childCopy.name = child.gameObject.name;
				childCopy.transform.parent = copy.transform;
				copy.transform.children.Add(childCopy.transform);
			}
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform { get { return gameObject.transform; } }

		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

		internal Component Copy(GameObject owner)
		{
			// Fields are copied as they are, so a reference to an object inside the original still
			// points into the original. Unity's Instantiate instead points such references at the
			// matching parts of the clone.
			var copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			if (copy is MonoBehaviour behaviour)
				behaviour.started = false;
			return copy;
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public void StartCoroutine(IEnumerator routine) { Engine.StartCoroutine(this, routine); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, next = Engine.time + time, rate = repeatRate });
		}

		public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == this); }
	}

	public class Transform : Component, IEnumerable
	{
		public Transform parent { get; internal set; }
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;

		public Vector3 position
		{
			// Only the parents' offsets are added; rotation and scale, which Unity applies, play
			// no part.
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public void SetParent(Transform newParent)
		{
			var world = position;
			if (parent == null) Engine.roots.Remove(this); else parent.children.Remove(this);
			parent = newParent;
			if (parent == null) Engine.roots.Add(this); else parent.children.Add(this);
			position = world;
		}

		public Transform Find(string path)
		{
			var found = this;
			foreach (var part in path.Split('/'))
				found = found?.children.FirstOrDefault(c => c.gameObject.name == part);
			return found;
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}

	public record struct Vector2(float x, float y);

	public record struct Vector3(float x, float y, float z)
	{
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
	}

	public struct Quaternion
	{
		public static Quaternion identity { get { return new Quaternion(); } }
	}

	public record struct Color(float r, float g, float b, float a)
	{
		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1); } }
		public static Color gray { get { return grey; } }
	}

	public static class ColorUtility
	{
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color();
			// Only the seven-character #RRGGBB form parses here; Unity also accepts #RGB, #RGBA,
			// #RRGGBBAA and color names.
			if (htmlString.Length != 7 || !int.TryParse(htmlString.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out int rgb))
				return false;
			color = new Color((rgb >> 16) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f, 1);
			return true;
		}
	}

	public static class Mathf
	{
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Log10(float f) { return (float)Math.Log10(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
	}

	public static class Time
	{
		/// <summary>
		/// A fixed 0.02 s every frame, whereas Unity's deltaTime is the real length of the last
		/// frame.
		/// </summary>
		public static float deltaTime { get { return Engine.FrameTime; } }
		public static float fixedDeltaTime { get { return Engine.FrameTime; } }
	}

	public enum KeyCode { Escape }

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			// Only a .txt file in a Resources folder beside the program loads, and always as a
			// TextAsset; Unity loads any asset type from its built resources.
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file) } : null;
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, object>();
					if (File.Exists(FilePath))
						foreach (var pref in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
							prefs[pref.Key] = pref.Value.ValueKind == JsonValueKind.Number ? pref.Value.GetInt32() : pref.Value.GetString();
				}
				return prefs;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) { return Prefs.TryGetValue(key, out var value) && value is int i ? i : defaultValue; }

		public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out var value) && value is string s ? s : defaultValue; }

		public static void SetInt(string key, int value) { Prefs[key] = value; }

		public static void SetString(string key, string value) { Prefs[key] = value; }

		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }

		internal static void Forget() { prefs = null; }
	}

	public enum RuntimePlatform { Android, IPhonePlayer }

	public enum UserAuthorization { Microphone }

	public static class Application
	{
		public static string persistentDataPath { get { return Engine.dataPath; } }

		/// <summary>
		/// A fixed value: always Android here.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		/// <summary>
		/// Only reports the address; nothing is opened, unlike Unity.
		/// </summary>
		public static void OpenURL(string url) { Engine.Report("opened " + url); }

		public static void Quit() { Engine.quit = true; }

		/// <summary>
		/// Already done here, and HasUserAuthorization always grants it, whereas Unity may ask the
		/// user.
		/// </summary>
		public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { return new AsyncOperation(); }

		public static bool HasUserAuthorization(UserAuthorization mode) { return true; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
		}
	}

	public static class Screen
	{
		public static int sleepTimeout;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public class Camera : Component
	{
		public float aspect;

		public static Camera main { get { return GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>(); } }
	}

	public class Sprite : Object { }

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
	}

	public class Collider2D : Component { }

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size;
		public Vector2 offset;
	}

	public class RequireComponent : Attribute
	{
		/// <summary>
		/// The type is ignored: adding a script here does not add the component it asks for, as
		/// Unity does.
		/// </summary>
		public RequireComponent(Type type) { }
	}

	public class AsyncOperation
	{
		public bool isDone = true;
	}

	public class WaitForEndOfFrame { }

	// The host's side: the scene, the game clock and its frames.
	public static class Engine
	{
		public const float FrameTime = 0.02f;
		public static double time;
		public static string sceneName, dataPath;
		public static bool quit;
		public static TextWriter output = Console.Out;
		public static Func<string, bool> buildScene;
		internal static List<Transform> roots = new List<Transform>();
		internal static List<Object> destroyed = new List<Object>();
		internal static List<Invocation> invokes = new List<Invocation>();
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static List<Routine> routines = new List<Routine>();
		static HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();
		static string nextScene;
		static int frame;
		static double fixedTime;

		internal class Invocation { public MonoBehaviour owner; public string method; public double next; public float rate; }

		class Routine { public MonoBehaviour owner; public Stack<IEnumerator> stack = new Stack<IEnumerator>(); public object wait; public int frame; }

		// Starts anew: a new clock and scene, and the data folder that PERSISTENT_DATA_PATH names.
		public static void Reset(Func<string, bool> sceneBuilder, TextWriter writer)
		{
			buildScene = sceneBuilder;
			output = writer;
			time = fixedTime = 0;
			frame = 0;
			quit = false;
			roots.Clear(); destroyed.Clear(); invokes.Clear(); routines.Clear(); touching.Clear(); keysDown.Clear();
			nextScene = null;
			dataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "harmonica");
			Directory.CreateDirectory(dataPath);
			PlayerPrefs.Forget();
			Sound.Reset();
		}

		public static void Report(string what) { output.WriteLine("[" + what + "]"); }

		public static void KeyDown(KeyCode key) { keysDown.Add(key); }

		// Loads a scene at once: the host builds it, then every script's Awake runs.
		public static void LoadScene(string name)
		{
			roots.Clear(); invokes.Clear(); routines.Clear(); touching.Clear();
			sceneName = name;
			if (!buildScene(name))
				Report("scene " + name + " cannot be built");
			foreach (var behaviour in Behaviours(Scene()))
				Call(behaviour, "Awake");
		}

		// Keeps an object out of the scene, to be cloned by Instantiate.
		public static GameObject Prefab(GameObject gameObject)
		{
			roots.Remove(gameObject.transform);
			return gameObject;
		}

		internal static GameObject Instantiate(GameObject original, Transform parent)
		{
			var clone = original.Copy();
			var world = original.transform.position;
			roots.Add(clone.transform);
			clone.transform.SetParent(parent);
			clone.transform.position = world;
			foreach (var behaviour in Behaviours(Tree(clone)))
				Call(behaviour, "Awake");
			return clone;
		}

		public static IEnumerable<GameObject> Tree(GameObject root)
		{
			yield return root;
			foreach (var child in root.transform.children.ToList())
				foreach (var gameObject in Tree(child.gameObject))
					yield return gameObject;
		}

		// The active objects of the scene, parents before their children.
		public static IEnumerable<GameObject> Scene()
		{
			return roots.ToList().SelectMany(r => Tree(r.gameObject)).Where(g => g.activeInHierarchy);
		}

		public static IEnumerable<MonoBehaviour> Behaviours(IEnumerable<GameObject> objects)
		{
			return objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
		}

		// Runs frames for that much game time.
		public static void Run(double seconds)
		{
			for (int i = 0; i < Math.Round(seconds / FrameTime) && !quit; i++)
				Frame();
		}

		// One frame; true when it loaded a scene.
		public static bool Frame()
		{
			frame++;
			time += FrameTime;
			Sound.Run();
			foreach (var behaviour in Behaviours(Scene()).Where(b => !b.started))
			{
				behaviour.started = true;
				Call(behaviour, "Start");
			}
			while (fixedTime + FrameTime <= time + 1e-9)
			{
				fixedTime += FrameTime;
				foreach (var behaviour in Behaviours(Scene()))
					Call(behaviour, "FixedUpdate");
				Triggers();
			}
			foreach (var behaviour in Behaviours(Scene()))
				Call(behaviour, "Update");
			keysDown.Clear();
			foreach (var invoke in invokes.ToList())
				while (invokes.Contains(invoke) && invoke.next <= time + 1e-9)
				{
					invoke.next += invoke.rate;
					Call(invoke.owner, invoke.method);
				}
			Resume(r => !(r.wait is WaitForEndOfFrame) && r.frame < frame && (!(r.wait is AsyncOperation op) || op.isDone));
			Resume(r => r.wait is WaitForEndOfFrame);
			foreach (var gameObject in destroyed.OfType<GameObject>())
			{
				if (gameObject.transform.parent == null) roots.Remove(gameObject.transform); else gameObject.transform.parent.children.Remove(gameObject.transform);
				foreach (var part in Tree(gameObject))
					part.gone = true;
			}
			destroyed.Clear();
			invokes.RemoveAll(i => i.owner.gameObject.gone);
			routines.RemoveAll(r => r.owner.gameObject.gone);
			if (nextScene == null)
				return false;
			var name = nextScene;
			nextScene = null;
			LoadScene(name);
			return true;
		}

		internal static void LoadSceneAtFrameEnd(string name) { nextScene = name; }

		// OnTriggerEnter2D on both objects when two boxes start to overlap.
		static void Triggers()
		{
			var boxes = Scene().Select(g => g.GetComponent<BoxCollider2D>()).Where(b => b != null).ToList();
			var now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
			for (int i = 0; i < boxes.Count; i++)
				for (int j = i + 1; j < boxes.Count; j++)
				{
					var a = boxes[i]; var b = boxes[j];
					var pa = a.transform.position; var pb = b.transform.position;
					if (Math.Abs(pa.x + a.offset.x - pb.x - b.offset.x) * 2 < a.size.x + b.size.x && Math.Abs(pa.y + a.offset.y - pb.y - b.offset.y) * 2 < a.size.y + b.size.y)
					{
						now.Add((a, b));
						if (touching.Contains((a, b)))
							continue;
						foreach (var behaviour in Behaviours(new[] { a.gameObject }))
							Call(behaviour, "OnTriggerEnter2D", b);
						foreach (var behaviour in Behaviours(new[] { b.gameObject }))
							Call(behaviour, "OnTriggerEnter2D", a);
					}
				}
			touching = now;
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var r = new Routine { owner = owner };
			r.stack.Push(routine);
			routines.Add(r);
			Step(r);
		}

		static void Resume(Func<Routine, bool> ready)
		{
			foreach (var r in routines.Where(ready).ToList())
				Step(r);
		}

		static void Step(Routine r)
		{
			try
			{
				while (r.stack.Count > 0)
				{
					var top = r.stack.Peek();
					if (!top.MoveNext())
						r.stack.Pop();
					else if (top.Current is IEnumerator nested)
						r.stack.Push(nested);
					else
					{
						r.wait = top.Current;
						r.frame = frame;
						return;
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			routines.Remove(r);
		}

		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// Calls a script's message method if it has one; an exception is logged, as Unity does, and the game goes on.
		internal static void Call(MonoBehaviour behaviour, string name, params object[] args)
		{
			var key = (behaviour.GetType(), name);
			if (!methods.TryGetValue(key, out var method))
				methods[key] = method = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null)
				return;
			try
			{
				if (method.Invoke(behaviour, args) is IEnumerator routine)
					StartCoroutine(behaviour, routine);
			}
			catch (TargetInvocationException e)
			{
				Console.Error.WriteLine(e.InnerException);
			}
		}
	}
}
