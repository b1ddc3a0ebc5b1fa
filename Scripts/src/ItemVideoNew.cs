/*
 * Uses Unity's VideoPlayer to play an Item's video when enabled. It resolves the URL the same way
 * ItemVideo does and applies the position, rotation and scale, but does nothing on disable.
 */
using UnityEngine;
using EasyAR;
using System;
using UnityEngine.Video;
public class ItemVideoNew : MonoBehaviour
{
	public Item item;
	VideoPlayer videoPlayer;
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
		if (item == null || item.url.Length <= 0) {
			return;
		}
		videoPlayer = transform.GetComponent<VideoPlayer> ();
		if (item.url.Contains ("http://") || item.url.Contains ("https://")) {
			videoPlayer.url = item.url;
		} else if (item.from.Length > 0) {
			videoPlayer.url = item.from + item.url;
		} else {
			videoPlayer.url = Utils.RES_SERVER + item.url;
		}
		videoPlayer.transform.localPosition = new Vector3 ((float)item.position.x / 50f, (float)item.position.y / 50f, -(float)item.position.z / 50f);
		Vector3 rotation = Utils.ConvertThreejsEulerToUnity (new Vector3 ((float)(-item.rotation.x), (float)item.rotation.y, (float)(-item.rotation.z)));
		// This adds a half turn about y on top of the converted editor rotation.
		rotation.y += 180f;
		videoPlayer.transform.localEulerAngles = rotation;

		
		// A scale of 1 gives 0.08 on x and y, and 0.06 on z.
		this.transform.localScale = new Vector3 ((float)(item.scale.x * 40d / 50d / 10), (float)(item.scale.y * 40 / 50d / 10), (float)(item.scale.z * 30d / 50d / 10));
	}
}
