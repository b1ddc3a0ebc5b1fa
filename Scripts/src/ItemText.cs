/*
 * Copies an Item's text, font size, color and transform onto this object's TextMesh when it is
 * first enabled.
 */
using UnityEngine;
using EasyAR;


public class ItemText : MonoBehaviour
{
	public Item item;
	bool isLoaded;
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	void OnEnable ()
	{
		// An item with an empty _id is skipped, and isLoaded keeps later enables from applying it
		// again.
		if (item != null && item._id.Length > 0 && !isLoaded) {
			
			LoadText ();
		}
	}
	void OnDisable ()
	{

	}
	void LoadText ()
	{
		TextMesh textMesh = transform.GetComponent<TextMesh> ();
		textMesh.text = item.content;
		textMesh.fontSize = item.fontSize; 
		Color aColor = new Color ();
		// An empty or invalid color string falls back to white.
		if (!ColorUtility.TryParseHtmlString (item.color, out aColor)) {
			aColor = Color.white;
		}
		textMesh.color = aColor;
		// Editor units are divided by 50 and x is mirrored, so position.x of 100 becomes -2.
		transform.localPosition = new Vector3 ((float)(-item.position.x) / 50f, (float)item.position.y / 50f, (float)item.position.z / 50f);
		Vector3 rotation = Utils.ConvertThreejsEulerToUnity (new Vector3 ((float)item.rotation.x, (float)item.rotation.y, (float)item.rotation.z));
		transform.localEulerAngles = rotation;
		transform.Rotate (Vector3.right, 90);
		transform.Rotate (Vector3.forward, 180);

		// The y and z scales are swapped and divided by 70, so a scale of 70 becomes 1.
		transform.localScale = new Vector3 ((float)(item.scale.x / 70d), (float)(item.scale.z / 70d), (float)(item.scale.y / 70d));
		isLoaded = true;
	}
}
