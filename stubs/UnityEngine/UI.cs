// Stand-in for the Unity engine: the UI widgets, events and the event trigger.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public enum EventTriggerType { PointerDown, PointerUp, Drag }

	public class BaseEventData
	{
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
	}

	/// <summary>
	/// The host delivers pointer events to it (Host.Pointer), which call the matching entries.
	/// </summary>
	public class EventTrigger : MonoBehaviour
	{
		public List<Entry> triggers = new List<Entry>();

		public class TriggerEvent : UnityEvent<BaseEventData>
		{
		}

		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = "";
	}

	public class Image : MonoBehaviour
	{
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Button : MonoBehaviour
	{
		public bool interactable = true;
	}

	/// <summary>
	/// Ticking one of its toggles unticks the others.
	/// </summary>
	public class ToggleGroup : MonoBehaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();
	}

	public class Toggle : MonoBehaviour
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;
		ToggleGroup m_Group;

		public ToggleGroup group
		{
			get { return m_Group; }
			set { m_Group = value; value.toggles.Add(this); }
		}

		/// <summary>
		/// Setting a new value calls onValueChanged; ticking one of a group first unticks the others.
		/// </summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (value == m_IsOn) return;
				m_IsOn = value;
				if (value && m_Group != null)
					foreach (Toggle other in m_Group.toggles)
						if (other != this) other.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
	}
}

namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// With no camera, world is screen.
		/// </summary>
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return worldPoint; }
	}
}
