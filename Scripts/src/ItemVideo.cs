/*
 * Configures the EasyAR VideoPlayerBehaviour from an Item on every enable: it resolves the path,
 * sizes the video against the marker, places it, and opens it. On disable it stops and closes the
 * player, then unloads unused assets.
 */
using UnityEngine;
using EasyAR;
using System;

public class ItemVideo : MonoBehaviour
{
	public Item item;
	VideoPlayerBehaviour videoPlayer;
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
		videoPlayer = transform.GetComponent<VideoPlayerBehaviour> ();
		// A full http or https URL is used as it is; otherwise the item's from prefix, or else
		// Utils.RES_SERVER, is prepended.
		if (item.url.Contains ("http://") || item.url.Contains ("https://")) {
			videoPlayer.Path = item.url;
		} else if (item.from.Length > 0) {
			videoPlayer.Path = item.from + item.url;
		} else {
			videoPlayer.Path = Utils.RES_SERVER + item.url;
		}
		float markerWidth = 1f;
		float markerHeight = 1f;

		// The marker size comes from the grandparent target, and a missing one falls back to 1 by
		// 1.
		try {
			
			markerWidth = (transform.parent.parent.GetComponent<MyImageTargetBehaviour> ().Size.x);
			markerHeight = (transform.parent.parent.GetComponent<MyImageTargetBehaviour> ().Size.y);
		} catch {
			markerHeight = 1f;
			markerWidth = 1f;
		}
		float videoScale = 1f;
		//if we have a portrait image, we need to scale it
		if (markerHeight > markerWidth) {
			videoScale = (float)(item.scale.x * 40d) / (50f * markerWidth / markerHeight);
		} else {
			videoScale = (float)(item.scale.x * 40d) / 50f;
		}
			
		videoPlayer.VideoScaleFactorBase = 0.1f * videoScale;
		videoPlayer.transform.localPosition = new Vector3 ((float)item.position.x / 50f, (float)item.position.y / 50f, -(float)item.position.z / 50f);
		Vector3 rotation = Utils.ConvertThreejsEulerToUnity (new Vector3 ((float)(-item.rotation.x), (float)item.rotation.y, (float)(-item.rotation.z)));
		videoPlayer.transform.localEulerAngles = rotation;
		videoPlayer.Open ();
	}
	void OnDisable ()
	{
		if (videoPlayer != null) {
			videoPlayer.Stop ();
			videoPlayer.Close ();
			videoPlayer=null;
		}
		// This runs on every disable, even when no player was opened.
		Resources.UnloadUnusedAssets ();
		GC.Collect ();
	}

}
