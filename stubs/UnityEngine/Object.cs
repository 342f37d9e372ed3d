// Stand-in for the Unity engine: objects, game objects, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		internal readonly int id = ++lastId;
		internal bool destroyed;
		string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return id; }
		public override string ToString() { return name; }

		public static Object Instantiate(Object original) { return Host.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Host.Clone(original, t => { t.position = position; t.rotation = rotation; });
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Host.Clone(original, null); }

		/// <summary>
		/// Destroy and DestroyImmediate make the same Host.Destroy call here, whereas Unity holds
		/// back Destroy until after the current update loop.
		/// </summary>
		public static void Destroy(Object obj) { Host.Destroy(obj); }
		public static void DestroyImmediate(Object obj) { Host.Destroy(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component).gameObject;
			go.transform.root.gameObject.persistent = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

		/// <summary>
		/// Objects and components of active objects only, in the order they were made.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Host.objects.Where(g => g.activeInHierarchy)
				.SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>()
				.Where(o => !(o is Behaviour) || (o as Behaviour).enabled).ToArray();
		}
	}

	public class ScriptableObject : Object
	{
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool asset;
		internal bool persistent;
		bool active = true;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		/// <summary>
		/// A UI object is made with typeof(RectTransform) among the types, so its transform is one.
		/// </summary>
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			Transform t = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			t.gameObject = this;
			components.Add(t);
			Host.Register(this);
			foreach (Type type in types.Where(x => x != typeof(RectTransform) && x != typeof(Transform)))
			{
				AddComponent(type);
			}
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return !destroyed && !asset && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (value == active) return;
			bool before = activeInHierarchy;
			active = value;
			if (!before && activeInHierarchy) Host.Wake(this);
			if (before && !activeInHierarchy) Host.Disable(this);
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy) Host.WakeComponent(c);
			return c;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null); }
		public void SendMessage(string methodName, object value)
		{
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
			{
				Host.Call(b, methodName, value == null ? new object[0] : new[] { value });
			}
		}

		/// <summary>
		/// A tag that is not defined gives null or an empty array here, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Host.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (value == isEnabled) return;
				isEnabled = value;
				MonoBehaviour b = this as MonoBehaviour;
				if (b == null || !gameObject.activeInHierarchy) return;
				if (value) Host.WakeComponent(b); else Host.DisableBehaviour(b);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnabled;

		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
		public void Invoke(string methodName, float time) { Host.invokes.Add(new Host.Invocation { owner = this, method = methodName, due = Time.time + time }); }
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		/// <summary>
		/// Keeps the world position and rotation, as the engine does by default.
		/// </summary>
		public void SetParent(Transform newParent)
		{
			Vector3 p = position;
			Quaternion r = rotation;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
				if (newParent.gameObject.asset) Host.MakeAsset(gameObject);
			}
			position = p;
			rotation = r;
		}

		/// <summary>
		/// A path of child names, "a/b"; inactive children are found too.
		/// </summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string path) { return Find(path); }

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}
		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
		}

		public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100, 100);

		/// <summary>
		/// Bottom left, top left, top right, bottom right, around the position by the pivot and size.
		/// </summary>
		public void GetWorldCorners(Vector3[] corners)
		{
			// Rotation and anchors are not used here, and sizeDelta is taken as the whole size;
			// Unity maps the rect's corners through the full local-to-world transform, rotation
			// included, and the rect's size also spans the anchors.
			Vector3 s = lossyScale, p = position;
			float w = sizeDelta.x * s.x, h = sizeDelta.y * s.y;
			float left = p.x - pivot.x * w, bottom = p.y - pivot.y * h;
			corners[0] = new Vector3(left, bottom, p.z);
			corners[1] = new Vector3(left, bottom + h, p.z);
			corners[2] = new Vector3(left + w, bottom + h, p.z);
			corners[3] = new Vector3(left + w, bottom, p.z);
		}
	}
}
