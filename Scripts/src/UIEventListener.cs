using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Hands the pointer's click, down and up on an object to a delegate that gets the object.
/// </summary>
public class UIEventListener : EventTrigger
{
	public delegate void VoidDelegate (GameObject go);

	public VoidDelegate onClick;
	public VoidDelegate onDown;
	public VoidDelegate onUp;

	/// <summary>
	/// The listener on the object, added when it has none.
	/// </summary>
	public static UIEventListener Get (GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener> ();
		if (listener == null) {
			listener = go.AddComponent<UIEventListener> ();
		}
		return listener;
	}

	public override void OnPointerClick (PointerEventData eventData)
	{
		if (onClick != null) {
			onClick (gameObject);
		}
	}

	public override void OnPointerDown (PointerEventData eventData)
	{
		if (onDown != null) {
			onDown (gameObject);
		}
	}

	public override void OnPointerUp (PointerEventData eventData)
	{
		if (onUp != null) {
			onUp (gameObject);
		}
	}
}
