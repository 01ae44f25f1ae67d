// Stand-in for the Unity player's own loop (not a Unity API): it sends the messages (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit), runs coroutines and Invoke, advances the
// simulated time, destroys at the end of a frame, loads scenes through the builder that the start (host/)
// registers, clones for Instantiate, and stands blank placeholders in for what the missing scene and prefabs
// held. Values that a scene or prefab held are read from Resources/<ComponentType>.json (see Resources).
// The frames run inside a TaskScheduler of their own, so task continuations come back to the main loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>Builds the root objects of a scene by its name; the start (host/) sets it.</summary>
		public static Action<string> SceneBuilder;
		public static float frameTime = 1f / 30f;

		internal static readonly List<GameObject> roots = new List<GameObject>();
		public static IEnumerable<GameObject> Roots { get { return roots.ToList(); } }
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, GameObject> foundPlaceholders = new Dictionary<string, GameObject>();
		static readonly MainThreadScheduler scheduler = new MainThreadScheduler();
		internal static TaskScheduler MainThread { get { return scheduler; } }
		static List<Component> building;
		internal static bool Building { get { return building != null; } }
		static readonly HashSet<Component> sceneComponents = new HashSet<Component>();
		static readonly List<KeyValuePair<int, Action>> nextFrame = new List<KeyValuePair<int, Action>>();
		static string pendingScene;
		static AsyncOperation pendingLoad;

		public class Invocation
		{
			public readonly string method;
			public float time;
			public Invocation(string method, float time) { this.method = method; this.time = time; }
		}

		// ---- running ----

		/// <summary>Runs an action on the main loop, as the engine's own code would (task continuations it starts come back here).</summary>
		public static void Run(Action action)
		{
			var task = new Task(action);
			task.RunSynchronously(scheduler);
			if (task.IsFaulted) throw task.Exception.InnerException;
		}

		/// <summary>Runs the given number of frames.</summary>
		public static void Frames(int count) { for (int i = 0; i < count; i++) Run(Frame); }

		/// <summary>Runs frames for this many simulated seconds.</summary>
		public static void Wait(float seconds) { Frames(Math.Max(1, (int)Math.Ceiling(seconds / frameTime))); }

		/// <summary>Runs frames until the condition holds or the simulated seconds run out; says whether it held.</summary>
		public static bool WaitUntil(Func<bool> condition, float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end)
			{
				if (condition()) return true;
				Frames(1);
			}
			return condition();
		}

		static void Frame()
		{
			Time.frameCount++;
			Time.deltaTime = frameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.unscaledTime += frameTime;
			scheduler.Drain();
			foreach (var later in nextFrame.Where(p => p.Key < Time.frameCount).ToList())
			{
				nextFrame.Remove(later);
				try { later.Value(); }
				catch (Exception e) { Debug.LogException(e); }
			}

			var behaviours = ActiveBehaviours();
			foreach (var b in behaviours)
				if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
				{
					b.started = true;
					var result = Send(b, "Start");
					if (result is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
				}
			foreach (var b in behaviours) if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "Update");
			foreach (var mb in behaviours.OfType<MonoBehaviour>()) RunInvocations(mb);
			foreach (var mb in AllMonoBehaviours()) foreach (var co in mb.coroutines.ToList()) co.Tick(false);
			foreach (var b in behaviours) if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "LateUpdate");
			foreach (var mb in AllMonoBehaviours()) foreach (var co in mb.coroutines.ToList()) co.Tick(true);

			var due = pendingDestroy.Where(p => p.Value <= Time.time).ToList();
			foreach (var p in due) { pendingDestroy.Remove(p); DestroyNow(p.Key); }
			if (pendingScene != null) LoadPendingScene();
			scheduler.Drain();
		}

		/// <summary>Runs an action on the main loop in the next frame: how the SDK stand-ins hand their callbacks to the game.</summary>
		public static void NextFrame(Action action) { nextFrame.Add(new KeyValuePair<int, Action>(Time.frameCount, action)); }

		static void RunInvocations(MonoBehaviour mb)
		{
			foreach (var inv in mb.invocations.ToList())
			{
				if (inv.time > Time.time || mb.destroyed) continue;
				mb.invocations.Remove(inv);
				var method = FindMethod(mb.GetType(), inv.method, 0);
				if (method == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.method + " couldn't be called."); continue; }
				Call(mb, method, null);
			}
		}

		public static void Quit()
		{
			Run(() => { foreach (var mb in AllMonoBehaviours()) Send(mb, "OnApplicationQuit"); });
			PlayerPrefs.Save();
		}

		/// <summary>Stand-ins that keep state in statics forget it here, as a new player process would.</summary>
		public static event Action Resetting;

		/// <summary>Forgets every object, the time and the scene (a fresh start of the player, for tests).</summary>
		public static void Reset()
		{
			Resetting?.Invoke();
			// The old objects are gone, as in a new player process, so singletons that held them are made anew.
			foreach (var go in AllObjects().ToList()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
			roots.Clear();
			pendingDestroy.Clear();
			nextFrame.Clear();
			foundPlaceholders.Clear();
			sceneComponents.Clear();
			Resources.Reset();
			pendingScene = null;
			Time.time = Time.unscaledTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Input.Reset();
		}

		// ---- hierarchy ----

		internal static IEnumerable<GameObject> AllObjects()
		{
			var stack = new Stack<GameObject>(roots.AsEnumerable().Reverse());
			while (stack.Count > 0)
			{
				var go = stack.Pop();
				yield return go;
				for (int i = go.transform.children.Count - 1; i >= 0; i--) stack.Push(go.transform.children[i].gameObject);
			}
		}

		static List<Behaviour> ActiveBehaviours()
		{
			return AllObjects().ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>()).ToList();
		}

		static List<MonoBehaviour> AllMonoBehaviours()
		{
			return AllObjects().ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
		}

		/// <summary>Finds an object by name or by path ("A/B"); a missing one is answered by a placeholder kept for that name.</summary>
		internal static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			foreach (var go in AllObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				var t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.gameObject.name == parts[i];
				}
				if (match) return go;
			}
			return Placeholder("name:" + name, parts[parts.Length - 1], null);
		}

		internal static GameObject FindWithTag(string tag)
		{
			// When no active object carries the tag, Unity returns null; here a placeholder named
			// and tagged after it is returned instead and reused on later calls.
			return AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag) ?? Placeholder("tag:" + tag, tag, tag);
		}

		static GameObject Placeholder(string key, string name, string tag)
		{
			if (!foundPlaceholders.TryGetValue(key, out var go) || go.destroyed)
			{
				go = new GameObject(name) { isPlaceholder = true, dontDestroyOnLoad = true };
				if (tag != null) go.tag = tag;
				foundPlaceholders[key] = go;
			}
			return go;
		}

		// ---- components and messages ----

		internal static Component AddComponent(GameObject go, Type type, bool fill)
		{
			if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = go;
			go.components.Add(c);
			Resources.ApplySavedFields(c);
			if (building != null) { building.Add(c); sceneComponents.Add(c); return c; }
			if (!fill) return c;
			FillPlaceholders(c, 0);
			if (go.activeInHierarchy) Wake(c);
			return c;
		}

		static void Wake(Component c)
		{
			if (!(c is Behaviour b) || b.awoken || c.destroyed) return;
			b.awoken = true;
			Send(b, "Awake");
			if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) Send(b, "OnEnable");
		}

		/// <summary>Creates a scene's root objects: components added in build get their placeholders and wake once all exist, as a loaded scene does.</summary>
		public static void BuildScene(Action build)
		{
			var list = building = new List<Component>();
			try { build(); }
			finally { building = null; }
			var order = AllObjects().Select((g, i) => (g, i)).ToDictionary(p => p.g, p => p.i);
			list = list.OrderBy(c => order.TryGetValue(c.gameObject, out var i) ? i : int.MaxValue).ToList();
			foreach (var c in list) FillPlaceholders(c, 0);
			foreach (var c in list) if (c.gameObject.activeInHierarchy) Wake(c);
		}

		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			// A child that a component's message activates has had its own messages from SetActive.
			var children = go.transform.children.Where(t => t.gameObject.activeSelf).ToList();
			foreach (var c in go.components.ToList())
			{
				if (nowActive != go.activeInHierarchy) return;
				if (!(c is Behaviour b)) continue;
				if (nowActive)
				{
					if (!b.awoken) Wake(b);
					else if (b.enabled) Send(b, "OnEnable");
				}
				else
				{
					if (b.awoken && b.enabled) Send(b, "OnDisable");
					if (b is MonoBehaviour mb) foreach (var co in mb.coroutines.ToList()) co.Stop();
				}
			}
			foreach (var child in children)
				if (child.gameObject.activeSelf && !child.gameObject.destroyed) ActivationChanged(child.gameObject, nowActive);
		}

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			if (methods.TryGetValue((type, name), out var found)) return found;
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
				if (found != null) break;
			}
			return methods[(type, name)] = found;
		}

		internal static object Send(Behaviour b, string message, params object[] args)
		{
			var m = FindMethod(b.GetType(), message, args.Length);
			return m == null ? null : Call(b, m, args.Length == 0 ? null : args);
		}

		static object Call(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		// ---- destroying ----

		internal static void ScheduleDestroy(Object obj, float t) { pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) { go.SetActive(false); go.activeSelfValue = true; }
				foreach (var g in Subtree(go).ToList())
				{
					foreach (var c in g.components.ToList()) DestroyComponent(c);
					g.destroyed = true;
				}
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				roots.Remove(go);
			}
			else if (obj is Component c)
			{
				if (c is Behaviour b && b.awoken && b.enabled && c.gameObject.activeInHierarchy) Send(b, "OnDisable");
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb) { foreach (var co in mb.coroutines.ToList()) co.Stop(); mb.invocations.Clear(); }
			if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
			c.destroyed = true;
		}

		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (var child in go.transform.children.ToList()) foreach (var g in Subtree(child.gameObject)) yield return g;
		}

		// ---- scenes ----

		internal static AsyncOperation LoadScene(string name)
		{
			pendingScene = name;
			return pendingLoad = new AsyncOperation();
		}

		static void LoadPendingScene()
		{
			string name = pendingScene;
			pendingScene = null;
			foreach (var go in roots.Where(g => !g.dontDestroyOnLoad).ToList()) DestroyNow(go);
			sceneComponents.RemoveWhere(c => c.destroyed);
			Debug.Log("Scene loaded: " + name);
			SceneBuilder?.Invoke(name);
			pendingLoad.Finish();
		}

		// ---- the missing scene and prefabs ----

		static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}

		internal static IEnumerable<FieldInfo> OwnFields(Type type)
		{
			for (var t = type; t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) yield return f;
		}

		/// <summary>A null inspector reference gets a blank object named after the field, child of its owner;
		/// a reference to a component that the scene holds at its root is joined to it.</summary>
		static void FillPlaceholders(Component c, int depth)
		{
			if (depth > 6 || c.destroyed) return;
			foreach (var f in OwnFields(c.GetType()))
			{
				if (f.GetValue(c) != null && !(f.GetValue(c) is Object o && !o)) continue;
				Type t = f.FieldType;
				object value = null;
				if (t == typeof(string)) value = "";
				else if (t == typeof(GameObject)) value = Child(c, f.Name);
				else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
				{
					value = sceneComponents.FirstOrDefault(s => !s.destroyed && t.IsInstanceOfType(s) && s.transform.parent == null)
						?? (Component)Descendant(c.transform, f.Name)?.components.FirstOrDefault(x => t.IsInstanceOfType(x));
					if (value == null)
					{
						var go = Child(c, f.Name);
						value = t == typeof(Transform) || t == typeof(RectTransform) ? go.transform : AddComponent(go, t, false);
						if (value is Component added && !(value is Transform)) { FillPlaceholders(added, depth + 1); if (go.activeInHierarchy && building == null) Wake(added); }
					}
				}
				else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
				else if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract) { var asset = (Object)Activator.CreateInstance(t, true); asset.name = f.Name; value = asset; }
				else if (t.IsClass && !t.IsAbstract && (t.IsSerializable || t.Assembly == typeof(Engine).Assembly) && t.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(t))
					value = Activator.CreateInstance(t);
				if (value != null) f.SetValue(c, value);
			}
		}

		/// <summary>The nearest object of that name below t, as the scene would have had the referenced one.</summary>
		static GameObject Descendant(Transform t, string name)
		{
			var queue = new Queue<Transform>(t.children);
			while (queue.Count > 0)
			{
				var next = queue.Dequeue();
				if (next.gameObject.name == name) return next.gameObject;
				foreach (var child in next.children) queue.Enqueue(child);
			}
			return null;
		}

		static GameObject Child(Component owner, string name)
		{
			// A field named for a prefab refers to an asset, not to an object of the scene.
			if (name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase)) return new GameObject(name, true) { isPlaceholder = true };
			var existing = Descendant(owner.transform, name);
			if (existing != null) return existing;
			var go = new GameObject(name, owner.gameObject.isAsset) { isPlaceholder = true };
			go.transform.SetParent(owner.transform, false);
			return go;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				// Every writable instance field is copied, serialized or not, where Unity's
				// Instantiate carries over only the serialized fields of such an object.
				foreach (var f in AllFields(original.GetType())) f.SetValue(copy, f.GetValue(original));
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var clone = CloneTree(source, map);
			clone.name = source.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
			if (parent != null) clone.transform.SetParent(parent, false);
			if (position.HasValue) clone.transform.position = position.Value;
			if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			foreach (var g in Subtree(clone).ToList())
				foreach (var c in g.components.ToList())
					if (g.activeInHierarchy) Wake(c);
			return original is Component oc ? (Object)map[oc] : clone;
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name) { tag = source.tag, isPlaceholder = source.isPlaceholder };
			go.activeSelfValue = source.activeSelfValue;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (var c in source.components.Skip(1))
			{
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in source.transform.children)
			{
				var childClone = CloneTree(child.gameObject, map);
				childClone.transform.SetParent(go.transform, false);
			}
			return go;
		}

		static IEnumerable<FieldInfo> CopiedFields(Type type)
		{
			for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform) && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (t.Assembly == typeof(Engine).Assembly ? !f.IsInitOnly : IsSerialized(f)) yield return f;
		}

		static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly) yield return f;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Transform ft)
			{
				var tt = (Transform)to;
				tt.localPosition = ft.localPosition; tt.localRotation = ft.localRotation; tt.localScale = ft.localScale;
			}
			if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
			foreach (var f in CopiedFields(from.GetType())) f.SetValue(to, Remap(f.GetValue(from), map));
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
			if (value is Array array)
			{
				var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list) copy.Add(Remap(item, map));
				return copy;
			}
			if (value is Events.UnityEventBase) return Activator.CreateInstance(value.GetType());
			return value;
		}

		// ---- task continuations ----

		sealed class MainThreadScheduler : TaskScheduler
		{
			readonly Queue<Task> queue = new Queue<Task>();
			protected override void QueueTask(Task task) { lock (queue) queue.Enqueue(task); }
			protected override bool TryExecuteTaskInline(Task task, bool previouslyQueued) { return !previouslyQueued && TryExecuteTask(task); }
			protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }
			public void Drain()
			{
				for (int guard = 0; guard < 10000; guard++)
				{
					Task t;
					lock (queue) { if (queue.Count == 0) return; t = queue.Dequeue(); }
					TryExecuteTask(t);
				}
			}
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waiting;
		float resumeAt;
		int yieldFrame;
		internal bool done;
		internal IEnumerator Root { get; }
		internal string MethodName { get; }

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			Root = routine;
			MethodName = routine?.GetType().Name.TrimStart('<').Split('>')[0];
			if (routine != null) stack.Push(routine); else done = true;
		}

		internal void Stop() { done = true; owner.coroutines.Remove(this); }

		internal void Step()
		{
			while (!done)
			{
				var top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				waiting = y;
				yieldFrame = Time.frameCount;
				if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
				return;
			}
		}

		internal void Tick(bool endOfFrame)
		{
			if (done || owner.destroyed) return;
			if ((waiting is WaitForEndOfFrame) != endOfFrame) return;
			bool ready;
			switch (waiting)
			{
				case WaitForSeconds _: ready = Time.time >= resumeAt; break;
				case CustomYieldInstruction c: ready = !c.keepWaiting; break;
				case Coroutine other: ready = other.done; break;
				case AsyncOperation op: ready = op.isDone; break;
				case WaitForEndOfFrame _: ready = true; break;
				default: ready = Time.frameCount > yieldFrame; break;
			}
			if (ready) Step();
		}
	}
}
