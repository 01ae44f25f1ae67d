// Stand-in for UnityEngine.UI's controls: Selectable, Button, Toggle, InputField and Slider. They hold their values
// and fire their events as Unity's do; the user's part (a tap, typed text) comes from the start (host/) through
// Press and Submit, which act only on a control that is interactable, enabled and active in the hierarchy.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;

		/// <summary>The Image on the control's object (its target graphic in the scene).</summary>
		public Image image { get { return GetComponent<Image>(); } }

		/// <summary>There is no keyboard or event system to move the focus to; text arrives through InputField.Submit.</summary>
		public void Select() { }

		/// <summary>Whether the user can act on it now.</summary>
		public bool IsInteractable() { return this && interactable && isActiveAndEnabled; }

		/// <summary>Runs the user's action; an exception from a listener is logged, as Unity's event system does.</summary>
		protected bool Act(Action action)
		{
			if (!IsInteractable()) return false;
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
			return true;
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		/// <summary>The user taps the button: onClick fires when it is interactable. Says whether it fired.</summary>
		public bool Press() { return Act(onClick.Invoke); }
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool on;
		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>Setting a different value fires onValueChanged, as in Unity.</summary>
		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value) return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}

		/// <summary>The user taps the toggle: it flips when interactable. Says whether it flipped.</summary>
		public bool Press() { return Act(() => isOn = !isOn); }
	}

	public class InputField : Selectable
	{
		string value = "";

		/// <summary>Null is held as an empty string, as Unity's InputField does.</summary>
		public string text { get { return value; } set { this.value = value ?? ""; } }

		/// <summary>The user types this text and ends the edit. Says whether the field took it.</summary>
		public bool Submit(string typed) { return Act(() => text = typed); }
	}

	public class Slider : Selectable
	{
		float current;
		public float minValue = 0f, maxValue = 1f;

		/// <summary>Clamped to minValue..maxValue.</summary>
		public float value { get { return current; } set { current = Mathf.Clamp(value, minValue, maxValue); } }
	}
}
