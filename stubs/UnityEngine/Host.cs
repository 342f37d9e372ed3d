// Stand-in for the Unity engine: the player loop. The host (player/) registers the scene builders,
// opens the first scene and steps frames; this class sends the engine's messages by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static class Host
	{
		/// <summary>
		/// One builder per build index, in order.
		/// </summary>
		public static readonly List<Action> Scenes = new List<Action>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static int activeScene = -1;
		internal static int pendingScene = -1;
		static bool building;
		static int frame;
		static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
		}

		internal static void Register(GameObject go) { objects.Add(go); }

		/// <summary>
		/// Makes the object, with its children, an asset: in no scene, no messages, cloned by Instantiate.
		/// </summary>
		public static GameObject Prefab(GameObject go)
		{
			MakeAsset(go);
			return go;
		}

		internal static void MakeAsset(GameObject go)
		{
			go.asset = true;
			objects.Remove(go);
			foreach (Transform child in go.transform) MakeAsset(child.gameObject);
		}

		/// <summary>
		/// Builds and wakes the first scene; it gets no OnLevelWasLoaded.
		/// </summary>
		public static void Open(int index)
		{
			activeScene = index;
			int first = objects.Count;
			building = true;
			Scenes[index]();
			building = false;
			foreach (GameObject go in objects.Skip(first).Where(g => g.transform.parent == null).ToList())
			{
				if (go.activeInHierarchy) Wake(go);
			}
		}

		/// <summary>
		/// One frame of the given length in seconds.
		/// </summary>
		public static void Step(float deltaTime)
		{
			// FixedUpdate is sent exactly once per Step and sees the frame's scaled delta, unlike
			// Unity, which runs FixedUpdate zero or more times per frame on a fixed timestep with
			// Time.deltaTime equal to fixedDeltaTime.
			frame++;
			Time.unscaledTime += deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			foreach (MonoBehaviour b in Live().Where(x => !x.started).ToList())
			{
				if (Receives(b))
				{
					b.started = true;
					Call(b, "Start");
				}
			}
			Broadcast("FixedUpdate");
			Physics();
			Broadcast("Update");
			foreach (Coroutine c in coroutines.ToList())
			{
				if (!Receives(c.owner)) coroutines.Remove(c);
				else if (c.lastFrame != frame && c.Ready()) Advance(c);
			}
			foreach (Invocation i in invokes.Where(x => x.due <= Time.time).ToList())
			{
				invokes.Remove(i);
				if (Receives(i.owner)) Call(i.owner, i.method);
			}
			Broadcast("LateUpdate");
			if (pendingScene >= 0) LoadNow();
		}

		/// <summary>
		/// The scene's objects go, except those kept by DontDestroyOnLoad; the builder makes the new
		/// scene, and every live behaviour gets OnLevelWasLoaded.
		/// </summary>
		static void LoadNow()
		{
			int index = pendingScene;
			pendingScene = -1;
			foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.persistent).ToList())
			{
				Destroy(go);
			}
			Open(index);
			foreach (MonoBehaviour b in Live().ToList())
			{
				if (Receives(b)) Call(b, "OnLevelWasLoaded", index);
			}
		}

		/// <summary>
		/// Delivers a pointer down, drag or up at a screen point to the EventTrigger on the target.
		/// </summary>
		public static void Pointer(GameObject target, EventTriggerType type, Vector2 position)
		{
			// The event goes only to the target's own EventTrigger, with no raycast and no
			// bubbling to parents as Unity's event system does.
			EventTrigger trigger = target.GetComponent<EventTrigger>();
			if (trigger == null || !trigger.gameObject.activeInHierarchy || trigger.triggers == null) return;
			PointerEventData data = new PointerEventData { position = position };
			foreach (EventTrigger.Entry entry in trigger.triggers.Where(e => e.eventID == type).ToList())
			{
				entry.callback.Invoke(data);
			}
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			return objects.SelectMany(g => g.components).OfType<MonoBehaviour>();
		}

		static bool Receives(MonoBehaviour b)
		{
			return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in Live().ToList())
			{
				if (b.started && Receives(b)) Call(b, message);
			}
		}

		/// <summary>
		/// Calls a message by name, private methods included, as the engine does.
		/// </summary>
		internal static void Call(MonoBehaviour b, string message, params object[] args)
		{
			MethodInfo m;
			if (!methods.TryGetValue((b.GetType(), message), out m))
			{
				for (Type t = b.GetType(); t != null && m == null; t = t.BaseType)
				{
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
				}
				methods[(b.GetType(), message)] = m;
			}
			if (m == null) return;
			try
			{
				object result = m.Invoke(b, args);
				if (result is IEnumerator) StartCoroutine(b, (IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}

		/// <summary>
		/// Awake and OnEnable to the active components of the object and its children.
		/// </summary>
		internal static void Wake(GameObject go)
		{
			if (building) return;
			foreach (Component c in go.components.ToList())
			{
				if (!go.activeInHierarchy) return;
				WakeComponent(c);
			}
			foreach (Transform child in go.transform)
			{
				if (child.gameObject.activeInHierarchy) Wake(child.gameObject);
			}
		}

		internal static void WakeComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (building || b == null || b.destroyed) return;
			if (!b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake");
			}
			if (!b.destroyed && b.enabled && !b.onEnabled && b.gameObject.activeInHierarchy)
			{
				b.onEnabled = true;
				Call(b, "OnEnable");
			}
		}

		internal static void Disable(GameObject go)
		{
			foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList()) DisableBehaviour(b);
			foreach (Transform child in go.transform) Disable(child.gameObject);
		}

		internal static void DisableBehaviour(MonoBehaviour b)
		{
			coroutines.RemoveAll(c => c.owner == b);
			if (!b.onEnabled) return;
			b.onEnabled = false;
			Call(b, "OnDisable");
		}

		/// <summary>
		/// Everything here takes effect at once; Unity's Object.Destroy instead finishes
		/// destruction after the current update loop.
		/// </summary>
		internal static void Destroy(Object obj)
		{
			if (obj == null) return;
			Component component = obj as Component;
			if (component != null)
			{
				End(component);
				component.gameObject.components.Remove(component);
				return;
			}
			GameObject go = (GameObject)obj;
			foreach (Transform child in go.transform) Destroy(child.gameObject);
			foreach (Component c in go.components.ToList()) End(c);
			go.destroyed = true;
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			objects.Remove(go);
		}

		/// <summary>
		/// OnDisable and OnDestroy to a behaviour, its timers dropped; then the component is destroyed.
		/// </summary>
		static void End(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				DisableBehaviour(b);
				if (b.awoken) Call(b, "OnDestroy");
				invokes.RemoveAll(i => i.owner == b);
			}
			c.destroyed = true;
		}

		/// <summary>
		/// Clones an object with its components' serialized fields and its children into the current
		/// scene; references inside the clone point at the clone's own parts. The clone is woken.
		/// </summary>
		internal static Object Clone(Object original, Action<Transform> place)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
			{
				for (Type t = pair.Key.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized)
							f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
					}
				}
				if (pair.Key is Behaviour) ((Behaviour)pair.Value).enabled = ((Behaviour)pair.Key).enabled;
			}
			if (place != null) place(copy.transform);
			if (copy.activeInHierarchy) Wake(copy);
			return original is GameObject ? (Object)copy : map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
			copy.tag = source.tag;
			copy.layer = source.layer;
			if (!source.activeSelf) copy.SetActive(false);
			map[source] = copy;
			map[source.transform] = copy.transform;
			if (parent != null) copy.transform.SetParent(parent);
			Transform s = source.transform, t = copy.transform;
			t.localPosition = s.localPosition;
			t.localRotation = s.localRotation;
			t.localScale = s.localScale;
			if (s is RectTransform)
			{
				RectTransform rs = (RectTransform)s, rt = (RectTransform)t;
				rt.anchoredPosition = rs.anchoredPosition;
				rt.anchorMin = rs.anchorMin;
				rt.anchorMax = rs.anchorMax;
				rt.pivot = rs.pivot;
				rt.sizeDelta = rs.sizeDelta;
			}
			foreach (Component c in source.components.Skip(1))
			{
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObject = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform) CloneTree(child.gameObject, copy.transform, map);
			return copy;
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object o = value as Object;
			if (o != null) return map.ContainsKey(o) ? map[o] : o;
			if (value is Array)
			{
				Array a = (Array)((Array)value).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
				return a;
			}
			if (value is IList && value.GetType().IsGenericType)
			{
				IList list = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value) list.Add(Remap(item, map));
				return list;
			}
			return value;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			while (c.stack.Count > 0)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogError(e); more = false; c.stack.Clear(); }
				if (!more)
				{
					if (c.stack.Count > 0) c.stack.Pop();
					continue;
				}
				if (top.Current is IEnumerator)
				{
					c.stack.Push((IEnumerator)top.Current);
					continue;
				}
				c.wait = top.Current;
				if (c.wait is WaitForSeconds) c.until = Time.time + ((WaitForSeconds)c.wait).seconds;
				c.lastFrame = frame;
				return;
			}
			c.done = true;
			coroutines.Remove(c);
		}

		/// <summary>
		/// Moves each rigidbody by its velocity, then sends the trigger and collision messages of the
		/// axis-aligned boxes of active colliders.
		/// </summary>
		static void Physics()
		{
			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
			{
				// Bodies move only by their velocity here, with no gravity, forces or collision
				// response, unlike Unity's physics.
				rb.transform.position += rb.velocity * Time.deltaTime;
			}
			BoxCollider[] boxes = Object.FindObjectsOfType<BoxCollider>().Where(b => b.enabled).ToArray();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < boxes.Length; i++)
			{
				for (int j = i + 1; j < boxes.Length; j++)
				{
					BoxCollider a = boxes[i], b = boxes[j];
					if (a.attachedRigidbody == null && b.attachedRigidbody == null || a.attachedRigidbody == b.attachedRigidbody) continue;
					if (!Overlap(a, b)) continue;
					(Collider, Collider) key = a.id < b.id ? (a, b) : (b, a);
					now.Add(key);
					bool began = !contacts.Contains(key);
					if (a.isTrigger || b.isTrigger)
					{
						if (began) Touch(a, b, "OnTriggerEnter", x => x);
						Touch(a, b, "OnTriggerStay", x => x);
					}
					else if (began)
					{
						// Only OnCollisionEnter is sent; OnCollisionStay and OnCollisionExit,
						// which Unity also sends, never come.
						Touch(a, b, "OnCollisionEnter", x => new Collision(x));
					}
				}
			}
			foreach ((Collider, Collider) gone in contacts.Where(k => !now.Contains(k)).ToList())
			{
				if ((gone.Item1.isTrigger || gone.Item2.isTrigger) && gone.Item1.gameObject.activeInHierarchy && gone.Item2.gameObject.activeInHierarchy)
					Touch(gone.Item1, gone.Item2, "OnTriggerExit", x => x);
			}
			contacts.Clear();
			contacts.UnionWith(now);
		}

		static void Touch(Collider a, Collider b, string message, Func<Collider, object> about)
		{
			a.gameObject.SendMessage(message, about(b));
			b.gameObject.SendMessage(message, about(a));
		}

		/// <summary>
		/// Boxes are tested axis-aligned, ignoring rotation, unlike Unity's BoxCollider, which
		/// turns with its transform.
		/// </summary>
		static bool Overlap(BoxCollider a, BoxCollider b)
		{
			Vector3 ca = a.transform.position + Vector3.Scale(a.center, a.transform.lossyScale), cb = b.transform.position + Vector3.Scale(b.center, b.transform.lossyScale);
			Vector3 ha = Vector3.Scale(a.size, a.transform.lossyScale) * 0.5f, hb = Vector3.Scale(b.size, b.transform.lossyScale) * 0.5f;
			return Mathf.Abs(ca.x - cb.x) < Mathf.Abs(ha.x) + Mathf.Abs(hb.x)
				&& Mathf.Abs(ca.y - cb.y) < Mathf.Abs(ha.y) + Mathf.Abs(hb.y)
				&& Mathf.Abs(ca.z - cb.z) < Mathf.Abs(ha.z) + Mathf.Abs(hb.z);
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float until;
		internal int lastFrame;
		internal bool done;

		internal bool Ready()
		{
			if (wait is WaitForSeconds) return Time.time >= until;
			if (wait is WaitUntil) return ((WaitUntil)wait).predicate();
			if (wait is Coroutine) return ((Coroutine)wait).done;
			return true;
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitUntil
	{
		internal readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
	}
}
