using UnityEngine;

/// <summary>
/// Puts one item's picture on the target, laid out as ItemText lays out a text, so that a button's
/// picture and text line up; a button's picture opens its url when tapped.
/// </summary>
public class ItemImage : MonoBehaviour
{
	public Item item;
	public string file;
	public string url;
	bool isLoaded;

	void OnEnable ()
	{
		if (item != null && item._id.Length > 0 && !isLoaded) {
			LoadImage ();
		}
	}

	void LoadImage ()
	{
		Texture2D texture = Utils.LoadImage (file);
		if (texture != null) {
			transform.GetComponent<Renderer> ().material.mainTexture = texture;
		}
		LayOut (transform, item, true);
		transform.localScale = new Vector3 ((float)(item.scale.x / 70d), (float)(item.scale.z / 70d), (float)(item.scale.y / 70d));
		isLoaded = true;
	}

	/// <summary>
	/// The editor's position and rotation in Unity local space, as ItemText converts them; a flat
	/// item gets ItemText's two extra turns.
	/// </summary>
	public static void LayOut (Transform transform, Item item, bool flat)
	{
		transform.localPosition = new Vector3 ((float)(-item.position.x) / 50f, (float)item.position.y / 50f, (float)item.position.z / 50f);
		transform.localEulerAngles = Utils.ConvertThreejsEulerToUnity (new Vector3 ((float)item.rotation.x, (float)item.rotation.y, (float)item.rotation.z));
		if (flat) {
			transform.Rotate (Vector3.right, 90);
			transform.Rotate (Vector3.forward, 180);
		}
	}

	public void TapMe ()
	{
		if (!string.IsNullOrEmpty (url)) {
			Application.OpenURL (url);
		}
	}
}
