// Replacement for NGUI 2 (the UI library of the scenes): the controls. A button sends its message on
// OnClick; a checkbox, slider or input sends its function to its event receiver when the value changes
// or is submitted.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public bool isEnabled
	{
		get { Collider c = collider; return enabled && (c == null || c.enabled); }
		set { Collider c = collider; if (c != null) c.enabled = value; else enabled = value; }
	}
}

public class UIButtonMessage : MonoBehaviour
{
	[HideInInspector] public GameObject target;
	public string functionName;

	void OnClick()
	{
		if (enabled && !string.IsNullOrEmpty(functionName))
			(target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

// shows or hides its target on a click (set up in the scenes)
public class UIButtonActivate : MonoBehaviour
{
	[HideInInspector] public GameObject target;
	public bool state = true;

	void OnClick()
	{
		if (enabled && target != null) target.SetActive(state);
	}
}

public class UIInput : MonoBehaviour
{
	public UILabel label;
	[HideInInspector] public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	[SerializeField] string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; if (label != null) label.text = mText; } }

	/// <summary>The Enter key: sends the text to the receiver.</summary>
	public void Submit()
	{
		if (!string.IsNullOrEmpty(functionName))
			(eventReceiver != null ? eventReceiver : gameObject).SendMessage(functionName, mText, SendMessageOptions.DontRequireReceiver);
	}
}

public class UICheckbox : MonoBehaviour
{
	[HideInInspector] public GameObject eventReceiver;
	public string functionName = "OnActivate";
	[HideInInspector] public Transform radioButtonRoot;
	[SerializeField] bool mChecked;

	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if (value && radioButtonRoot != null)
				foreach (UICheckbox other in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
					if (other != this && other.mChecked) other.isChecked = false;
			mChecked = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnClick()
	{
		if (enabled) isChecked = radioButtonRoot == null ? !mChecked : true;
	}
}

public class UISlider : MonoBehaviour
{
	[HideInInspector] public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	[SerializeField] float rawValue = 1f;

	public float sliderValue
	{
		get { return rawValue; }
		set
		{
			rawValue = Mathf.Clamp01(value);
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, rawValue, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always, BasedOnDelta }

	/// <summary>A touch: its screen position and whether it still makes a click.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	/// <summary>The camera whose events are being handled: the scene's UI camera.</summary>
	public static UICamera current { get { return Object.FindObjectOfType<UICamera>(); } }

	public static Camera currentCamera { get { UICamera c = current; return c != null ? c.GetComponent<Camera>() : null; } }

	/// <summary>The touch being handled and where it hit; the console's taps carry no position.</summary>
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static RaycastHit lastHit;
}

// the scenes have no UIRoot scaling: one pixel is one unit
public class UIRoot : MonoBehaviour
{
	public static float GetPixelSizeAdjustment(GameObject go) { return 1f; }
}

public static class NGUITools
{
	/// <summary>The device's clipboard, kept in memory.</summary>
	public static string clipboard { get; set; }

	/// <summary>Plays a UI sound: nothing is played here, and as NGUI without an audio listener it gives no source.</summary>
	public static AudioSource PlaySound(AudioClip clip) { return null; }
}

public class UITable : MonoBehaviour
{
	public float padding = 0f;

	/// <summary>Orders the active children by name, top to bottom.</summary>
	public void Reposition()
	{
		System.Collections.Generic.List<Transform> children = new System.Collections.Generic.List<Transform>();
		foreach (Transform child in transform)
			if (child.gameObject.activeSelf) children.Add(child);
		children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		for (int i = 0; i < children.Count; i++)
			children[i].localPosition = new Vector3(0f, -i * (100f + padding), 0f);
	}
}

public class UIGrid : UITable { }

public class UIScrollBar : MonoBehaviour
{
	public delegate void OnScrollBarChange(UIScrollBar sb);

	public OnScrollBarChange onChange;
	public float barSize;
	float mScroll;

	/// <summary>The place of what it scrolls, 0 the top to 1 the bottom; setting it moves it there.</summary>
	public float scrollValue { get { return mScroll; } set { mScroll = Mathf.Clamp01(value); if (onChange != null) onChange(this); } }
}

public class UIPanel : MonoBehaviour
{
	/// <summary>The clip area: centre x, y and width, height.</summary>
	public Vector4 clipRange;

	/// <summary>The offset that brings the rectangle min..max inside the clip area (NGUIMath.ConstrainRect).</summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		return new Vector3(Constrain(min.x, max.x, clipRange.x, clipRange.z), Constrain(min.y, max.y, clipRange.y, clipRange.w), 0f);
	}

	static float Constrain(float min, float max, float centre, float size)
	{
		float areaMin = centre - size * 0.5f, areaMax = centre + size * 0.5f;
		if (max - min > size)
		{
			areaMin -= max - min - size;
			areaMax += max - min - size;
		}
		return min < areaMin ? areaMin - min : max > areaMax ? areaMax - max : 0f;
	}
}

/// <summary>A panel dragged by touch; the rows are its children.</summary>
public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished();

	public UIScrollBar verticalScrollBar;
	public OnDragFinished onDragFinished;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	Vector3 mTop;

	void Start()
	{
		mTop = transform.localPosition;
		if (verticalScrollBar != null) verticalScrollBar.onChange += OnScrollBar;
	}

	/// <summary>A drag moves the rows by its y: the panel moves, and its clip area the other way.</summary>
	void OnDrag(Vector2 delta) { MoveRelative(delta.y); }

	/// <summary>The release ends the drag.</summary>
	void OnPress(bool pressed) { if (!pressed && onDragFinished != null) onDragFinished(); }

	/// <summary>Moves the rows to the scroll bar's place between the top and the last rows at the clip's bottom.</summary>
	void OnScrollBar(UIScrollBar sb)
	{
		float range = Mathf.Max(0f, bounds.max.y - bounds.min.y - panel.clipRange.w);
		MoveRelative(mTop.y + sb.scrollValue * range - transform.localPosition.y);
	}

	void MoveRelative(float y)
	{
		transform.localPosition += new Vector3(0f, y, 0f);
		panel.clipRange.y -= y;
	}

	/// <summary>The rectangle of the shown children's positions.</summary>
	public Bounds bounds
	{
		get
		{
			Bounds b = new Bounds();
			bool first = true;
			foreach (Transform child in transform)
			{
				if (!child.gameObject.activeSelf) continue;
				Vector3 p = child.localPosition;
				b.min = first ? p : new Vector3(Mathf.Min(b.min.x, p.x), Mathf.Min(b.min.y, p.y), 0f);
				b.max = first ? p : new Vector3(Mathf.Max(b.max.x, p.x), Mathf.Max(b.max.y, p.y), 0f);
				first = false;
			}
			return b;
		}
	}
}
