// Stand-in for the Unity engine's core: objects, components and transforms, called in the
// engine's order (Awake, OnEnable, Start, Update, OnDisable, OnDestroy), plus the host-side calls
// that play the engine here: Engine.Frame and Resources.Register.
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
		internal bool destroyed;

		public string name { get; set; }

		static bool IsNull (Object o)
		{
			return ReferenceEquals (o, null) || o.destroyed;
		}

		// As in the engine, a destroyed object compares equal to null.
		public static bool operator == (Object a, Object b)
		{
			return IsNull (a) || IsNull (b) ? IsNull (a) && IsNull (b) : ReferenceEquals (a, b);
		}

		public static bool operator != (Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool (Object o)
		{
			return !IsNull (o);
		}

		public override bool Equals (object other)
		{
			return ReferenceEquals (this, other);
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}

		public static T Instantiate<T> (T original) where T : Object
		{
			// Only a GameObject can be cloned in this stub; the cast leaves a component original
			// null. Unity clones components too. Every field but delegates is copied as it stands,
			// private ones included, and references into the copied tree still point at the
			// original. Unity copies only serialized fields and remaps such references to the
			// copy.
			GameObject copy = (original as GameObject).Clone (null);
			copy.name += "(Clone)";
			copy.Sync ();
			return copy as T;
		}

		public static void Destroy (Object obj)
		{
			// Destruction is immediate here, with OnDisable and OnDestroy run in this call; Unity
			// waits until the end of the current frame.
			if (obj is GameObject) {
				((GameObject)obj).DestroyTree ();
			} else if (obj is Component) {
				((Component)obj).Remove ();
			} else if (obj != null) {
				obj.destroyed = true;
			}
		}

		public static T FindObjectOfType<T> () where T : Object
		{
			return GameObject.Live ().OfType<T> ().FirstOrDefault ();
		}
	}

	public sealed class GameObject : Object
	{
		// Every object not destroyed, prefabs included, in order of creation.
		internal static readonly List<GameObject> all = new List<GameObject> ();
		internal readonly List<Component> components = new List<Component> ();
		internal bool prefab;
		bool active = true;

		public Transform transform { get; private set; }

		public GameObject (string name)
		{
			this.name = name;
			transform = new Transform ();
			Attach (transform);
			all.Add (this);
		}

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy {
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		// A registered prefab and all below it are no scene objects.
		internal bool inScene {
			get { return !destroyed && !transform.root.gameObject.prefab; }
		}

		public void SetActive (bool value)
		{
			active = value;
			Sync ();
		}

		void Attach (Component c)
		{
			c.gameObject = this;
			components.Add (c);
		}

		public T AddComponent<T> () where T : Component
		{
			return (T)AddComponent (typeof(T));
		}

		public Component AddComponent (Type componentType)
		{
			Component c = (Component)Activator.CreateInstance (componentType, true);
			Attach (c);
			Sync ();
			return c;
		}

		public T GetComponent<T> ()
		{
			return components.OfType<T> ().FirstOrDefault ();
		}

		public T[] GetComponentsInChildren<T> (bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) {
				return new T[0];
			}
			return components.OfType<T> ().Concat (transform.children.SelectMany (c => c.gameObject.GetComponentsInChildren<T> (includeInactive))).ToArray ();
		}

		/// <summary>An active object by name, or by a path of names ending in it ("AR/ImageTracker").</summary>
		public static GameObject Find (string name)
		{
			string[] names = name.Split ('/');
			foreach (GameObject go in all.ToArray ()) {
				Transform t = go.transform;
				int i = names.Length - 1;
				while (i >= 0 && t != null && t.gameObject.name == names [i]) {
					t = t.parent;
					i--;
				}
				if (i < 0 && go.inScene && go.activeInHierarchy) {
					return go;
				}
			}
			return null;
		}

		// The live components of the scene, those whose OnEnable has run.
		internal static List<Component> Live ()
		{
			return all.Where (g => g.inScene).SelectMany (g => g.components).Where (c => c.live).ToList ();
		}

		/// <summary>
		/// Brings this object and its children in line with their state: Awake once when first
		/// active in the scene, then OnEnable or OnDisable where a component's live state changes.
		/// </summary>
		internal void Sync ()
		{
			bool live = inScene && activeInHierarchy;
			foreach (Component c in components.ToArray ()) {
				if (live && !c.awoken) {
					c.awoken = true;
					c.Call ("Awake");
				}
				bool on = live && !c.destroyed && (!(c is Behaviour) || ((Behaviour)c).enabled);
				if (on != c.live) {
					c.live = on;
					c.Call (on ? "OnEnable" : "OnDisable");
				}
			}
			foreach (Transform child in transform.children.ToArray ()) {
				child.gameObject.Sync ();
			}
		}

		internal GameObject Clone (Transform parent)
		{
			GameObject copy = new GameObject (name) { active = active };
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			copy.transform.Attach (parent);
			foreach (Component c in components.Where (c => !(c is Transform))) {
				Component n = (Component)Activator.CreateInstance (c.GetType (), true);
				for (Type t = c.GetType (); t != typeof(Component); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (!typeof(Delegate).IsAssignableFrom (f.FieldType)) {
							f.SetValue (n, f.GetValue (c));
						}
					}
				}
				copy.Attach (n);
			}
			foreach (Transform child in transform.children) {
				child.gameObject.Clone (copy.transform);
			}
			return copy;
		}

		internal void DestroyTree ()
		{
			foreach (Transform child in transform.children.ToArray ()) {
				child.gameObject.DestroyTree ();
			}
			foreach (Component c in components.ToArray ()) {
				c.Remove ();
			}
			transform.Attach (null);
			destroyed = true;
			all.Remove (this);
		}
	}

	public class Component : Object
	{
		internal bool awoken, live, started;

		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T> ()
		{
			return gameObject.GetComponent<T> ();
		}

		/// <summary>Calls the script's method of that name, private or inherited; an exception is logged.</summary>
		internal void Call (string method)
		{
			for (Type t = GetType (); t != typeof(Component); t = t.BaseType) {
				MethodInfo m = t.GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) {
					try {
						m.Invoke (this, null);
					} catch (TargetInvocationException e) {
						Debug.Log (e.InnerException);
					}
					return;
				}
			}
		}

		internal void Remove ()
		{
			if (live) {
				live = false;
				Call ("OnDisable");
			}
			if (awoken) {
				Call ("OnDestroy");
			}
			destroyed = true;
			if (!(this is Transform)) {
				gameObject.components.Remove (this);
			}
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled {
			get { return isEnabled; }
			set {
				isEnabled = value;
				if (gameObject != null) {
					gameObject.Sync ();
				}
			}
		}
	}

	public class Coroutine
	{
	}

	public class AsyncOperation
	{
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>Runs the coroutine through at once, nested IEnumerators included.</summary>
		public Coroutine StartCoroutine (IEnumerator routine)
		{
			// Yielded waits and requests are passed over without waiting, so every step of the
			// coroutine runs in this call. Unity resumes after each yield on later frames.
			while (routine.MoveNext ()) {
				if (routine.Current is IEnumerator) {
					StartCoroutine ((IEnumerator)routine.Current);
				}
			}
			return new Coroutine ();
		}
	}

	public enum Space
	{
		World,
		Self
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform> ();

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get; private set; }

		public Transform root { get { return parent == null ? this : parent.root; } }

		public int childCount { get { return children.Count; } }

		public Transform GetChild (int index)
		{
			return children [index];
		}

		public Vector3 localEulerAngles {
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler (value); }
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse (parent.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler (value); }
		}

		public Vector3 position {
			get { return parent == null ? localPosition : parent.TransformPoint (localPosition); }
			set { localPosition = parent == null ? value : parent.InverseTransformPoint (value); }
		}

		public Vector3 lossyScale {
			get { return parent == null ? localScale : Vector3.Scale (parent.lossyScale, localScale); }
		}

		public Vector3 TransformPoint (Vector3 point)
		{
			Vector3 p = localPosition + localRotation * Vector3.Scale (localScale, point);
			return parent == null ? p : parent.TransformPoint (p);
		}

		public Vector3 InverseTransformPoint (Vector3 point)
		{
			Vector3 p = Quaternion.Inverse (localRotation) * ((parent == null ? point : parent.InverseTransformPoint (point)) - localPosition);
			return new Vector3 (p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
		}

		public void Rotate (Vector3 axis, float angle)
		{
			localRotation = localRotation * Quaternion.AngleAxis (angle, axis);
		}

		public void Rotate (float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			if (relativeTo == Space.Self) {
				localRotation = localRotation * Quaternion.Euler (xAngle, yAngle, zAngle);
			} else {
				rotation = Quaternion.Euler (xAngle, yAngle, zAngle) * rotation;
			}
		}

		/// <summary>Children by name or path, inactive ones too.</summary>
		public Transform Find (string name)
		{
			Transform t = this;
			foreach (string part in name.Split ('/')) {
				t = t.children.FirstOrDefault (c => c.gameObject.name == part);
				if (t == null) {
					return null;
				}
			}
			return t;
		}

		internal void Attach (Transform newParent)
		{
			if (parent != null) {
				parent.children.Remove (this);
			}
			parent = newParent;
			if (parent != null) {
				parent.children.Add (this);
			}
		}

		public void SetParent (Transform newParent)
		{
			Vector3 worldPosition = position, worldScale = lossyScale;
			Quaternion worldRotation = rotation;
			Attach (newParent);
			position = worldPosition;
			rotation = worldRotation;
			localScale = parent == null ? worldScale : new Vector3 (worldScale.x / parent.lossyScale.x, worldScale.y / parent.lossyScale.y, worldScale.z / parent.lossyScale.z);
			gameObject.Sync ();
		}
	}

	/// <summary>Host side: one frame of the engine.</summary>
	public static class Engine
	{
		public static void Frame (float deltaTime)
		{
			Time.deltaTime = deltaTime;
			// Start once before the first Update, also for what a Start creates in this frame.
			for (List<Component> pending; (pending = GameObject.Live ().Where (c => c is MonoBehaviour && !c.started).ToList ()).Count > 0;) {
				foreach (Component c in pending.Where (c => c.live)) {
					c.started = true;
					c.Call ("Start");
				}
			}
			foreach (Component c in GameObject.Live ().Where (c => c is MonoBehaviour)) {
				if (c.live && c.started) {
					c.Call ("Update");
				}
			}
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject> ();

		/// <summary>Host side: makes the object a prefab under that path; what is built on it later gets no Awake.</summary>
		public static void Register (string path, GameObject prefab)
		{
			prefab.prefab = true;
			prefab.Sync ();
			prefabs [path] = prefab;
		}

		public static Object Load (string path)
		{
			GameObject prefab;
			return prefabs.TryGetValue (path, out prefab) ? prefab : null;
		}

		public static AsyncOperation UnloadUnusedAssets ()
		{
			// Nothing is unloaded in this stub; the returned operation carries no progress. Unity
			// unloads unused assets in the background.
			return new AsyncOperation ();
		}
	}

	public static class Debug
	{
		public static void Log (object message)
		{
			Console.WriteLine (message);
		}
	}

	public static class Application
	{
		static string dataPath;

		/// <summary>The URL last opened, for the host to read.</summary>
		public static string openedURL;

		/// <summary>
		/// Unity's persistentDataPath is read-only. Here the host may set it, and by default it is
		/// a folder under the system temp path.
		/// </summary>
		public static string persistentDataPath {
			get { return dataPath ?? (dataPath = Path.Combine (Path.GetTempPath (), "UnityPersistentData")); }
			set { dataPath = value; }
		}

		public static void OpenURL (string url)
		{
			// This stub only records and prints the URL; Unity hands it to the platform to open.
			openedURL = url;
			Console.WriteLine ("OpenURL " + url);
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int sleepTimeout = SleepTimeout.SystemSetting;
		/// <summary>
		/// The screen size is fixed to a portrait 1080 by 1920; Unity reports the real screen.
		/// </summary>
		public static int width = 1080;
		public static int height = 1920;
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		FaceUp,
		FaceDown
	}

	/// <summary>Set by the host's frame.</summary>
	public static class Input
	{
		/// <summary>
		/// This is a plain field that the host sets; Unity's deviceOrientation is read-only and
		/// comes from the device.
		/// </summary>
		public static DeviceOrientation deviceOrientation;
	}

	public static class Time
	{
		public static float deltaTime;
	}
}
