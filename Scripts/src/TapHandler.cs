using UnityEngine;

public class TapHandler : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	public void TapMe (HedgehogTeam.EasyTouch.Gesture gesture)
	{
		Ray ray = Camera.main.ScreenPointToRay (gesture.position);
		// Takes every hit up to 1000 units, not just the nearest, so each ImageButton on the ray
		// is tapped.
		RaycastHit[] hitList = Physics.RaycastAll (ray, 1000);
		foreach (RaycastHit hit in hitList) {
			// Matched by object name; each such object needs an ItemImage component.
			if(hit.transform.gameObject.name=="ImageButton"){
				hit.transform.gameObject.GetComponent<ItemImage>().TapMe();
			}
			
		}
	}
}
