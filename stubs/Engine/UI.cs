// Stand-in for Unity's UI (UnityEngine.UI), its events and the event system's raycast: plain
// components holding what the screen would show; the host reads them for its `screen` command.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Text : Graphic
	{
		string value = "";
		public string text { get => value; set => this.value = value ?? ""; }
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class Button : MonoBehaviour
	{
		public UnityEvent onClick { get; } = new UnityEvent();
	}

	public class InputField : MonoBehaviour
	{
		string value = "";
		public string text { get => value; set => this.value = value ?? ""; }
		public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
	}

	public class Slider : MonoBehaviour
	{
		float current;
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

		public float value
		{
			get => current;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v != current)
				{
					current = v;
					onValueChanged.Invoke(v);
				}
			}
		}
	}

	public class Dropdown : MonoBehaviour
	{
		public class OptionData
		{
			public string text { get; set; }
			public OptionData(string text) { this.text = text; }
		}

		int current;
		public List<OptionData> options { get; } = new List<OptionData>();
		public Text captionText { get; set; }
		public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

		public int value
		{
			get => current;
			set
			{
				int v = System.Math.Clamp(value, 0, System.Math.Max(options.Count - 1, 0));
				if (v != current)
				{
					current = v;
					if (captionText != null && v < options.Count) captionText.text = options[v].text;
					onValueChanged.Invoke(v);
				}
			}
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public bool horizontal { get; set; } = true;
		public float horizontalNormalizedPosition { get; set; }
		public Vector2 normalizedPosition
		{
			// The vertical part always reads 1 and a set keeps only x, unlike Unity, where
			// normalizedPosition also gets and sets the vertical position.
			get => new Vector2(horizontalNormalizedPosition, 1);
			set => horizontalNormalizedPosition = value.x;
		}
		public RectTransform content { get; set; }
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem
	{
		public static EventSystem current { get; set; } = new EventSystem();
		readonly List<GameObject> pointed = new List<GameObject>();

		/// <summary>The host says what lies under the finger for the next raycast.</summary>
		public void Point(params GameObject[] objects) => pointed.AddRange(objects);

		/// <summary>
		/// Ignores eventData and returns only the objects that Point queued since the last call,
		/// then forgets them, unlike Unity, which raycasts at the pointer position.
		/// </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			foreach (GameObject o in pointed) raycastResults.Add(new RaycastResult { gameObject = o });
			pointed.Clear();
		}
	}

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem) { }
		public Vector2 position { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}
}
